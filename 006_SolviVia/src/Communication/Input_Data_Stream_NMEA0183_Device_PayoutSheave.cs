using System;
using System.Globalization;
using System.Xml.Serialization;
using SolviVia.Communication;
using SolviVia.Util;

namespace SolviVia.Communication
{
    /// <summary>
    /// Capture GPS and other NMEA-0183 like devices. Note command interface is not handled.
    /// </summary>
    [Serializable()]
    [XmlRoot("Input_Data_Stream_NMEA0183_Device_PayoutSheave")]
    public class Input_Data_Stream_NMEA0183_Device_PayoutSheave : Input_Data_Stream_NMEA0183_Device, IOverlayStringSource
    {        
        /// <summary>
        /// Extra Overlay information, calculated to
        /// be ready for displaying.
        /// </summary>
        [XmlIgnore]
        public string OutputString
        {
            get
            {
                // Format 0000.0 pads to four integer digits and one decimal, e.g. 42.37 shows as
                // 0042.4, keeping the overlay width steady.
                return DisplayLabel + " " + PhysicalUnits.Length(length).ToString("0000.0") + " " + PhysicalUnits.Length_Symbol;
            }
        }
        double length;

        /// <summary>
        /// default constructor. Should only be called by serial code.
        /// </summary>
        public Input_Data_Stream_NMEA0183_Device_PayoutSheave() 
        {
            // Offset zero means raw counter lengths are shown until a zero is set.
            LengthOffset = 0;
            DisplayLabel = "L:";
        }

        /// <summary>
        /// Function of the sensor
        /// </summary>
        public override string Function
        {
            get
            {
                return InputDataStreamTypes.functions[(int)InputDataStreamTypes.StreamFunctions.Tether_Payout];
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

        /// <summary>
        /// Set "zero" for length of payout given a current length
        /// </summary>
        public double LengthOffset { get; set; }

        public string DisplayLabel { get; set; }
        /// <summary>
        /// Accepts sentences and extracts payout length information
        /// </summary>
        /// <param name="sentence"></param>
        public override void HandleSentence(string sentence)
        {
            // The payout length is taken as the third comma-separated field, with '.' as the decimal
            // point on every locale. A sentence with fewer fields, or an empty (no reading) or
            // non-numeric field, leaves the last length in place.
            string[] fields = sentence.Split(',');
            double value;
            if (fields.Length < 3 || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return;
            length = value;
            // Subtracting the offset makes the reading relative to a chosen zero, e.g. a counter
            // at 152.5 with offset 2.5 shows 150.0.
            length -= LengthOffset;
        }
    }
}
