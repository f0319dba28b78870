/*
 * Holds two pieces: a user control shown in a floating window near the top of the primary screen,
 * and a converter that turns four axis forces into three thruster commands. convertThrust clamps
 * the forces and mixes forward force and yaw into thrusters 0 and 1, with vertical force going to
 * thruster 2. It then applies each thruster's dead-band calibration, clamps again and reports to
 * the debug form. Configuration arrives through updateConfiguration, and setForm must supply the
 * debug form before the first conversion.
 */
using SolviVia.UI;
using System.Windows.Controls;

namespace ixriToOverride
{
    using SolviVia.UI;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for OverrideDisplay.xaml
    /// </summary>
    public partial class OverrideDisplay : UserControl
    {
        TransparentFloatingWindow tw;

        public OverrideDisplay()
        {
            InitializeComponent();

            // The window sits 5 units from the top and is centred on the primary screen by taking
            // half of the width left over beside the control.
            tw = new TransparentFloatingWindow(false);
            tw.Content = this ;
            tw.Top = 5 ;
            tw.Width = this.Width;
            tw.Left =  (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width-this.Width)/2 ;

        }

        public void Show()
        {
            tw.Show();
        }

        public void Hide()
        {
            tw.Hide();
        }
    }

    public class ThrustConverter
    {
        private Form1 debugForm;

        public bool BHeadingTweak
        {
            get { return bHeadingTweak; }
            set { bHeadingTweak = value; }
        }

        public void setForm(Form1 f)
        {
            debugForm = f;
        }

        /// <summary>
        /// One value per axis, used for the requested forces and for both limit sets.
        /// </summary>
        private class AxisForceCmd 
        {
            public double dX = 0 ;
            public double dY = 0 ;
            public double dZ = 0 ;
            public double dYaw = 0 ;
        }

        /// <summary>
        /// Maps a request in the range ±100 to a command that starts past the dead band. With dead
        /// bands +1 and -1 both scale factors are 0.99, so 50 gives 50.5, -50 gives -50.5, ±100
        /// stays ±100 and 0 stays 0.
        /// </summary>
        private class DeadBandCalibration
        {
            public double dPositiveDeadBand = 1;
            public double dNegativeDeadBand = -1 ;
            public double dPositiveScaleFactor = 1 ;
            public double dNegativeScaleFactor = -1 ;

            public double applyDeadBand(double dThrustRequest)
            {
                if (dThrustRequest > 0)
                {
                    return (dThrustRequest * dPositiveScaleFactor) + dPositiveDeadBand;
                }
                else if (dThrustRequest<0)
                {
                    return (dThrustRequest * dNegativeScaleFactor) + dNegativeDeadBand;
                }
                else
                return 0 ;
            }

            /// <summary>
            /// The factors keep ±100 mapped to ±100: 100 × (100 − d) / 100 + d = 100. They must be
            /// recomputed whenever a dead band changes.
            /// </summary>
            public void calculateScaleFactors()
            {
                dNegativeScaleFactor = (100 + dNegativeDeadBand) / 100;
                dPositiveScaleFactor = (100 - dPositiveDeadBand) / 100;
            }
        }

        private double[] solviViaThrust = new double[3];
        private double dTurnTweak = 0;

        private bool bHeadingTweak = false ;

        private AxisForceCmd axisForce = new AxisForceCmd();
        private AxisForceCmd axisForceLimits = new AxisForceCmd();
        private AxisForceCmd thrusterForceLimits = new AxisForceCmd();

        private DeadBandCalibration thruster0_deadband = new DeadBandCalibration();
        private DeadBandCalibration thruster1_deadband = new DeadBandCalibration();
        private DeadBandCalibration thruster2_deadband = new DeadBandCalibration();

        /// <summary>
        /// Gives usable scale factors from the default dead bands before any configuration is
        /// applied.
        /// </summary>
        public ThrustConverter() 
        {
            thruster0_deadband.calculateScaleFactors();
            thruster1_deadband.calculateScaleFactors();
            thruster2_deadband.calculateScaleFactors();
        }

        /// <summary>
        /// Entries 0 to 3 of each limit array go to X, Y, Z and yaw. Each calibration pair is the
        /// positive dead band followed by the negative one, after which the scale factors are
        /// recomputed, so every array must have at least these lengths.
        /// </summary>
        public void updateConfiguration(CockpitMelvaNexOverrideConfig config)
        {
            axisForceLimits.dX = config.AxisForceLimits[0];
            axisForceLimits.dY = config.AxisForceLimits[1];
            axisForceLimits.dZ = config.AxisForceLimits[2];
            axisForceLimits.dYaw = config.AxisForceLimits[3];

            thrusterForceLimits.dX = config.ThrustForceLimits[0];
            thrusterForceLimits.dY = config.ThrustForceLimits[1];
            thrusterForceLimits.dZ = config.ThrustForceLimits[2];
            thrusterForceLimits.dYaw = config.ThrustForceLimits[3];

            thruster0_deadband.dPositiveDeadBand = config.thruster0Cal[0];
            thruster0_deadband.dNegativeDeadBand = config.thruster0Cal[1];
            thruster1_deadband.dPositiveDeadBand = config.thruster1Cal[0];
            thruster1_deadband.dNegativeDeadBand = config.thruster1Cal[1];
            thruster2_deadband.dPositiveDeadBand = config.thruster2Cal[0];
            thruster2_deadband.dNegativeDeadBand = config.thruster2Cal[1];

            thruster0_deadband.calculateScaleFactors();
            thruster1_deadband.calculateScaleFactors();
            thruster2_deadband.calculateScaleFactors();
        }


