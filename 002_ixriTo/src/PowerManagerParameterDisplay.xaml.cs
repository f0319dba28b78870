/*
 * A user control that exposes power-manager tuning values as double properties. Each property
 * reads and writes the Value of one child input control, and this class does no conversion,
 * clamping or validation. Callers set the properties to load values into the controls and read
 * them back to collect edits. IsFauxEnable toggles a FauxDisable overlay: true hides it and false
 * shows it.
 */
using SolviVia;
using System.Windows;
using System.Windows.Controls;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for PowerManagerParameterDisplay.xaml
    /// </summary>
    public partial class PowerManagerParameterDisplay : UserControl
    {
        public PowerManagerParameterDisplay()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Any state other than Visible reads back as enabled. The setter uses Hidden rather than
        /// Collapsed, so the overlay keeps its layout space while unseen.
        /// </summary>
        public bool IsFauxEnable
        {
            get
            {
                return FauxDisable.Visibility != System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true) { FauxDisable.Visibility = Visibility.Hidden; }
                else { FauxDisable.Visibility = System.Windows.Visibility.Visible; }
            }
        }

        /// <summary>
        /// No range is enforced here, so a value that is set is handed to the child control
        /// unchanged, and reading returns whatever that control now holds.
        /// </summary>
        public double MinimumVoltage 
        { 
            get { return MinVoltage.Value; }
            set { MinVoltage.Value = value; }
        }

        public double MaximumCurrent
        {
            get
            {
                return MaxCurrent.Value;
            }
            set
            {
                MaxCurrent.Value = value;
            }
        }

        /// <summary>
        /// Voltage and current each have a decrement and increment pair mapped to the
        /// AvailablePowerDec_ and AvailablePowerInc_ controls. Property and control names differ,
        /// so renaming a control means editing the matching property.
        /// </summary>
        public double AvailablePowerDecrement_Voltage
        {
            get
            {
                return AvailablePowerDec_Voltage.Value;
            }
            set
            {
                AvailablePowerDec_Voltage.Value = value;
            }
        }

        public double AvailablePowerIncrement_Voltage
        {
            get
            {
                return AvailablePowerInc_Voltage.Value;
            }
            set
            {
                AvailablePowerInc_Voltage.Value = value;
            }
        }

        public double AvailablePowerDecrement_Current
        {
            get
            {
                return AvailablePowerDec_Current.Value;
            }
            set
            {
                AvailablePowerDec_Current.Value = value;
            }
        }

        public double AvailablePowerIncrement_Current
        {
            get
            {
                return AvailablePowerInc_Current.Value;
            }
            set
            {
                AvailablePowerInc_Current.Value = value;
            }
        }

        public double MaximumThrustDelta
        {
            get
            {
                return MaxThrustDelta.Value;
            }
            set
            {
                MaxThrustDelta.Value = value;
            }
        }

        /// <summary>
        /// The names differ here as well: this property reads and writes the control named
        /// AvailablePowerClamp_Delta.
        /// </summary>
        public double AvailablePowerClamp_ThrustDelta
        {
            get
            {
                return AvailablePowerClamp_Delta.Value;
            }
            set
            {
                AvailablePowerClamp_Delta.Value = value;
            }
        }

        public double AvailablePowerIncrement_ThrustDelta
        {
            get
            {
                return AvailablePowerInc_Delta.Value;
            }
            set
            {
                AvailablePowerInc_Delta.Value = value;
            }
        }



        /// <summary>
        /// AvailablePowerMin and AvailablePowerMax map to AbsoluteMin and AbsoluteMax. Nothing here
        /// keeps the minimum below the maximum.
        /// </summary>
        public double AvailablePowerMin
        {
            get
            {
                return AbsoluteMin.Value;
            }
            set
            {
                AbsoluteMin.Value = value;
            }
        }

        public double AvailablePowerMax
        {
            get
            {
                return AbsoluteMax.Value;
            }
            set
            {
                AbsoluteMax.Value = value;
            }
        }

    }
}
