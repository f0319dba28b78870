/*
 * Edits the device type, network ID, group ID and name of one enumerated device record. The
 * CurrentDevice setter saves the on-screen values into the outgoing record through Set, then loads
 * the incoming one through Update. Setting DeviceType finds the type in DeviceTypeMapping and
 * moves the selector to match. If the record's device object is missing or of another type, it
 * asks Protocol_PRO4_Ennumeration_DeviceFactory to build one, and it raises DeviceTypeChanged.
 * Picking a new entry in the selector takes the same path, so the device object always follows the
 * chosen type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolviVia.UI;
using SolviVia.Device;
using SolviVia.Communication;

namespace renneRel
{
    /// <summary>
    /// Interaction logic for NetworkIDConfiguration.xaml
    /// </summary>
    public partial class NetworkIDConfiguration : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// A null value means no device is being edited. The selection handler then does nothing,
        /// and Set does nothing.
        /// </summary>
        private Protocol_PRO4_Ennumeration_ID _CurrentDevice = null;
        public Protocol_PRO4_Ennumeration_ID CurrentDevice
        {
            get
            {
                return _CurrentDevice;
            }
            set
            {
                // Make sure the current device data is stored in the _CurrentDevice. Clearing the
                // device stores nothing.
                if (value != null)
                    Set();

                // Assign the current device
                _CurrentDevice = value;


                // Update runs after the assignment because it reads _CurrentDevice. The DeviceType
                // setter inside it also compares against the new record.
                if (_CurrentDevice != null)
                {
                    Update();
                }
                else
                {
                    // Default device is the first listed type, the thruster module
                    DeviceType = SolviVia.Device.DeviceTypes.DEVICE_THRUSTER_MODULE;
                    NetworkID = 0;
                    GroupID = 0;
                }

                



            }
        }


        public event Action DeviceTypeChanged;
        /// <summary>
        /// A type's position in this array is its index in DeviceTypeSelector. SetDeviceType and
        /// the selection handler both translate between index and type through it. For example,
        /// DEVICE_DVL sits at index 4.
        /// </summary>
        private SolviVia.Device.DeviceTypes[] DeviceTypeMapping = new SolviVia.Device.DeviceTypes[]{
            SolviVia.Device.DeviceTypes.DEVICE_THRUSTER_MODULE,
            SolviVia.Device.DeviceTypes.DEVICE_PROTOCOL_ADAPTER_MUX,
            SolviVia.Device.DeviceTypes.DEVICE_ALTIMETER,
            SolviVia.Device.DeviceTypes.DEVICE_DSS_TRANSPONDER,
            SolviVia.Device.DeviceTypes.DEVICE_DVL,
            SolviVia.Device.DeviceTypes.DEVICE_EXTERNAL_POWER,
            SolviVia.Device.DeviceTypes.DEVICE_LASER,
            };
        /// <summary>
        /// Each assignment goes through a property setter. Setting DeviceType can therefore build a
        /// device object and raise DeviceTypeChanged even when loading a record.
        /// </summary>
        public void Update() {
            DeviceType = (SolviVia.Device.DeviceTypes)_CurrentDevice.deviceType;
            NetworkID = _CurrentDevice.nodeID;
            GroupID = _CurrentDevice.groupID;
            DeviceNameBox.Text = _CurrentDevice.deviceActual.DeviceName;
        }
        /// <summary>
        /// Each chained assignment writes one value to both the enumeration record and its device
        /// object, so the two agree. The name is only kept on the device object.
        /// </summary>
        public void Set()
        {
            if (_CurrentDevice != null)
            {
                _CurrentDevice.deviceActual.DeviceType = _CurrentDevice.deviceType = (byte)DeviceType;
                _CurrentDevice.deviceActual.NetworkID = _CurrentDevice.nodeID = NetworkID;
                _CurrentDevice.deviceActual.NetworkGroupID = _CurrentDevice.groupID = GroupID;
                
                _CurrentDevice.deviceActual.DeviceName = this.DeviceNameBox.Text;
            }
        }

        public NetworkIDConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting SelectedIndex in code also raises this handler. While a record is loading, its
        /// deviceType already matches the chosen entry, so no new device object is made.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentDevice == null)
            {
                return;
            }

            _DeviceType = DeviceTypeMapping[DeviceTypeSelector.SelectedIndex];
            if (_DeviceType != (SolviVia.Device.DeviceTypes)CurrentDevice.deviceType) {

                // The device object is rebuilt for the new type before deviceType is changed.
                SolviVia.Communication.Protocol_PRO4_Ennumeration_DeviceFactory.CreateCurrentDeviceActual(CurrentDevice, _DeviceType);

                
                // Storing the new type here stops later selection events for the same entry from
                // rebuilding the device object again.
                CurrentDevice.deviceType = (byte)_DeviceType;

                if (DeviceTypeChanged != null)
                {
                    DeviceTypeChanged();
                }
            }
        }


        private void NetworkIDBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void GroupIDBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
        SolviVia.Device.DeviceTypes _DeviceType;
        public SolviVia.Device.DeviceTypes DeviceType
        {
            get
            {
                return _DeviceType;
            }
            set
            {
                SetDeviceType((byte)value);
            }
        }


        /// <summary>
        /// This is a linear search over DeviceTypeMapping. When a match is found, it sets
        /// _DeviceType before SelectedIndex, because the selection handler that fires reads
        /// _DeviceType's source entry.
        /// </summary>
        private void SetDeviceType(int device_type_val)
        {
            bool found = false;
            for (int i = 0; i < DeviceTypeMapping.Length; i++)
            {
                if ((int)DeviceTypeMapping[i] == device_type_val)
                {
                    _DeviceType = DeviceTypeMapping[i];

                    this.DeviceTypeSelector.SelectedIndex = i;
                    found = true;

                    if (CurrentDevice != null)
                    {
                        // A new device object is built only if none exists yet or the record's
                        // stored type differs from the requested one.
                        if (CurrentDevice.deviceActual == null || CurrentDevice.deviceType != device_type_val)
                        {
                            SolviVia.Communication.Protocol_PRO4_Ennumeration_DeviceFactory.CreateCurrentDeviceActual(CurrentDevice, _DeviceType);
                        }
                    }

                    // This fires for every listed value, including one equal to the current type.
                    if (DeviceTypeChanged != null)
                    {
                        DeviceTypeChanged();
                    }
                    break;
                }
            }

            // An unlisted value leaves _DeviceType as it was and shows the first entry, Thruster
            // Module.
            if (!found) {
                DeviceTypeSelector.SelectedIndex = 0;
            }

        }
        public byte NetworkID
        {
            get
            {

                // Empty or non-numeric text and values above 255 keep the device's stored ID.
                byte value;
                // TryParse rejects "256" and "abc" alike, so both return nodeID.
                return byte.TryParse(NetworkIDBox.Text, out value) ? value : _CurrentDevice.nodeID;
            }
            set
            {
                NetworkIDBox.Text = value.ToString();
            }
        }

        public byte GroupID
        {
            get
            {
                byte value;
                // Same rule as NetworkID. For example, "300" or an empty box returns the record's
                // groupID.
                return byte.TryParse(GroupIDBox.Text, out value) ? value : _CurrentDevice.groupID;
            }
            set
            {
                GroupIDBox.Text = value.ToString();
            }
        }
    }


    

}