        /// <summary>
        /// Returns the converter's own array, not a copy, and the next call overwrites it.
        /// </summary>
        public double[] convertThrust(double dX, double dY, double dZ, double dYaw)
        {
            axisForce.dX = dX;
            axisForce.dY = dY;
            axisForce.dZ = dZ;
            axisForce.dYaw = dYaw ;

            debugForm.setAxisForce(dX, dY, dZ, dYaw);

            performCalculation();

            return solviViaThrust;
        }

        /// <summary>
        /// Example without the heading tweak: X 20 with yaw 10 gives thruster 0 30 and thruster 1
        /// 10, and yaw -10 gives 10 and 30. With the tweak on, only the thruster that gains thrust
        /// changes, so yaw 10 gives 30 and 20.
        /// </summary>
        private void performCalculation()
        {
            // cap the forces between the limits. 
            axisForce.dX = (axisForce.dX >  axisForceLimits.dX) ?   axisForceLimits.dX  : axisForce.dX;
            axisForce.dX = (axisForce.dX < -1 * axisForceLimits.dX) ? -1 * axisForceLimits.dX : axisForce.dX;
            axisForce.dY = (axisForce.dY >  axisForceLimits.dY) ?   axisForceLimits.dY  : axisForce.dY;
            axisForce.dY = (axisForce.dY < -1 * axisForceLimits.dY) ? -1 * axisForceLimits.dY : axisForce.dY;
            axisForce.dZ = (axisForce.dZ >  axisForceLimits.dZ) ?   axisForceLimits.dZ  : axisForce.dZ;
            axisForce.dZ = (axisForce.dZ < -1 * axisForceLimits.dZ) ? -1 * axisForceLimits.dZ : axisForce.dZ;
            axisForce.dYaw = (axisForce.dYaw >  axisForceLimits.dYaw) ?   axisForceLimits.dYaw  : axisForce.dYaw;
            axisForce.dYaw = (axisForce.dYaw < -1 * axisForceLimits.dYaw) ? -1 * axisForceLimits.dYaw : axisForce.dYaw;
            
            // Thrusters 0 and 1 both start from the forward force, and thruster 2 from the
            // vertical force.
            solviViaThrust[0] = axisForce.dX;
            solviViaThrust[1] = axisForce.dX;
            solviViaThrust[2] = axisForce.dZ;

            if (axisForce.dYaw>0)
            {
                solviViaThrust[0] += axisForce.dYaw ;
                if (bHeadingTweak == false )
                    solviViaThrust[1] -= axisForce.dYaw + dTurnTweak;
            }
            else if (axisForce.dYaw<0)
            {
                if (bHeadingTweak == false )
                    solviViaThrust[0] += axisForce.dYaw - dTurnTweak ;
                solviViaThrust[1] -= axisForce.dYaw ; 
            }
            else if (axisForce.dYaw == 0)
            {
                solviViaThrust[0] -= 0;
                solviViaThrust[1] += 0;
            }

            // The dead bands apply after mixing, so each offset is added once to the combined
            // request.
            solviViaThrust[0] = thruster0_deadband.applyDeadBand(solviViaThrust[0]);
            solviViaThrust[1] = thruster1_deadband.applyDeadBand(solviViaThrust[1]);
            solviViaThrust[2] = thruster2_deadband.applyDeadBand(solviViaThrust[2]);

            // This clamp catches mixed values beyond the limit: X 100 plus yaw 50 becomes 149.5
            // after the dead band and is cut to 100.
            solviViaThrust[0] = (solviViaThrust[0] > thrusterForceLimits.dX) ? thrusterForceLimits.dX : solviViaThrust[0];
            solviViaThrust[0] = (solviViaThrust[0] < -1 * thrusterForceLimits.dX) ? -1 * thrusterForceLimits.dX : solviViaThrust[0];
            solviViaThrust[1] = (solviViaThrust[1] > thrusterForceLimits.dX) ? thrusterForceLimits.dX : solviViaThrust[1];
            solviViaThrust[1] = (solviViaThrust[1] < -1 * thrusterForceLimits.dX) ? -1 * thrusterForceLimits.dX : solviViaThrust[1];
            solviViaThrust[2] = (solviViaThrust[2] > thrusterForceLimits.dZ) ? thrusterForceLimits.dZ : solviViaThrust[2];
            solviViaThrust[2] = (solviViaThrust[2] < -1 * thrusterForceLimits.dZ) ? -1 * thrusterForceLimits.dZ : solviViaThrust[2];

            debugForm.setThrusters(solviViaThrust[0], solviViaThrust[1], solviViaThrust[2]);
            debugForm.setTweak(bHeadingTweak);
        }
    }
}
