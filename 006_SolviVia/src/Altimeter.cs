/*
 * Configures the interface adapter for a device that reports the altimeter device type, with a
 * comms timeout of 100, received bytes relayed as soon as they arrive, and a 9600 device baud
 * rate.
 */
using SolviVia.Communication;
using SolviVia.Device;

namespace SolviVia
{
    public class Altimeter : Protocol_PRO4_InterfaceAdapter
    {
    #region ctor

        public Altimeter()
            : base()
        {
            CommsTimeout = 100;
        }

       
        #endregion

        #region Comms

        public override byte DeviceType
        {
            get { return (byte)DeviceTypes.DEVICE_ALTIMETER; } 
        }

        public override bool ImmediateOutput
        {
            get
            {
                // A constant true makes Rx send data on at once rather than buffer it.
                return true; 
            }
        }
        public override int DeviceBaudRate 
        {  
            get { return 9600; } 
        }
	    #endregion	

    }
}
