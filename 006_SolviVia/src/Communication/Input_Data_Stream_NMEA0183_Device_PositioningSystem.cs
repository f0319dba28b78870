using System;
using System.Xml.Serialization;
using SolviVia.Communication;
using SolviVia.Util;

namespace SolviVia.Communication
{
    /// <summary>
    /// Capture GPS and other NMEA-0183 like devices. Note command interface is not handled.
    /// </summary>
    [Serializable()]
    [XmlRoot("Input_Data_Stream_NMEA0183_Device_PositioningSystem")]
    public class Input_Data_Stream_NMEA0183_Device_PositioningSystem : Input_Data_Stream_NMEA0183_Device, IOverlayStringSource
    {
        [XmlIgnore]
        public string OutputString
        {
            get
            {
                // Built on each read from the latest fix, so overlays always show the newest
                // position without any cache.
                return DisplayLabel + " " + GeoPos.ToString();
            }
        }

        /// <summary>
        /// Shared by both constructors so the label is set whichever one the serializer or caller
        /// uses.
        /// </summary>
        private void init()
        {
            DisplayLabel = "Pos:";
        }
        public GeoPosition GeoPos = new GeoPosition();

        /// <summary>
        /// default constructor. Should only be called by serial code.
        /// </summary>
        public Input_Data_Stream_NMEA0183_Device_PositioningSystem()
        {
            init();
        }

        /// <summary>
        /// Copies the settings of an existing stream so its type can be changed; Function and Type
        /// are fixed by this class, so assigning them has no effect unless the base setters store
        /// values the getters never read.
        /// </summary>
        public Input_Data_Stream_NMEA0183_Device_PositioningSystem(Input_Data_Stream_Base cp)
        {
            init();
            Designation = cp.Designation;
            PortName = cp.PortName;
            Function = cp.Function;
            Type = cp.Type;
            BaudRate = cp.BaudRate;
        }

        /// <summary>
        /// Function of the sensor
        /// </summary>
        public override string Function
        {
            get
            {
                // Index 0 of InputDataStreamTypes.functions identifies this as the positioning
                // device; the payout sheave uses index 2 (Tether_Payout).
                return InputDataStreamTypes.functions[(int)InputDataStreamTypes.StreamFunctions.ROV_Position];
            }
        }

        /// <summary>
        /// NMEA-0183 Sensor/data standard
        /// </summary>
        public override string Type       // NMEA-0183
        {
            get
            {
                return "NMEA-0183";
            }
        }

        public string DisplayLabel { get; set; }

        /// <summary>
        /// Accepts $GPXXX sentences and extracts position information
        /// </summary>
        /// <param name="sentence"></param>
        public override void HandleSentence(string sentence)
        {
            // Only GGA, GLL and RMC update the position; any other format is dropped and GeoPos
            // keeps its last fix.
            string format = NMEA0183_Protocol_Parser.GetFormat(sentence);
            if (format == "GGA")
            {
                NMEA0183_GGA gpsData = new NMEA0183_GGA(Designation, sentence);
                GeoPos.FromNMEA0183(gpsData.lat, gpsData.N_S, gpsData.lon, gpsData.E_W);
            }

            if (format == "GLL")
            {
                NMEA0183_GLL gpsData = new NMEA0183_GLL(Designation, sentence);
                GeoPos.FromNMEA0183(gpsData.lat, gpsData.N_S, gpsData.lon, gpsData.E_W);
            }

            if (format == "RMC")
            {
                NMEA0183_RMC gpsData = new NMEA0183_RMC(Designation, sentence);
                GeoPos.FromNMEA0183(gpsData.lat, gpsData.N_S, gpsData.lon, gpsData.E_W);
            }
        }
    }
}
