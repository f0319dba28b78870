/*
 * Displays a test's name, date, device serial number and operator name through four string
 * properties. Each property has no backing field: it reads and writes the Text of a named element
 * from the XAML directly, so a get returns whatever that element currently shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for TestLabel.xaml
    /// </summary>
    public partial class TestLabel : UserControl
    {
        public TestLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting any of these properties updates the on-screen text immediately, with no
        /// validation or formatting.
        /// </summary>
        public string TestName
        {
            get
            {
                return this.NameLabel.Text;
            }
            set
            {
                this.NameLabel.Text = value;
            }
        }

        public string TestDate
        {
            get
            {
                return this.DateLabel.Text;
            }
            set
            {
                this.DateLabel.Text = value;
            }
        }

        public string TestDeviceSerialNumber
        {
            get
            {
                return this.DeviceSerialNumberLabel.Text;
            }
            set
            {
                this.DeviceSerialNumberLabel.Text = value;
            }
        }

        public string TestOperatorName
        {
            get
            {
                return this.OperatorLabel.Text;
            }
            set
            {
                this.OperatorLabel.Text = value;
            }

        }
    }
}
