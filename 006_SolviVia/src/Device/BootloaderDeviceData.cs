using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text;

namespace SolviVia.Device
{
    [XmlRoot("BootloaderDeviceData"), Serializable]
    public class BootloaderDeviceData
    {
        // the bootloader data is used by the loader to decide if an app is present, 
        // to report what's up form the device if it's already in loader,
        // (for unconfigured devices)
        // If it happens to have been previously configured through the app 
        // then the app hands over the serial number and bootloader version number to the loader.
        public const int BootloaderDataSize = 32;
        public const int MaxSerialNumberSize = 16;

        // should always be 0x01
        public ushort BootloaderVersion;

        // all device types will have one (see DeviceTypes enum)
        public ushort DeviceType;

        // Device SN used for the app including this BootloaderDeviceData object
        public string SN;

        // When 0xFFFFFFFF, there is no app.  
        // If an app is flashed onto a device, this should be turned to specific pattern.
        public uint ValidAppDataFlag;

        /// <summary>
        /// Layout is 2 bytes version, 2 bytes type, the SN up to 16 bytes zero padded, then a fixed
        /// 4-byte marker at offset 28. ValidAppDataFlag itself is not written.
        /// </summary>
        public byte[] buffer
        {
            get
            {
                byte[] buf = new byte[BootloaderDataSize];
                int i = 0;

                Buffer.BlockCopy(BitConverter.GetBytes(BootloaderVersion), 0, buf, i, sizeof(ushort));
                i += sizeof(ushort);

                Buffer.BlockCopy(BitConverter.GetBytes(DeviceType), 0, buf, i, sizeof(ushort));
                i += sizeof(ushort);

                byte[] temp = Encoding.ASCII.GetBytes(SN);
                // The SN is cut off at 16 bytes, the size the reader below and the bootloader take,
                // and has no terminator when it fills the space. A null SN throws.
                int len = Math.Min(temp.Length, MaxSerialNumberSize);
                Buffer.BlockCopy(temp, 0, buf, i, len); // fill in rest with 0; no term char here
                i = BootloaderDataSize - 4;

                temp = new byte[] { 0x60, 0x0D, 0xF0, 0x0D };
                Buffer.BlockCopy(temp, 0, buf, i, temp.Length);

                return buf;
            }
            set
            {
                try
                {
                    BootloaderVersion = BitConverter.ToUInt16(value, 0);
                    DeviceType = BitConverter.ToUInt16(value, 2);
                    // The reader takes only 16 SN bytes; the flag is read from the last 4 bytes,
                    // where the writer puts it. Any exception is swallowed, leaving the earlier
                    // field values in place.
                    SN = Encoding.ASCII.GetString(value.Skip(4).Take(MaxSerialNumberSize).ToArray<byte>()).Trim('\0');
                    if (SN.Contains('?'))
                    {
                        // test device
                        SN = "?"; // for display purposes
                    }
                    ValidAppDataFlag = BitConverter.ToUInt32(value, BootloaderDataSize - 4);
                }
                catch
                {
                }
            }
        }
    }
}
