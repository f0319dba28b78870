using SolviVia.Device;
using SolviVia;

namespace SolviVia.Communication
{
    public static class Protocol_PRO4_Ennumeration_DeviceFactory
    {
        /// <summary>
        /// Create the underlying device actually corresponding to the Device Type
        /// </summary>
        /// <param name="DeviceType"></param>
        /// <returns></returns>
        public static Protocol_PRO4_IDevice CreateDevice(DeviceTypes DeviceType)
        {
            switch (DeviceType)
            {
                case DeviceTypes.DEVICE_THRUSTER_MODULE: return new ExternalThruster();
                case DeviceTypes.DEVICE_PROTOCOL_ADAPTER_MUX: return new Protocol_PRO4_InterfaceAdapter();
                case DeviceTypes.DEVICE_ALTIMETER: return new Altimeter();
                case DeviceTypes.DEVICE_DSS_TRANSPONDER: return new DesertStarSystems_VLT10();
                case DeviceTypes.DEVICE_DVL: return new DVL();
                case DeviceTypes.DEVICE_EXTERNAL_POWER: return new ExternalPowerControl();
                case DeviceTypes.DEVICE_LASER: return new Laser();
                // Unknown types fall back to an interface adapter.
                default: return new Protocol_PRO4_InterfaceAdapter();

            }
        }

        /// <summary>
        /// Create the actual communications device corresponding to the Ennumeration contained in the Node ID directory
        /// </summary>
        /// <param name="CurrentDevice"></param>
        /// <param name="DeviceType"></param>
        public static void CreateCurrentDeviceActual(Protocol_PRO4_Ennumeration_ID CurrentDevice, DeviceTypes DeviceType)
        {
            // A null entry is ignored.
            if (CurrentDevice != null)
            {
                CurrentDevice.deviceActual = Protocol_PRO4_Ennumeration_DeviceFactory.CreateDevice(DeviceType);
                // The enumerated type, node ID and group ID are copied onto the new device. This
                // also happens when the default branch created it.
                CurrentDevice.deviceActual.DeviceType = (byte)DeviceType;
                CurrentDevice.deviceActual.NetworkID = CurrentDevice.nodeID;
                CurrentDevice.deviceActual.NetworkGroupID = CurrentDevice.groupID;
            }
        }
    }
}
