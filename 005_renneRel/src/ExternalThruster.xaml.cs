using System.Windows.Controls;

namespace renneRel
{
    /// <summary>
    /// Settings panel for an external thruster: the servo inversion that Program sends to it.
    /// </summary>
    public partial class ExternalThruster : System.Windows.Controls.UserControl
    {
        public ExternalThruster()
        {
            InitializeComponent();
        }

        public void Update(SolviVia.ExternalThruster thruster)
        {
            if (thruster.InvertServo)
            {
                this.InvertServo.SelectedIndex = 1;
            }
            else
            {
                this.InvertServo.SelectedIndex = 0;
            }
        }

        public void Set(SolviVia.ExternalThruster thruster)
        {
            // Item index 1 is "True".
            if (this.InvertServo.SelectedIndex == 1)
            {
                thruster.InvertServo = true;
            }
            else
            {
                thruster.InvertServo = false;
            }
        }
    }
}
