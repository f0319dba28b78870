/*
 * Window that drives a firmware update through FirmwareUpdater. Init loads the configuration,
 * picks the newest "Pro" file in the search path, opens it together with the serial port, and
 * attaches a handler. The updater's events are queued onto the UI thread, where progress shows as
 * help text, a growing icon and the binary waterfall, with sounds on error and on completion. The
 * selector switches between the ROV (node 1, "Pro" files) and devices added by AddResettableDevice
 * (their NetworkID and serial, "Pam" files). AllowReflashing turns on through Reset or a confirmed
 * hot-plug, and turns off again when an update completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.IO.Ports;

namespace evviVex
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateWindow.xaml
    /// </summary>
    public partial class FirmwareUpdateWindow : Window
    {
        /// <summary>
        /// Owns the opened firmware file and the serial ports; every file change reopens the ports
        /// through it.
        /// </summary>
        FirmwareUpdater firmwareUpdater = new FirmwareUpdater();

        // The port is fixed when evviVex.exe is run from welvaDor.exe, 
        // so we launch with an argument that specifies the port.
        string FixedPortName;

        public FirmwareUpdateWindow()
        {
            Init(null);
        }
        public FirmwareUpdateWindow(string portName)
        {
            Init(portName);
        }

        /// <summary>
        /// InitializeComponent must run before SetFirmwareFilename, which writes into
        /// FileSelection. While the constructor runs the window is not yet visible, so the
        /// selection change triggered at the end does nothing.
        /// </summary>
        void Init(string portName)
        {
            NodeIDToReset = 1;
            USBDeviceDetect.Start();
            FirmwareUpdateConfig.Load();
            this.InitializeComponent();

            // Set default file
            string fname = firmwareUpdater.FindLatestFirmwareLocal(
                    FirmwareUpdateConfig.data.SearchPath, 
                    "Pro");
            FixedPortName = portName;
            SetFirmwareFilename(fname, portName);

            // Set false for now, until hot-plug mode invoked.
            firmwareUpdater.AllowReflashing = false;

            // By default, first selection is 'ROV'
            // Actually, by setting index here, we are triggering DeviceToResetSelector_SelectionChanged
            DeviceToResetSelector.SelectedIndex = 0;
        }

        #region Resettable Devices
        /// <summary>
        /// Parallel to the selector's items but shifted by one, because item 0 is always "ROV".
        /// </summary>
        List<KeyValuePair<string, SolviVia.Communication.Protocol_PRO4_IDevice>> deviceNames = 
            new List<KeyValuePair<string, SolviVia.Communication.Protocol_PRO4_IDevice>>();
        #endregion

        /// <summary>
        /// A null name, which is what the search passes on when no file is found, changes nothing.
        /// On success the record of the last firmware and the file field are updated, the ports are
        /// closed and reopened on portName, and the handler is attached. On failure only a message
        /// box appears, and the previous file and ports stay as they were.
        /// </summary>
        private void SetFirmwareFilename(string fname, string portName)
        {
            if (fname != null)
            {
                if (firmwareUpdater.OpenFile(fname))
                {
                    FirmwareUpdateConfig.LastUsedFirmware = fname;
                    FileSelection.SetFilename(fname);
                    firmwareUpdater.CloseSerialPorts();
                    firmwareUpdater.OpenSerialPorts(portName);
                    firmwareUpdater.Attach(FirmwareUpdateHandler);
                }
                else
                    MessageBox.Show("Could not open " + fname + "\n", "Error.", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on the UI thread. While downloading, the waterfall starts once, the percentage is
        /// cut to an integer and the icon scales with it: 42.7 shows "42 %" and scales to 0.427.
        /// Any state other than the two errors and Downloading counts as completion.
        /// </summary>
        private void SafeFirmwareUpdateHandler(FirmwareUpdateEventArgs ea)
        {
            if (ea.state == FirmwareUpdateState.Error_General)
            {
                System.Media.SystemSounds.Exclamation.Play();
                string helpMessage = "An error has occured, please reset.";
                this.SetHelpText(helpMessage);
            }
            else if (ea.state == FirmwareUpdateState.Error_SN_Verify)
            {
                string helpMessage = "Board IDs do not match.\nDetected: " + ea.sn;
                this.SetHelpText(helpMessage);
            }
            else if (ea.state == FirmwareUpdateState.Downloading)
            {
                if (this.BinaryWaterfall.IsStarted == false)
                    BinaryWaterfall.Start();

                string helpMessage = "Completed: " + ((int)ea.percentComplete) + " %";
                double scaleFactor = (ea.percentComplete / 100.0);
                this.SolviViaIconImage.LayoutTransform = new ScaleTransform(scaleFactor, scaleFactor);
                this.SetHelpText(helpMessage);
            }
            else
            {
                // Completed updating.
                string helpMessage = "Updating of the firmware is complete.";
                this.SetHelpText(helpMessage);
                
                BinaryWaterfall.Stop();

                try
                {
                    System.Media.SoundPlayer player = new System.Media.SoundPlayer(@"C:\Windows\Media\tada.wav");
                    player.Play();
                }
                catch
                {
                    System.Media.SystemSounds.Asterisk.Play();
                }


                // Don't allow user to accidently cause a reflash
                firmwareUpdater.AllowReflashing = false;
            }
        }
        /// <summary>
        /// Called by the updater, possibly off the UI thread. BeginInvoke queues
        /// SafeFirmwareUpdateHandler on the Dispatcher and returns without waiting.
        /// </summary>
        private void FirmwareUpdateHandler(object sender, FirmwareUpdateEventArgs ea)
        {
            Action<FirmwareUpdateEventArgs> handler = SafeFirmwareUpdateHandler;
            lock (this.Dispatcher)
            {
                this.Dispatcher.BeginInvoke(handler, ea);
            }
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpWindow hw = new HelpWindow();
            hw.Show();
        }

        private void FileOpen_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia\Firmware\";
            openFileDialog.DefaultExt = ".hex";
            openFileDialog.Filter = "Firmware files (.hex)|*.hex";

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                SetFirmwareFilename(openFileDialog.FileName, FixedPortName);
            }
        }

        public void SetHelpText(String message)
        {
            this.HelpText.Content = message;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            USBDeviceDetect.Stop();
            firmwareUpdater.CloseSerialPorts();
            FirmwareUpdateConfig.Save();
        }

        /// <summary>
        /// The packet is laid out as: bytes 0-1 sync, 2 node ID, 3 zero, 4 utility address, 5 the
        /// value 2, 6 checksum, 7-8 reboot codes, and 9 a fixed last byte. The checksum XORs bytes
        /// 0 to 5 after the node ID is filled in, so it covers that ID. Reflashing is enabled
        /// before sending.
        /// </summary>
        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            firmwareUpdater.AllowReflashing = true;
            
            byte[] buf = new byte[10] {
                SolviVia.Communication.Protocol_PRO4_Packet.SYNC_REQUEST_1, SolviVia.Communication.Protocol_PRO4_Packet.SYNC_REQUEST_2,
                0, 0x00, SolviVia.Communication.Protocol_PRO4_Packet.ADDR_UTILITY, 2, 0,
                SolviVia.Communication.Protocol_PRO4_Packet.REBOOT_CODE_1, SolviVia.Communication.Protocol_PRO4_Packet.REBOOT_CODE_2, 0x73 };
            buf[2] = this.NodeIDToReset;
            
            byte cs = 0;
            for (int i = 0; i < 6; i++)
                cs ^= buf[i];
            
            buf[6] = cs;
            
            firmwareUpdater.SerialPortWrite(buf);
            
            this.SetHelpText("Reset command has been sent.");
        }

        /// <summary>
        /// 1 for the ROV entry, otherwise the NetworkID of the selected device.
        /// </summary>
        public byte NodeIDToReset
        {
            get;
            set;
        }

        private void AllowHotPlug_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(
                "Please insure that only ONE device is hot plugged at a time.\n" +
                "NOTE: If an error occurs you will have to re-enable Hot-plug detection.", 
                "Warning",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                firmwareUpdater.AllowReflashing = true;
                this.SetHelpText("Warning: Hot-Plug detection is active.");
            }
        }

        /// <summary>
        /// The setter updates the text box and the updater together. SerialNumber_TextChanged also
        /// copies edits made by the user, so both always agree.
        /// </summary>
        public string SN
        {
            get 
            { 
                return SerialNumber.Text; 
            }
            set 
            {
                // Use the one value.
                firmwareUpdater.SerialNumberString = SerialNumber.Text = value;
            }
        }

        private void SerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            firmwareUpdater.SerialNumberString = SerialNumber.Text;
        }

        /// <summary>
        /// Items are appended in the same order as deviceNames, which keeps the rule that selector
        /// index minus one gives the list index.
        /// </summary>
        public void AddResettableDevice(string sn, SolviVia.Communication.Protocol_PRO4_IDevice dev)
        {
            KeyValuePair<string, SolviVia.Communication.Protocol_PRO4_IDevice> kv = 
                new KeyValuePair<string, SolviVia.Communication.Protocol_PRO4_IDevice>(sn, dev);

            deviceNames.Add (kv);
            DeviceToResetSelector.Items.Add(dev.DeviceName);
        }

        /// <summary>
        /// Restores the fixed "ROV" entry at index 0 and selects it, so the selector is never left
        /// empty.
        /// </summary>
        public void ClearResttableDevices()
        {
            deviceNames = new List<KeyValuePair<string, SolviVia.Communication.Protocol_PRO4_IDevice>>();
            DeviceToResetSelector.Items.Clear();

            DeviceToResetSelector.Items.Add("ROV");
            DeviceToResetSelector.SelectedIndex = 0;
        }
        /// <summary>
        /// Only acts while the window is visible. Index 0 targets node 1 with the serial "ANY" and
        /// the newest "Pro" file; a higher index targets the chosen device with the newest "Pam"
        /// file. An index of -1 matches neither branch.
        /// </summary>
        private void DeviceToResetSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                if (DeviceToResetSelector.SelectedIndex == 0)
                {
                    NodeIDToReset = 1;
                    SerialNumber.Text = "ANY";

                    // Set default file
                    string fname = firmwareUpdater.FindLatestFirmwareLocal(
                        FirmwareUpdateConfig.data.SearchPath,
                        "Pro");
                    SetFirmwareFilename(fname, this.FixedPortName);
                }
                else if (DeviceToResetSelector.SelectedIndex > 0)
                {
                    // Index minus one skips the fixed "ROV" item. Clearing the items gives -1,
                    // and ClearResttableDevices then selects "ROV".
                    NodeIDToReset = deviceNames[DeviceToResetSelector.SelectedIndex - 1].Value.NetworkID;
                    SerialNumber.Text = deviceNames[DeviceToResetSelector.SelectedIndex - 1].Key;

                    // Set default file
                    string fname = firmwareUpdater.FindLatestFirmwareLocal(
                        FirmwareUpdateConfig.data.SearchPath,
                        "Pam");
                    SetFirmwareFilename(fname, this.FixedPortName);
                }
            }
        }
    }
}
