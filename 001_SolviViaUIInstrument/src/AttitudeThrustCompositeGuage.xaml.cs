/*
 * Drives a composite ROV instrument by passing each update to a round compass, a pitch/roll
 * indicator and a differential thrust gauge. AttitudeThrustCompositeGuage.Update reads yaw, pitch
 * and roll from rov.navigation and the targets of the first two thrusters. The compass also runs
 * the auto-heading lock and writes either a heading or AutoMode.OFF back into rov.autoMode[1].
 * PitchRollSimple only stores pitch and roll until its Update recomputes the arcs. The thrust
 * gauge splits each signed target into forward and reverse bars scaled by 100 and fades itself out
 * while both targets are zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Interaction logic for AttitudeThrustCompositeGuage.xaml
    /// </summary>
    public partial class AttitudeThrustCompositeGuage : InstrumentBase, IInstrumentROV
    {
        public AttitudeThrustCompositeGuage()
        {
            InitializeComponent();
        }

        #region Public Members
        public double Heading
        {
            get { return Compass.Heading; }
            set { Compass.Heading = value; }
        }
        public double Pitch
        {
            get { return PitchRollIndicator.Pitch; }
            set { PitchRollIndicator.Pitch = value; }
        }
        public double Roll
        {
            get { return PitchRollIndicator.Roll; }
            set { PitchRollIndicator.Roll = value; }
        }

        public string InstrumentName { get { return "Attitude Gauge"; } }
        public string LongDescription { get { return "An Instrument showing a composite of attitude and thrust input"; } }

        public void Update(SolviVia.ROV rov)
        {
            // Compass.Update sets the heading from Yaw itself and can change
            // rov.autoMode[1].Target, so this call has effects beyond drawing.
            Compass.Update(rov);
            Pitch = rov.navigation.Pitch;
            Roll = rov.navigation.Roll;

            // Setting Pitch and Roll above only stores the values, and the indicator's arcs change
            // only when this call runs.
            PitchRollIndicator.Update();
            // Set takes port first and starboard second, so thruster[0] is shown as port and
            // thruster[1] as starboard.
            ThrustGauge.Set(rov.thruster[0].Target,rov.thruster[1].Target);
        }
        #endregion

        #region InstrumentBase Interface

        public override Rect? DefaultLocation
        {
            get
            {
                return new Rect(0, 0, 200, 200);
            }
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for PitchRollSimple.xaml
    /// </summary>
    public partial class PitchRollSimple : System.Windows.Controls.UserControl
    {
        public PitchRollSimple()
        {
            InitializeComponent();
        }

        #region Private Members

    	double pitch;
        double roll;
        #endregion

        #region Public Members
        public void Update()
        {
            // Pitch moves the split between the two arcs and roll adds the same offset to all four
            // angles, rotating the split. For example, pitch 10 and roll 0 gives a top arc from
            // -10 to 190 and a bottom arc from 190 to 350, which together cover 360 degrees.
            TopSegment.StartAngle = -pitch + roll;
            TopSegment.EndAngle = 180 + pitch + roll;

            BottomSegment.StartAngle = 180 + pitch + roll;
            BottomSegment.EndAngle = 360 - pitch + roll;
        }


        public double Pitch
        {
            get { return pitch; }
            set { pitch = value; }
        }
        public double Roll
        {
            get { return roll; }
            set { roll = value; }
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for CompassRound.xaml
    /// </summary>
    public partial class CompassRound : InstrumentBase
    {
        public CompassRound()
        {
            InitializeComponent();
        }

        #region Private Members
        double heading;
        #endregion

        #region Public Members
        public double Heading
        {
            get
            {
                return heading;
            }
            set
            {
                heading = value;
                AutoHeading.Heading = heading;

                // The face rotates opposite to the heading about the point (150,150), so the
                // current heading stays at the same place on screen.
                CompassFace.RenderTransform = new RotateTransform(-heading, 150, 150);
                // "000" formatting rounds, so a heading of 359.6 would print as "360". Rounding
                // first makes it wrap to "000" instead.
                if (Math.Round(heading) == 360)
                    HeadingText.Text = "000";
                else
                    HeadingText.Text = heading.ToString("000");
            }
        }
        #endregion

        #region Mouse Handling
        void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Dragging sets the heading only while the left button is held and neither Ctrl key is
            // down.
            if (e.LeftButton == MouseButtonState.Pressed &&
                !Keyboard.IsKeyDown(Key.LeftCtrl) &&
                !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                var pt = e.GetPosition(this);
                pt.X -= ActualWidth / 2;
                pt.Y -= ActualHeight / 2;
                // X is negated before Atan2, which gives this mapping: a point straight above the
                // centre gives 0, to the left 90, below 180 and to the right 270.
                pt.X = -pt.X;
                var t = Math.Atan2(pt.Y, pt.X);
                t = 90 + t * (180 / Math.PI);
                // Atan2 returns (-180,180], so t falls in (-90,270], and adding 360 to negative
                // values brings the heading into [0,360).
                if (t < 0)
                    t += 360;
                Heading = t;
            }
        }
        #endregion

        #region InstrumentBase Interface
        public string InstrumentName { get { return "Compass Round"; } }
        public string LongDescription { get { return "A round face compass"; } }
        public void Update(SolviVia.ROV rov)
        {
            Heading = rov.navigation.Yaw;
            // A port/starboard target difference above 50 in either direction counts as a manual
            // turn and suspends the heading lock.
            var turn = rov.thruster[0].Target - rov.thruster[1].Target;

            if (Math.Abs(turn) > 50)
            {
                AutoHeading.ManualOverride = true;
                // While the lock is overridden, its value follows the current yaw, so the heading
                // it holds when released is the new one.
                if (AutoHeading.Active)
                    AutoHeading.Value = rov.navigation.Yaw;
            }
            else
                AutoHeading.ManualOverride = false;

            // The lock toggles on every update in which this flag is set.
            if (rov.autoMode[1].EngagementToggleFlag)
                AutoHeading.ToggleLockEngage();

            if (AutoHeading.Active && !AutoHeading.ManualOverride)
                rov.autoMode[1].Target = (int)AutoHeading.Value;
            else
                rov.autoMode[1].Target = AutoMode.OFF;
        }

        public override Rect? DefaultLocation
        {
            get
            {
                return new Rect(0, 0, 200, 200);
            }
        }
        #endregion
    }


    /// <summary>
    /// Interaction logic for ThrustGauge_Differential.xaml
    /// </summary>
    public partial class ThrustGauge_Differential : UserControl
    {
        public ThrustGauge_Differential()
        {
            InitializeComponent();
        }

        #region Private Members
        DoubleAnimation fade;
        #endregion

        #region Public Members
        public void Set(double port, double starboard)
        {
            if (port == 0 && starboard == 0)
            {
                // The fade is created only once per idle period, so repeated zero updates don't
                // restart it. It runs from 1.0 to 0.3 over one second and then stays at 0.3.
                if (fade == null)
                {
                    fade = new System.Windows.Media.Animation.DoubleAnimation();
                    fade.From = 1.0;
                    fade.To = 0.3;
                    fade.Duration = new Duration(TimeSpan.FromMilliseconds(1000));
                    BeginAnimation(OpacityProperty, fade);
                }
            }
            else
            {
                // Passing null removes the animation so the local Opacity of 1.0 takes effect.
                // Clearing fade lets the next idle period start a new fade.
                BeginAnimation(OpacityProperty, null);
                fade = null;
                Opacity = 1.0;
            }
            // A target of ±100 fills a bar completely. For example, starboard -40 sets the forward
            // bar to 0 and the reverse bar to 0.4, and a target of 0 leaves both bars at 0.
            if (starboard > 0.0)
            {
                StarboardFwd.Level = starboard / 100;
                StarboardReverse.Level = 0;
            }
            else
            {
                StarboardFwd.Level = 0;
                StarboardReverse.Level = -starboard / 100;
            }
            if (port > 0.0)
            {
                PortFwd.Level = port / 100;
                PortReverse.Level = 0;
            }
            else
            {
                PortFwd.Level = 0;
                PortReverse.Level = -port / 100;
            }
        }
        #endregion
    }
}
