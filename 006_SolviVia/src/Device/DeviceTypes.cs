using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Text;

namespace SolviVia.Device
{
    public abstract class DeviceDescriptionData
    {
        // The revisions are in this class because all devices (including PAM, print) have
        // PCB, firmware, bootloader, etc. revision numbers

        // these are usually filled in by the device through
        // the protocol stream (USB/RS232) or ETHERNET
        // except for DeviceData, BurnCmd, ModelShortID we won't get these from the system
        // they are usually hard coded or determined by using the PID info from the USB
        public BootloaderDeviceData DeviceData;
        public string BurnCmd; // used with BurnLoader command
        public string ModelShortID; // the PID for USB, the port number for ethernet(hard-coded)
        public string ModelID;
        public string bootloader;
        public string firmware;

        [XmlIgnore]
        public abstract byte[] Buffer { get; set; }
    }

    [XmlRoot("DeviceDescriptionPRO4"), Serializable]
    public class DeviceDescriptionPRO4 : DeviceDescriptionData, ICloneable
    {   // revision numbers and hardware attributes
        // important for all devices - these are used by upgrade...e.g.
        // CPU and Power must be hardware matched to about the device they plug into the cage

        public enum REVISION_FIELDS
        {
            BOARD_REV_CPU,
            BOARD_REV_POWER,
            BOARD_REV_DEPTH,
            BOARD_REV_CAMERA_IO,
            DEVICE_REV_CAMERA,
            DEVICE_REV_LIGHTS,
            DEVICE_REV_THRUSTER_HORIZ,
            DEVICE_REV_THRUSTER_VERT
        }

        public const int REVISION_FIELD_LENGTH = 32;
        public const int KNOWN_REV_FIELD_COUNT = 8;

        // major number has to match or upgrade does not proceed
        // minor etc. is used to match upgrade files with upgrade loaders
        // suffix is also used to match upgrades with loaders - as well as study packages with
        // the rest of the SW.
        public uint DataStructVersionNumber;

        // revision order is in enum above
        public String[] Revision;

        // constructor
        public DeviceDescriptionPRO4()
        {
            Revision = new string[KNOWN_REV_FIELD_COUNT];
            DeviceData = new BootloaderDeviceData();
        }

        [XmlIgnore]
        public override byte[] Buffer
        {
            set
            {
                try
                {
                    // The first 32 bytes are the bootloader record, then a 4-byte version, then
                    // one 32-byte field per entry in Revision.
                    DeviceData.buffer = (value.Take<byte>(REVISION_FIELD_LENGTH).ToArray());

                    IEnumerable<byte> rest = value.Skip<byte>(REVISION_FIELD_LENGTH);

                    DataStructVersionNumber = (BitConverter.ToUInt32(rest.ToArray(), 0));

                    rest = rest.Skip<byte>(4);

                    for (int i = 0; i < Revision.Length; ++i)
                    {
                        Revision[i] = Encoding.ASCII.GetString(rest.Take<byte>(REVISION_FIELD_LENGTH).ToArray()).Trim('\0');
                        rest = rest.Skip<byte>(REVISION_FIELD_LENGTH);
                    }
                }
                catch
                {
                    System.Diagnostics.Debug.WriteLine("bad bytes in DeviceDescriptionPRO4.Buffer");
                }
            }
            get
            {
                // Size is 32 + 4 + 8 × 32 = 292 bytes with the default revision count.
                byte[] buf = new byte[sizeof(uint) + (Revision.Length * REVISION_FIELD_LENGTH) + REVISION_FIELD_LENGTH];

                int i = 0;

                // must have DeviceData first
                System.Buffer.BlockCopy(DeviceData.buffer, 0, buf, i, REVISION_FIELD_LENGTH);
                i += REVISION_FIELD_LENGTH;

                System.Buffer.BlockCopy(BitConverter.GetBytes(DataStructVersionNumber), 0, buf, i, sizeof(uint));
                i += sizeof(uint);

                for (int j = 0; j < Revision.Length; ++j)
                {
                    // A null revision string throws here; longer strings are cut at 32 bytes.
                    byte[] rev = Encoding.ASCII.GetBytes(Revision[j]);
                    int len = Math.Min(rev.Length, REVISION_FIELD_LENGTH);
                    System.Buffer.BlockCopy(rev, 0, buf, i, len); // fill in rest with 0
                    i += REVISION_FIELD_LENGTH;
                }

                return buf;
            }
        }

        /// <summary>
        /// Copies field by field. Any null string field throws when Clone is called on it.
        /// </summary>
        public object Clone()
        {
            DeviceDescriptionPRO4 ddd = new DeviceDescriptionPRO4();
            ddd.DataStructVersionNumber = this.DataStructVersionNumber;
            ddd.firmware = (String)this.firmware.Clone();
            ddd.ModelShortID = (String)this.ModelShortID.Clone();
            ddd.ModelID = (String)this.ModelID.Clone();
            ddd.bootloader = (String)this.bootloader.Clone();
            ddd.BurnCmd = (String)this.BurnCmd.Clone();
            ddd.Revision = new String[this.Revision.Length];
            for (int i = 0; i < this.Revision.Length; ++i)
            {
                ddd.Revision[i] = (String)this.Revision[i].Clone();
            }
            ddd.DeviceData.BootloaderVersion = this.DeviceData.BootloaderVersion;
            ddd.DeviceData.DeviceType = this.DeviceData.DeviceType;
            ddd.DeviceData.SN = (String)this.DeviceData.SN.Clone();
            ddd.DeviceData.ValidAppDataFlag = this.DeviceData.ValidAppDataFlag;

            return (object)ddd;
        }
    }


    public class DeviceDescriptionSimpleGeneric : DeviceDescriptionData
    {
        public uint DataStructVersionNumber;

        // constructor
        public DeviceDescriptionSimpleGeneric()
        {
            DeviceData = new BootloaderDeviceData();
        }

        [XmlIgnore]
        public override byte[] Buffer
        {
            set
            {
                try
                {
                    DeviceData.buffer = (value.Take<byte>(BootloaderDeviceData.BootloaderDataSize).ToArray());

                    IEnumerable<byte> rest = value.Skip<byte>(BootloaderDeviceData.BootloaderDataSize);

                    // The version follows the 32-byte record, where the getter writes it.
                    DataStructVersionNumber = (BitConverter.ToUInt32(rest.ToArray(), 0));

                }
                catch
                {
                    System.Diagnostics.Debug.WriteLine("bad bytes in DeviceDescriptionPRO4.Buffer");
                }
            }
            get
            {
                byte[] buf = new byte[sizeof(uint) + BootloaderDeviceData.BootloaderDataSize];

                int i = 0;

                // must have DeviceData first
                System.Buffer.BlockCopy(DeviceData.buffer, 0, buf, i, BootloaderDeviceData.BootloaderDataSize);
                i += BootloaderDeviceData.BootloaderDataSize;

                System.Buffer.BlockCopy(BitConverter.GetBytes(DataStructVersionNumber), 0, buf, i, sizeof(uint));

                return buf;
            }
        }
    }

    public class DeviceDescriptionPAM : DeviceDescriptionSimpleGeneric
    {
    }

    public class DeviceDescriptionManip : DeviceDescriptionSimpleGeneric
    {
    }
}
