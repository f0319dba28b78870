/*
 * Owns the serial communication for the window: it creates the CommsManager, hands it to the
 * DeviceConfiguration control, starts it on COM6 and stops it when the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using SolviVia.Communication;

namespace renneRel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        CommsManager commsManager;
        public MainWindow()
        {
            commsManager = new CommsManager();


            // This creates the named DeviceConfiguration control, so it must run before that
            // control is used.
            InitializeComponent();

            this.DeviceConfiguration.AttachComms(commsManager);
            commsManager.Start("COM6");




        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

            commsManager.Stop();
        }


    }
}
