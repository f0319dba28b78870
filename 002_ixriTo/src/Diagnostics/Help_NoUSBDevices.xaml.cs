/*
 * Shows a help window with an OK and a bad indicator for each of three devices (comms, video
 * capture and hand controller), of which exactly one per device is visible after SetDeviceStatus
 * runs. SetDeviceStatus can be called again to refresh the indicators, and it may close the window
 * itself once every device reports good.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for Help_NoUSBDevices.xaml
    /// </summary>
    public partial class Help_NoUSBDevices : Window
    {
        public Help_NoUSBDevices()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Each flag is applied on its own, so any earlier call's state is fully replaced;
        /// videosignal is used only to decide whether TurnONPanel shows.
        /// </summary>
        public void SetDeviceStatus(bool closeOnAllGood, bool comms, bool handcontroller, bool videocap, bool videosignal)
        {
            if (comms)
            {
                this.CommsOK.Visibility = Visibility.Visible;
                this.CommsBad.Visibility = Visibility.Hidden;
            }
            else
            {
                this.CommsOK.Visibility = Visibility.Hidden;
                this.CommsBad.Visibility = Visibility.Visible;
            }

            if (videocap)
            {
                this.VideoCapOK.Visibility = Visibility.Visible;
                this.VideoCapBad.Visibility = Visibility.Hidden;
            }
            else
            {
                this.VideoCapOK.Visibility = Visibility.Hidden;
                this.VideoCapBad.Visibility = Visibility.Visible;
            }

            if (handcontroller)
            {
                this.HandControllerOK.Visibility = Visibility.Visible;
                this.HandControllerBad.Visibility = Visibility.Hidden;
            }
            else
            {
                this.HandControllerOK.Visibility = Visibility.Hidden;
                this.HandControllerBad.Visibility = Visibility.Visible;
            }

            // The panel shows only when every input is good but comms is missing; for example,
            // (videocap, handcontroller, videosignal, comms) = (true, true, true, false) shows it,
            // while (true, true, false, false) hides it.
            if (videocap && handcontroller && videosignal && !comms)
            {
                this.TurnONPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.TurnONPanel.Visibility = Visibility.Hidden;
            }


            // The window closes only when closeOnAllGood, comms, videocap and handcontroller are
            // all true; videosignal plays no part, so (true, true, true, true, false) still closes
            // it.
            if (closeOnAllGood)
            {
                if (comms)
                {
                    if (videocap)
                    {
                        if (handcontroller)
                        {
                            //everything is good now, close the window
                            Close();
                        }
                    }
                }
            }
        }
    }
}
