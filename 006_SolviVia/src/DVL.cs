/*
 * Configures a Protocol_PRO4_InterfaceAdapter as a DVL: the device type DEVICE_DVL, immediate
 * output, newline-terminated buffered output, a 9600 device baud rate and a comms timeout of 100.
 */
using SolviVia.Communication;
using SolviVia.Device;

namespace SolviVia
{
    public class DVL : Protocol_PRO4_InterfaceAdapter
    {
        public DVL()
            : base()
        {
            CommsTimeout = 100;
        }

        public override byte DeviceType
        {
            get
            {
                return (byte)DeviceTypes.DEVICE_DVL;
            }
        }

        public override bool ImmediateOutput
        {
            get
            {
                return true;
            }
        }

        public override char? BufferedEOLChar
        {
            get
            {
                // Always reports '\n'. The setter forwards to the base, but the value it sets does
                // not change what this getter returns.
                return '\n';
            }
            set
            {
                base.BufferedEOLChar = value;
            }
        }
        public override int DeviceBaudRate
        {
            get
            {
                return 9600;
            }
        }
    }
}
