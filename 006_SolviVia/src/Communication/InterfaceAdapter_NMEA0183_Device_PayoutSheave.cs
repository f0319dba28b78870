using System;
using System.Globalization;
using System.Xml.Serialization;

using SolviVia.Util;

namespace SolviVia.Communication
{
    [Serializable]
    [XmlRootAttribute("InterfaceAdapter_NMEA0183_Device_PayoutSheave")]
    public class InterfaceAdapter_NMEA0183_Device_PayoutSheave : InterfaceAdapter_NMEA0183_Device, IOverlayStringSource
    {
        /// <summary>
        /// Payout after LengthOffset is subtracted, in the units of field 2 of the incoming
        /// sentence.
        /// </summary>
        private double length;

        public double LengthOffset { get; set; }

        public string DisplayLabel { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string OutputString
        {
            // Goes through PhysicalUnits for display units. Example: length 12.34 formats as
            // "0012.3", so the label text reads "L: 0012.3" followed by the unit symbol.
            get { return DisplayLabel + " " + PhysicalUnits.Length(length).ToString("0000.0") + " " + PhysicalUnits.Length_Symbol; }
        }

        public InterfaceAdapter_NMEA0183_Device_PayoutSheave()
        {
            LengthOffset = 0.0;
            DisplayLabel = "L:";
        }

        public override string Function
        {
            get
            {
                return "Tether Payout";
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
            // Field 2 of the comma-split sentence, with field 0 the address. Invariant culture
            // keeps '.' as the decimal point on every locale. A short sentence, or an empty (no
            // reading) or non-numeric field, leaves the last length in place.
            string[] fields = sentence.Split(',');
            double value;
            if (fields.Length < 3 || !double.TryParse(fields[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return;
            length = value;

            // LengthOffset is in the same units as the raw reading; for example, 150.0 minus an
            // offset of 2.5 gives 147.5.
            length -= LengthOffset;
        }

    }
}
