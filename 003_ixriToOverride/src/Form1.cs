/*
 * Debug window whose labels show the last received command line, the axis forces, the three
 * thruster values and the heading-tweak flag, as set by the converter and the receive callback.
 */
using System.Windows.Forms;

namespace ixriToOverride
{
    public partial class Form1 : Form
    {
        private Label label1;
        private Label receivedString;
        private Label label2;
        private Label axisForce;
        private Label label3;
        private Label thrusters;
        private Label label4;
        private Label tweak;

        public Form1()
        {
            InitializeComponent();
        }

        public void setReceivedString(string s)
        {
            receivedString.Text = s ;
        }

        public void setAxisForce(double X, double Y, double Z, double yaw)
        {
            // The values are joined with " ,", so forces 50, 0, 0, 0 show as "50 ,0 ,0 ,0".
            axisForce.Text = X + " ," + Y + " ," + Z + " ," + yaw;
        }

        public void setThrusters(double port, double stbd, double depth)
        {
            thrusters.Text = port + " ," + stbd + " , " + depth;
        }

        public void setTweak(bool twk)
        {
            tweak.Text = "" + twk ;
        }

    }
}
