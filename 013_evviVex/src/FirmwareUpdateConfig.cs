/*
 * Persists the last-used firmware path as XML under the local application data folder, and builds
 * the ordered list of folders to search for firmware. The static class loads that file once in its
 * static constructor; when loading fails, the empty data object created just before stays in
 * place. Setting LastUsedFirmware writes the whole data object back at once. ConfigFileName
 * creates the folder on demand for both Load and Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace evviVex
{
    [Serializable]
    [XmlRoot("evviVex_ConfigData")]
    public class FirmwareUpdateConfigData
    {
        public string FilenameLastUsedFirmware;

        /// <summary>
        /// Not serialized, and rebuilt on every read in this order: the executable's folder, the
        /// SolviVia data folder, its Firmware subfolder, the last-used file's folder, then drive
        /// roots.
        /// </summary>
        [XmlIgnore]
        public List<string> SearchPath
        {
            get
            {
                List<string> searchPath = new List<string>();

                //first, search "Here"
                searchPath.Add(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\");

                //second, search in application data
                searchPath.Add(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                            @"\SolviVia\");

                //third, search in specific firmware store location
                searchPath.Add(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) +
                            @"\SolviVia\Firmware\");

                // Only added once a last-used file is known; unlike the entries above it, this one
                // has no trailing backslash.
                if (FilenameLastUsedFirmware != null)
                    searchPath.Add(Path.GetDirectoryName(FilenameLastUsedFirmware));

                //last, search on root of all fixed and removable drives
                string[] logicalDrives = System.Environment.GetLogicalDrives();
                foreach (String s in logicalDrives)
                {
                    DriveInfo d = new DriveInfo(s);
                    // Network, optical and other drive types are left out.
                    if ((d.DriveType == DriveType.Fixed) || (d.DriveType == DriveType.Removable))
                        searchPath.Add(s);
                }

                return searchPath;
            }
        }
    }

    [Serializable]
    [XmlRoot("evviVex_Settings")]
    static class FirmwareUpdateConfig
    {
        static FirmwareUpdateConfig()
        {
            // Assigned before Load, so data is never null even if the config file is missing or
            // unreadable.
            data = new FirmwareUpdateConfigData();
            Load();
        }
        public static bool Load()
        {
            bool retVal = true;
            StreamReader reader = null;

            string fname = ConfigFileName;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FirmwareUpdateConfigData));

                reader = new StreamReader(fname);
                FirmwareUpdateConfigData loadedData = (FirmwareUpdateConfigData)serializer.Deserialize(reader);
                reader.Close();
                // Replaced only after a complete deserialization, so a failed load keeps the
                // current data.
                data = loadedData;
            }
            catch
            {
                retVal = false;
            }

            if (reader != null) reader.Close();

            return retVal;
        }
        /// <summary>
        /// Unlike Load, errors here are not caught and reach the caller.
        /// </summary>
        public static void Save()
        {
            string fname = ConfigFileName;

            XmlSerializer serializer = new XmlSerializer(typeof(FirmwareUpdateConfigData));

            StreamWriter writer = new StreamWriter(fname);
            serializer.Serialize(writer, data);
            writer.Close();
        }


        public static string LastUsedFirmware
        {
            get
            {
                return data.FilenameLastUsedFirmware;
            }
            set
            {
                data.FilenameLastUsedFirmware = value;
                Save();
            }
        }



        private static string ConfigFileName
        {
            get
            {
                string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia\";
                if (Directory.Exists(directory) == false)
                    Directory.CreateDirectory(directory);

                return directory + "vrFirmwareUpdate.config";
            }
        }
        /// <summary>
        /// Public and writable; changes made through it directly are only stored by a later Save.
        /// </summary>
        public static FirmwareUpdateConfigData data;

    }
}
