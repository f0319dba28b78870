/*
 * Displays the vertical thruster's pressure and servo readings as unit-suffixed text, and tracks a
 * logging flag that the Log check box handlers switch on and off.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for VerticalThrusterStatusDisplay.xaml
    /// </summary>
    public partial class VerticalThrusterStatusDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This is a public field that is flipped by Log_Checked and Log_Unchecked, and it starts
        /// false.
        /// </summary>
        public bool Logging = false;

        public VerticalThrusterStatusDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Pressure level in millibar
        /// </summary>
        public double Pressure
        {
            set
            {
                // This uses the default ToString with no fixed precision, so 1013.25 shows as
                // "1013.25 mBar".
                this.PressureDisplay.Content = value.ToString() + " mBar";
            }
        }

        /// <summary>
        /// Angle of the vertical thruster in milliseconds
        /// </summary>
        public double Servo
        {
            set
            {
                // The "f3" format always gives three decimals, so 1.5 shows as "1.500 mS".
                this.VerticalServo.Content = value.ToString("f3") + " mS";
            }
        }

        private void Log_Checked(object sender, RoutedEventArgs e)
        {
            Logging = true;
        }

        private void Log_Unchecked(object sender, RoutedEventArgs e)
        {
            Logging = false;
        }
    }
}
