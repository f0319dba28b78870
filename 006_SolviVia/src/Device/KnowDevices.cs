using System;

namespace SolviVia.Device
{
    // types used by the protocol library
    // assumed to be an array
    // limited to four bytes per type (not always four bytes)
    // can't start with null char
    public class KnowDevices
    {
        /// <summary>
        /// The order of this array may matter to the protocol library that indexes it.
        /// </summary>
        public static Type[] types = new Type[] { typeof(BootloaderDeviceData), typeof(DeviceDescriptionPRO4), typeof(DeviceDescriptionPAM), typeof(DeviceDescriptionManip) };
    }
}
