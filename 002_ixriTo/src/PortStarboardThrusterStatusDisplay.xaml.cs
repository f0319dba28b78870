/*
 * Provides a custom user control which displays port and starboard thruster
 * servo output as well as the heading.
 */

using System.Windows;
using System.Windows.Controls;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for PortStarboardThrusterStatusDisplay.xaml
    /// </summary>
    public partial class PortStarboardThrusterStatusDisplay : UserControl
    {
        /// <summary>
        /// Follows the Log checkbox, which starts unchecked, so this stays false until it is
        /// ticked.
        /// </summary>
        public bool Logging;
        public PortStarboardThrusterStatusDisplay()
        {
            InitializeComponent();            
        }
        /// <summary>
        /// Set value of heading
        /// </summary>
        public double Heading
        {
            // No format, so 90.25 shows "90.25 Deg"; like the servo setters, call this only on the
            // UI thread.
            set { HeadingDisplay.Content = value + " Deg"; }
        }
        /// <summary>
        /// Set value of port servo
        /// </summary>
        public double PortServo
        {
            // Three decimals, so 1.5 shows "1.500 mS", matching the initial text in the XAML.
            set { ServoPortDisplay.Content = value.ToString("f3") + " mS"; }
        }
        /// <summary>
        /// Set value of starboard servo
        /// </summary>
        public double StarboardServo
        {
            set { ServoStarboardDisplay.Content = value.ToString("f3") + " mS"; }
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
