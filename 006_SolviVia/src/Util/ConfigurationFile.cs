/*
 * Loads and saves one value of type T as XML in a per-user folder under the local application data
 * directory. SaveFile serializes either a given value or the Data field to StandardDirectory plus
 * the file name. Load deserializes the file back into Data and reports success as a bool. Both can
 * pass extra types to the XmlSerializer.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;


namespace SolviVia.Util
{
    public class ConfigurationFile<T>
    {
        // data
        public T Data;

        public string SubDirectory { get; set; }
        /// <summary>
        /// The folder sits under the local application data folder in SolviVia, plus SubDirectory
        /// when it is set; it is created on first access.
        /// </summary>
        public string StandardDirectory
        {
            get
            {
                var dir = "";
                if (SubDirectory != null)
                {
                    dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\" + SubDirectory + "\\";
                }
                else
                {
                    dir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\";
                }

                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
        }


        /// <summary>
        /// Creates or overwrites the file. With null AdditionalTypes the serializer knows only T,
        /// so derived types held inside Data need the list.
        /// </summary>
        public void SaveFile(string filename, T Data, Type[] AdditionalTypes)
        {
            StreamWriter sw = new StreamWriter(StandardDirectory + filename);
            XmlSerializer ser;

            if (AdditionalTypes != null)
            {
                ser = new XmlSerializer(typeof(T), AdditionalTypes);
            }
            else
            {
                ser = new XmlSerializer(typeof(T));
            }
            ser.Serialize(sw, Data);
            sw.Close();
        }
        public void SaveFile(string filename, T Data)
        {
            SaveFile(filename, Data, null);
        }

        /// <summary>
        /// Writes the current Data field.
        /// </summary>
        public void SaveFile(string filename)
        {
            SaveFile(filename, Data, null);
        }

        /// <summary>
        /// On any failure, including a missing file, it logs the message and returns false, leaving
        /// Data as it was. DTD processing is prohibited and no resolver is set, so the file cannot
        /// pull in external entities.
        /// </summary>
        public bool Load(string filename, Type[] AdditionalTypes)
        {
            bool ret = true;
            StreamReader sr = null;
            try
            {

                XmlSerializer ser = new XmlSerializer(typeof(T), AdditionalTypes);
                sr = new StreamReader(StandardDirectory + filename);
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                Data = (T)ser.Deserialize(XmlReader.Create(sr, settings));
                sr.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error Loading config file" + StandardDirectory + filename + " " + ex.Message);

                ret = false;
            }
            if (sr != null)
            {
                sr.Close();
            }
            return ret;
        }

        public bool Load(string filename)
        {

            // An empty array gives the serializer no extra types, the same as serializing T alone.
            return Load(filename, new Type[] { });
            
        }
        
    }
}
