/*
 * Declares a transponder device for the PRO4 interface adapter, with a fixed device type,
 * immediate output, a 4800 baud link, and a 100 ms comms timeout set at construction.
 */
using SolviVia.Communication;
using SolviVia.Device;

namespace SolviVia
{
    public class DesertStarSystems_VLT10 : Protocol_PRO4_InterfaceAdapter
    {
        public DesertStarSystems_VLT10()
        {
            CommsTimeout = 100; //milliseconds
        }

        public override byte DeviceType
        {
            get { return (byte)DeviceTypes.DEVICE_DSS_TRANSPONDER; }
        }

        public override bool ImmediateOutput
        {
            get { return true; }
        }

        public override int DeviceBaudRate
        {
            get { return 4800; }
        }
    }
}
