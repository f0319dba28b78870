/*
 * Saves accessory device settings as XML files, one per device, in a folder under the user's local
 * application data.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SolviVia.Communication;
using SolviVia.Util;

namespace SolviVia.Device
{
    public class AccessoryConfigurationFiles
    {
        public string StandardDirectory
        {
            get
            {
                // The folder is checked and created on each read, so callers can always write
                // straight into the returned path, which ends in a backslash.
                string str = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia\" +
                    "AccessoryDevices" + @"\";


                if (!Directory.Exists(str))
                    Directory.CreateDirectory(str);

                return str;
            }
        }

        public void Save(Protocol_PRO4_IDevice device)
        {
            //
            // Write the new format.
            //
            SingleObjectSerializer SingleObjectWriter = new SingleObjectSerializer();
            // The file is named after DeviceName plus ".dev", and SingleObjectSerializer stores
            // the device's type names with it so it can be read back without naming the type.
            SingleObjectWriter.Write(StandardDirectory + device.DeviceName + ".dev", device);
        }
    }
}
