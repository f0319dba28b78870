/*
 * Accessory module whose only difference from its base class is the external-power device type
 * code.
 */
using SolviVia.Device;
using SolviVia.Communication;

namespace SolviVia
{
    public class ExternalPowerControl : PAM_AccessoryModule
    {
        public ExternalPowerControl() : base(){ }
        public override byte DeviceType { get { return (byte)DeviceTypes.DEVICE_EXTERNAL_POWER; } }
    }
}
