using System;
using System.Xml.Serialization;

using SolviVia.Util;

namespace SolviVia.Communication
{
    /// <summary>
    /// LAT <-> LonG <-> LeeWay
    /// NOTE - The projection system will usually spit out NMEA-0183 data sentence, like GPGGA
    /// and GPRMC, so the user will have to pass over this and select that data bit from within
    /// </summary>
    [Serializable]
    [XmlRootAttribute("InterfaceAdapter_NMEA0183_Device_PositioningSystem")]
    public class InterfaceAdapter_NMEA0183_Device_PositioningSystem : InterfaceAdapter_NMEA0183_Device, IOverlayStringSource
    {
        /// <summary>
        /// Nothing in this class assigns these after construction, so OutputString shows the
        /// constructor's zeros.
        /// </summary>
        private double lat;
        private double lon;

        public string DisplayLabel
        {
            get;
            set;
        }

        [System.Xml.Serialization.XmlIgnore]
        public string OutputString
        {
            // "0000.0" pads to four integer digits; a negative value keeps its sign, so -12.5
            // formats as "-0012.5".
            get { return DisplayLabel + " " + lat.ToString("0000.0") + " " + lon.ToString("0000.0"); }
        }

        public InterfaceAdapter_NMEA0183_Device_PositioningSystem()
        {
            lat = 0.0;
            lon = 0.0;
            DisplayLabel = "Pos:";
        }

        public override string Function
        {
            get
            {
                return "Rov Position";
            }
        }

        public override string Type
        {
            get
            {
                return "NMEA-0183";
            }
        }

        public override void HandleSentence(string sentence)
        {
            // The sentence is only written to the console; lat and lon are left unchanged.
            System.Console.WriteLine(sentence);
        }

    }
}
