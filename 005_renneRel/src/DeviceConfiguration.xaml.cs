/*
 * Finds devices on a bus, lets a user edit their identity and settings, and then either writes the
 * settings to the devices or saves them to files. AttachComms routes raw packets to
 * commsManager_HandleRawPacket, which turns each reply to the enumeration broadcast into an entry
 * in the ennumeration dictionary, keyed by serial, and UpdateList mirrors that dictionary into the
 * list box. Selecting an entry loads it into the settings panels, and SetFromUI copies edits back
 * before programming, saving or auto-naming. Programming runs on a background thread that sends
 * one packet at a time and blocks on gotAck or gotResponse until the packet handler sets them,
 * posting progress back through the dispatcher and re-enumerating at the end.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using SolviVia.Communication;
using System.Threading;
using System.Windows.Threading;
using System.Text;
using SolviVia;
using SolviVia.Device;
using System.Windows;
using System.Drawing;
using System.Windows.Input;
using System.Reflection;
using System.Drawing.Imaging;

namespace renneRel
{
    /// <summary>
    /// Interaction logic for DeviceConfiguration.xaml
    /// </summary>
    public partial class DeviceConfiguration : UserControl
    {
        CommsManager commsManager;
        /// <summary>
        /// Created on first use by DoLongOperation and reused afterwards, so its Tick handler is
        /// attached only once.
        /// </summary>
        DispatcherTimer progressTimer;

        /// <summary>
        /// Discovered devices keyed by serial string; the list box shows these entries, and every
        /// program, save and auto-name pass walks them.
        /// </summary>
        Dictionary<string, Protocol_PRO4_Ennumeration_ID> ennumeration = new Dictionary<string, Protocol_PRO4_Ennumeration_ID>();

        /// <summary>
        /// Each wait is paired with a Reset just before the send, so a signal left over from an
        /// earlier packet cannot satisfy the next wait; gotAck covers the device-ID writes and
        /// gotResponse covers the per-node configuration and save requests.
        /// </summary>
        ManualResetEvent gotAck = new ManualResetEvent(false);
        ManualResetEvent gotResponse = new ManualResetEvent(false);

        /// <summary>
        /// Written by the programming thread before each per-node request; the packet handler
        /// compares incoming response ids with it to decide when to set gotResponse.
        /// </summary>
        int CurrentnodeID;
        /// <summary>
        /// Suffix for generated "Unknown" names; it is never reset, so numbering continues across
        /// repeated enumerations.
        /// </summary>
        int unknowncnt = 1;

        /// <summary>
        /// Cleared while the programming thread runs so that clicking the progress bar cannot hide
        /// it and re-enable the controls partway through.
        /// </summary>
        bool AllowQuitOperation = true;

        Thread ProgramThread;

        public DeviceConfiguration()
        {
            InitializeComponent();
            NodeConfiguration.DeviceTypeChanged += NodeConfiguration_DeviceTypeChanged;
            // The settings panels stay disabled until UpdateList finds at least one device.
            NodeConfiguration.IsEnabled = false;
            ProtocolAdapterSettings.IsEnabled = false;
        }

        public void AttachComms(CommsManager comms)
        {
            commsManager = comms;
            commsManager.HandleRawPacket += commsManager_HandleRawPacket;
            // With manual transmission on, each request here is sent by assigning a packet to
            // Manual_Packet; DetachComms undoes both this and the subscription.
            commsManager.ManualPacketTransmission = true;
        }

        private void UpdateList()
        {
            EnnumerationListBox.Items.Clear();
            foreach (var item in ennumeration.Values)
            {
                // A value that is not defined in DeviceTypes prints as its number, which is
                // shorter than 7 characters, so Substring throws and the fallback label is used;
                // otherwise the first 7 characters of the enum name are dropped.
                string devtype = ((DeviceTypes)item.deviceType).ToString();

                try
                {
                    devtype = devtype.Substring(7);
                }
                catch
                {
                    devtype = "UNKOWN";
                }
                // The "type : serial" layout is parsed back by
                // EnnumerationListBox_SelectionChanged, which takes the third space-separated
                // piece as the dictionary key.
                string val = devtype + " : " + item.sn;
                EnnumerationListBox.Items.Add(val);
            }

            // Setting the index to 0 fires the selection handler, so the first device is loaded
            // into the panels; on an empty list the handler's catch clears CurrentDevice instead.
            EnnumerationListBox.SelectedIndex = 0;

            if (ennumeration.Values.Count > 0)
            {
                NodeConfiguration.IsEnabled = true;
                ProtocolAdapterSettings.IsEnabled = true;
            }
            else
            {
                NodeConfiguration.IsEnabled = false;
                ProtocolAdapterSettings.IsEnabled = false;
            }
        }

        private void EnableControls(bool enable)
        {
            EnnumerationListBox.IsEnabled = enable;
            NodeConfiguration.IsEnabled = enable;
            ButtonPanel.IsEnabled = enable;
        }

        /// <summary>
        /// Shows a progress bar that fills over duration_ms while the main controls are disabled,
        /// or with start false hides it and re-enables them. Each 10 ms tick adds 10 to the value,
        /// so 4000 ms needs 400 ticks before timer_Tick calls this method again to stop it.
        /// </summary>
        private void DoLongOperation(bool start, int duration_ms = 4000)
        {
            EnableControls(!start);

            if (start)
            {

                Progress.Maximum = duration_ms;
                Progress.Visibility = Visibility.Visible;
            }
            else
            {
                Progress.Visibility = Visibility.Hidden;
            }
            Progress.Value = 0;


            if (progressTimer == null)
            {
                progressTimer = new DispatcherTimer();
                progressTimer.Interval = TimeSpan.FromMilliseconds(10);
                progressTimer.Tick += new EventHandler(timer_Tick);
            }

            if (start == false)
            {
                progressTimer.Stop();
            }
            else
            {
                progressTimer.Start();
            }
        }

        void commsManager_HandleRawPacket(Protocol_PRO4_Packet obj)
        {
            int Size = obj.payload.Length;
            var stream = new MemoryStream(obj.payload, 0, Size);
            // The payload holds a node byte, a group byte and then the serial, all read in that
            // order below.
            BinaryReader br = new BinaryReader(stream);

            if (obj.IsResponse)
            {
                // Only responses at ADDR_UTILITY with RESPONSE_ENNUMERATION_FLAG, the address used
                // by the enumeration request, are read as newly found devices.
                if (obj.header.address == Protocol_PRO4_Packet.ADDR_UTILITY)
                {
                    if (obj.header.flags == Protocol_PRO4_Packet.RESPONSE_ENNUMERATION_FLAG)
                    {
                        /*
                            * Found a new device
                            */
                        Protocol_PRO4_Ennumeration_ID id = new Protocol_PRO4_Ennumeration_ID();

                        id.deviceType = obj.DeviceType;
                        id.nodeID = br.ReadByte();
                        id.groupID = br.ReadByte();

                        // ReadBytes(Size) asks for more bytes than are left after the two ID
                        // bytes, so it returns just the remainder; Trim removes the zero padding
                        // from the serial.
                        id.sn = Encoding.ASCII.GetString(br.ReadBytes(Size)).Trim('\0');

                        // Only the first response per serial is kept; repeats from the same device
                        // are ignored. The UI thread reads and clears the dictionary and the list
                        // box, so the check, the add and UpdateList are posted to its dispatcher.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if ((ennumeration.Count() == 0) || (!ennumeration.ContainsKey(id.sn)))
                            {
                                Protocol_PRO4_Ennumeration_DeviceFactory.
                                    CreateCurrentDeviceActual(id,
                                                                (DeviceTypes)id.deviceType);

                                id.deviceActual.DeviceName = UnknownName;
                                ennumeration.Add(id.sn, id);

                                UpdateList();
                            }
                        }));
                    }
                }

                if (obj.header.address == Protocol_PRO4_Packet.ADDR_DEVICE_ID)
                {
                    if (obj.header.flags == Protocol_PRO4_Packet.RESPONSE_ACK)
                    {
                        // The node write in ProgrammingThread is built with RESPONSE_ACK and
                        // ADDR_DEVICE_ID; a response at this address with that flag releases its wait.
                        gotAck.Set();
                    }
                }

                // Matches any response from the node whose id is in CurrentnodeID, whatever its
                // address or flags, which is how the configuration and save-config waits in
                // ProgrammingThread end.
                if (obj.header.id == CurrentnodeID)
                {
                    gotResponse.Set();
                }
            }
        }

        public void DetachComms()
        {
            commsManager.HandleRawPacket -= commsManager_HandleRawPacket;
            commsManager.ManualPacketTransmission = false;
        }

        string UnknownName
        {
            get
            {
                // Each read increments the counter, so two new devices in one enumeration become
                // Unknown1 and Unknown2, and a later enumeration continues from Unknown3.
                return "Unknown" + unknowncnt++;
            }
        }

        private void DoEnnumerateAction()
        {

            // Emptying the dictionary first means replies from the broadcast below rebuild the
            // list from scratch; the 4000 ms progress bar only marks the reply window and does not
            // stop later replies from being added.
            ennumeration.Clear();
            EnnumerationListBox.Items.Clear();

            DoLongOperation(true, 4000);
            /*
             * Send the Ennumeration Request
             */
            Protocol_PRO4_Packet pack = Protocol_PRO4_Packet.Build_Request(
                Protocol_PRO4_Packet.ID_BROADCAST,
                Protocol_PRO4_Packet.NO_RESPONSE,
                Protocol_PRO4_Packet.ADDR_UTILITY,
                new byte[] { (byte)'I', (byte)'D' });

            commsManager.Manual_Packet = pack;
        }

        private void QueryEnnumerate_Click(object sender, RoutedEventArgs e)
        {
            DoEnnumerateAction();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The 10 added here matches the 10 ms timer interval, so Maximum, in milliseconds, is
            // reached after Maximum/10 ticks.
            Progress.Value += 10;
            if (Progress.Value >= Progress.Maximum)
            {
                DoLongOperation(false, 4000);
            }
        }

        /// <summary>
        /// Lets the user end the enumeration countdown early; ignored while programming holds
        /// AllowQuitOperation false.
        /// </summary>
        private void Progress_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (AllowQuitOperation == true)
            {
                DoLongOperation(false, 4000);
            }
        }

        private void EnnumerationListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Entries read "type : serial", so splitting on spaces gives [type, ":", serial]
                // and index 2 is the dictionary key; a null selection after the list is cleared
                // throws here and lands in the catch.
                string[] split = EnnumerationListBox.SelectedItem.ToString().Split(' ');
                string device = split[2]; // HACK!


                // Before switching, the adapter panel's edits are written back into the device
                // that is still current, so they are not lost when the panel is reloaded for the
                // new selection.
                if ((NodeConfiguration.CurrentDevice != null) &&
                    (typeof(Protocol_PRO4_InterfaceAdapter).IsAssignableFrom(NodeConfiguration.CurrentDevice.deviceActual.GetType())))
                {
                    ProtocolAdapterSettings.Set((Protocol_PRO4_InterfaceAdapter)
                        NodeConfiguration.CurrentDevice.deviceActual);
                }

                if ((NodeConfiguration.CurrentDevice != null) &&
                    (typeof(SolviVia.ExternalThruster).IsAssignableFrom(NodeConfiguration.CurrentDevice.deviceActual.GetType())))
                {
                    // Likewise for the thruster panel.
                    ExternalThrusterSettings.Set((SolviVia.ExternalThruster)NodeConfiguration.CurrentDevice.deviceActual);
                }

                NodeConfiguration.CurrentDevice = ennumeration[device];

                // Called directly to refresh and show the panel for the newly selected device's
                // type.
                NodeConfiguration_DeviceTypeChanged();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                NodeConfiguration.CurrentDevice = null;
            }
        }

        /// <summary>
        /// Runs on the UI thread via BeginInvoke from the programming thread. With three devices
        /// Maximum is 6 and the six successful steps post 0 to 5, which stays below Maximum, so the
        /// controls come back only when the final int.MaxValue call arrives.
        /// </summary>
        private void UpdateProgress(int val)
        {
            Progress.Value = val;

            Progress.Visibility = Visibility.Visible;

            if (Progress.Value >= Progress.Maximum)
            {
                EnableControls(true);
                Progress.Visibility = Visibility.Hidden;
                ProgrammingIndicator.Visibility = Visibility.Hidden; 
            }
        }

        /// <summary>
        /// Runs on a worker thread with the control passed as obj. The first pass writes each
        /// device's ID block and waits for an ack; the second pass sends type-specific settings and
        /// then a save-config request to each node, waiting up to 1000 ms for each response.
        /// </summary>
        private static void ProgrammingThread(object obj)
        {
            DeviceConfiguration me = (DeviceConfiguration)obj;
            me.AllowQuitOperation = false;
            int iterator = 0;

            foreach (var item in me.ennumeration.Values)
            {
                byte[] sn = Encoding.ASCII.GetBytes(item.sn);
                // Layout: bytes 0-15 hold the serial, 16-17 the node and group IDs, 18 the device
                // type, and 19-20 repeat node and group; a serial longer than 16 ASCII bytes makes
                // CopyTo throw.
                byte[] payload = new byte[21];

                sn.CopyTo(payload, 0);

                payload[16] = item.nodeID;
                payload[17] = item.groupID;

                payload[18] = item.deviceType; // Slave

                payload[19] = item.nodeID; // Slave
                payload[20] = item.groupID; // Slave

                me.gotAck.Reset();
                me.commsManager.Manual_Packet = Protocol_PRO4_Packet.Build_Request(
                        Protocol_PRO4_Packet.ID_BROADCAST,
                        Protocol_PRO4_Packet.RESPONSE_ACK,
                        Protocol_PRO4_Packet.ADDR_DEVICE_ID,
                        payload);

                // On timeout the device is reported and left out of the progress count, but the
                // loop goes on to the next device.
                if (!me.gotAck.WaitOne(1000))
                {
                    MessageBox.Show("There was an error in writing to device: " + item.sn + ", please try again", "Error");
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action<int>(me.UpdateProgress), iterator++);
                }

            }

            foreach (var item in me.ennumeration.Values)
            {
                // Must be set before any request to this node so the packet handler matches its
                // response.
                me.CurrentnodeID = item.nodeID;

                try
                {
                    if (typeof(SolviVia.ExternalThruster).IsAssignableFrom(item.deviceActual.GetType()))
                    {
                        byte swap;

                        SolviVia.ExternalThruster ext = (SolviVia.ExternalThruster)item.deviceActual;

                        // The inversion flag goes out as a single byte, 1 when InvertServo is set
                        // and 0 otherwise.
                        if (ext.InvertServo)
                            swap = 1;
                        else
                            swap = 0;

                        byte[] payload = new byte[] { swap };

                        me.gotResponse.Reset();
                        me.commsManager.Manual_Packet = Protocol_PRO4_Packet.Build_Request(
                            item.nodeID,
                            133,
                            226,
                            payload);

                        if (!me.gotResponse.WaitOne(1000))
                        {
                            MessageBox.Show("There was an error in configuring the device: " + item.sn + ", please try again", "Error");
                            // Skipping here also skips the save-config request below, so a device
                            // that did not answer is not told to save.
                            continue;
                        }
                    }

                    // Tested first with else-if, so a device matching PAM_AccessoryModule never
                    // takes the interface-adapter branch.
                    if (typeof(PAM_AccessoryModule).IsAssignableFrom(item.deviceActual.GetType()))
                    {
                        PAM_AccessoryModule pam = (PAM_AccessoryModule)item.deviceActual;

                        /*
                         * Not Used
                         */
                    }
                    else if (typeof(Protocol_PRO4_InterfaceAdapter).IsAssignableFrom(item.deviceActual.GetType()))
                    {
                        Protocol_PRO4_InterfaceAdapter pro4 = (Protocol_PRO4_InterfaceAdapter)item.deviceActual;
                        me.gotResponse.Reset();

                        byte serial;

                        if (pro4.DeviceUsesRS485)
                        {
                            serial = 0x01;
                        }
                        else
                        {
                            serial = 0x00;
                        }

                        // Byte 0 is zero, bytes 1-4 hold the baud rate low byte first and the last
                        // byte is the RS485 flag; for example 115200 (0x0001C200) gives 00, 00,
                        // C2, 01, 00 followed by the flag.
                        byte[] payload = new byte[]
                                             {
                                                0x00,
                                                (byte)(pro4.DeviceBaudRate & 0xFF),
                                                (byte)((pro4.DeviceBaudRate >> 8) & 0xFF),
                                                (byte)((pro4.DeviceBaudRate  >> 16) & 0xFF),
                                                (byte)((pro4.DeviceBaudRate  >> 24) & 0xFF),
                                                serial
                                             };

                        me.commsManager.Manual_Packet = Protocol_PRO4_Packet.Build_Request(
                            item.nodeID,
                            133,
                            226,
                            payload);

                        if (!me.gotResponse.WaitOne(1000))
                        {
                            MessageBox.Show("There was an error in configuring the device: " + item.sn + ", please try again", "Error");
                            continue;
                        }
                    }

                }
                catch
                {
                    // An exception in the type-specific step is only logged, and the save-config
                    // request below is still sent for this device.
                    Console.WriteLine("ERR");
                }

                me.gotResponse.Reset();

                me.commsManager.Manual_Packet = Protocol_PRO4_Packet.Build_Request(
                    item.nodeID,
                    130,
                    Protocol_PRO4_Packet.ADDR_APPLICATION_SAVE_CONFIG,
                    new byte[] { 0x34, 0x12 });

                if (!me.gotResponse.WaitOne(1000))
                {
                    MessageBox.Show("There was an error in programming device: " + item.sn + ", please try again", "Error");
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action<int>(me.UpdateProgress), iterator++);
                }
            }

            me.AllowQuitOperation = true;
            // int.MaxValue is always at least Maximum, so this last update hides the progress bar
            // and indicator and re-enables the controls even when some steps failed.
            Application.Current.Dispatcher.BeginInvoke(new Action<int>(me.UpdateProgress), int.MaxValue);
            // Runs on the UI thread because it clears and refills controls; the fresh enumeration
            // reads the devices back with their new IDs.
            Application.Current.Dispatcher.BeginInvoke(new Action(me.DoEnnumerateAction));
        }

        private void NodeConfiguration_DeviceTypeChanged()
        {
            if (NodeConfiguration.CurrentDevice != null)
            {

                // The thruster check comes first and returns, so a device matching both types
                // shows only the thruster panel; a device matching neither hides both panels, and
                // a null device leaves them as they are.
                if (typeof(SolviVia.ExternalThruster).IsAssignableFrom(NodeConfiguration.CurrentDevice.deviceActual.GetType()))
                {
                    ExternalThrusterSettings.Update((SolviVia.ExternalThruster)NodeConfiguration.CurrentDevice.deviceActual);

                    ProtocolAdapterSettings.Visibility = Visibility.Hidden;
                    ExternalThrusterSettings.Visibility = Visibility.Visible;
                    return;
                }

                if (typeof(Protocol_PRO4_InterfaceAdapter).IsAssignableFrom(NodeConfiguration.CurrentDevice.deviceActual.GetType()))
                {
                    ProtocolAdapterSettings.Update((Protocol_PRO4_InterfaceAdapter)
                        NodeConfiguration.CurrentDevice.deviceActual);

                    ProtocolAdapterSettings.Visibility = Visibility.Visible;
                    ExternalThrusterSettings.Visibility = Visibility.Hidden;
                    return;
                }

                ProtocolAdapterSettings.Visibility = Visibility.Hidden;
                ExternalThrusterSettings.Visibility = Visibility.Hidden;

            }
        }

        /// <summary>
        /// Copies pending panel edits into the current device's objects; every action that reads
        /// ennumeration calls it first, so on-screen changes are included.
        /// </summary>
        private void SetFromUI()
        {
            NodeConfiguration.Set();

            if (NodeConfiguration.CurrentDevice != null)
            {

                if (typeof(Protocol_PRO4_InterfaceAdapter).IsAssignableFrom(NodeConfiguration.CurrentDevice.deviceActual.GetType()))
                {
                    ProtocolAdapterSettings.Set((Protocol_PRO4_InterfaceAdapter)
                        NodeConfiguration.CurrentDevice.deviceActual);
                }

                if (typeof(SolviVia.ExternalThruster).IsAssignableFrom(NodeConfiguration.CurrentDevice.deviceActual.GetType()))
                {
                    ExternalThrusterSettings.Set((SolviVia.ExternalThruster)NodeConfiguration.CurrentDevice.deviceActual);
                }

            }
        }

        /// <summary>
        /// Returns true and shows an error on the first repeated node ID; for node IDs 3, 5, 3 the
        /// third entry triggers it, and an empty dictionary returns false.
        /// </summary>
        private bool CheckDupIDs()
        {
            /*
             * Check for dupicate IDs
             */
            List<int> test = new List<int>();

            foreach (var item in ennumeration.Values)
            {
                if (test.Contains(item.nodeID))
                {
                    MessageBox.Show("Multiple devices have the same Node ID.  Please manually correct this prior to programming the devices.", "Error");
                    return true;
                }
                test.Add(item.nodeID);
            }

            return false;
        }
        

        private void ProgramButton_Click(object sender, RoutedEventArgs e)
        {
            SetFromUI();

            if (CheckDupIDs())
                return;

            EnableControls(false);

            ProgrammingIndicator.Visibility = Visibility.Visible;
            // Two steps per device, one per programming pass, so for example four devices give a
            // Maximum of 8.
            Progress.Maximum = ennumeration.Count() * 2;
            Progress.Visibility = Visibility.Visible;

            // The work runs on its own thread because it blocks on the wait handles for up to a
            // second per packet, which would freeze the UI.
            ProgramThread = new Thread(new ParameterizedThreadStart(ProgrammingThread));

            ProgramThread.Start(this);
        }

        private void FileSaveButton_Click(object sender, RoutedEventArgs e)
        {
            SetFromUI();

            if (CheckDupIDs())
                return;

            /*
             * Write the files to disk
             */
            var config = new AccessoryConfigurationFiles();

            MessageBoxResult r = MessageBox.Show("Do you want to delete the current renbedex files", 
                "Delete", 
                MessageBoxButton.YesNoCancel);

            // Cancel returns before any file is touched; No keeps the existing files and saves
            // over or beside them.
            if (r == MessageBoxResult.Cancel)
                return;

            if (r == MessageBoxResult.Yes )
            {
                /*
                 * Remove any files present as well
                 */
                string[] files = Directory.GetFiles(config.StandardDirectory);

                foreach (string file in files)
                {
                    File.Delete(file);
                }
            }

            foreach (var deviceID in ennumeration.Values)
            {
                config.Save(deviceID.deviceActual);
            }
        }

        private void AutoName_Click(object sender, RoutedEventArgs e)
        {
            SetFromUI();

            Dictionary<DeviceTypes, int> counter = new Dictionary<DeviceTypes, int>();

            byte hardwarenumber = 2; // 0xAB where A is HW Config number, B is different PCB revisions, 
            int n;
            string title;

            // Numbers devices per type: the first of a type gets 1 and the post-increment leaves 2
            // for the next one, so two devices of the same type get the suffixes 1 and 2.
            foreach (var item in ennumeration.Values)
            {
                if (!counter.Keys.Contains((DeviceTypes)item.deviceType))
                {
                    counter[(DeviceTypes)item.deviceType] = 1;
                }

                n = counter[(DeviceTypes)item.deviceType]++;

                // As in UpdateList, a type outside DeviceTypes prints as its number, with no
                // 7-character prefix to strip.
                title = ((DeviceTypes)item.deviceType).ToString();
                title = (title.Length > 7 ? title.Substring(7) : "Unknown") + n;

                item.deviceActual.DeviceName = title;
                // The node ID is set to the device-type number in both the enumeration record and
                // the device object, so devices of the same type end up with the same node ID.
                item.deviceActual.NetworkID = item.nodeID = item.deviceType;

                
                item.deviceActual.NetworkGroupID = item.groupID = hardwarenumber;
                // Called on each pass so the node panel shows the renamed values of the current
                // device.
                NodeConfiguration.Update();
            }
        }

        /// <summary>
        /// Sends a request with no payload to the selected node's custom-command address and does
        /// not wait for any reply; nothing is sent when no device is selected.
        /// </summary>
        private void BlinkLED_Click(object sender, RoutedEventArgs e)
        {
            if (NodeConfiguration.CurrentDevice == null)
                return;

            commsManager.Manual_Packet = Protocol_PRO4_Packet.Build_Request(
                                        NodeConfiguration.CurrentDevice.nodeID, Protocol_PRO4_Packet.RESPONSE_ACK, Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND, null);
        }
    }
}
