/*
 * Builds outgoing NMEA 0183 sentences: DPT depth, MTW water temperature, HDG heading and a
 * proprietary PVRND record. Each _str method joins the talker ID and the fields, formatted in
 * invariant culture so the decimal separator is always '.'. It checksums that data part with
 * NMEA0183_Checksum and wraps it as '$', data, '*', checksum and CRLF. The byte[] variants only
 * ASCII-encode the matching string.
 */
using System;
using System.Globalization;
using System.Text;

namespace SolviVia.Communication
{
    public class NMEA0183_Protocl_Generator
    {
        public const char DELIM_SYNC = '$';
        public const char DELIM_FIELD = ',';
        public const char DELIM_CHKSUM = '*';
        public const string DELIM_EOL = "\r\n";

        /// <summary>
        /// This is a static field shared by every sentence, and it is part of the checksummed text.
        /// Changing it changes every later sentence.
        /// </summary>
        static public string TalkerID = "VR";

        /// <summary>
        /// Values are rounded to one decimal. Example: (12.34, 0.5) gives the data part
        /// "VRDPT,12.3,0.5", followed by '*', its checksum and CRLF.
        /// </summary>
        static public string DPT_str(double depth_m, double offset_m)
        {
            string dataPart = TalkerID + "DPT," + depth_m.ToString("0.0", CultureInfo.InvariantCulture) + "," + offset_m.ToString("0.0", CultureInfo.InvariantCulture);
            NMEA0183_Checksum chkSum = new NMEA0183_Checksum(dataPart);
            return DELIM_SYNC + dataPart + DELIM_CHKSUM + chkSum + DELIM_EOL;
        }
        static public byte[] DPT(double depth_m, double offset_m)
        {
            return Encoding.ASCII.GetBytes(DPT_str(depth_m, offset_m));
        }

        /// <summary>
        /// Zero and positive angles give 'E'; only negative angles give 'W'.
        /// </summary>
        static public char EW(double angle)
        {
            if (angle < 0)
            {
                return 'W';
            }
            return 'E';
        }


        static public byte[] MTW(double temperature_c)
        {
            return Encoding.ASCII.GetBytes(MTW_str(temperature_c));
        }
        static public string MTW_str(double temp_c)
        {
            // The unit 'C' is a field of its own, after the temperature.
            string dataPart = TalkerID + "MTW," + temp_c.ToString("0.0", CultureInfo.InvariantCulture) + DELIM_FIELD + 'C';
            NMEA0183_Checksum chkSum = new NMEA0183_Checksum(dataPart);
            return DELIM_SYNC + dataPart + DELIM_CHKSUM + chkSum + DELIM_EOL;
        }

        static public string HDG_str(double heading, double deviation, double variation)
        {
            // Deviation and variation are written as magnitudes followed by a hemisphere letter.
            // Example: deviation -2.5 becomes "2.5,W".
            string dataPart = TalkerID + "HDG," + heading.ToString("0.0", CultureInfo.InvariantCulture) + "," + Math.Abs(deviation).ToString("0.0", CultureInfo.InvariantCulture) + ","
                + EW(deviation) + "," + Math.Abs(variation).ToString("0.0", CultureInfo.InvariantCulture) + "," + EW(variation);
            NMEA0183_Checksum chkSum = new NMEA0183_Checksum(dataPart);
            return DELIM_SYNC + dataPart + DELIM_CHKSUM + chkSum + DELIM_EOL;
        }
        static public byte[] HDG(double heading, double deviation, double variation)
        {
            return Encoding.ASCII.GetBytes(HDG_str(heading, deviation, variation));
        }

        /// <summary>
        /// The date and time become two comma-separated fields, e.g. "03/07/2020,14:05:09.123", on
        /// every locale.
        /// </summary>
        static public string Timestamp_mS(DateTime time)
        {
            return time.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + DELIM_FIELD + time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
        static public string PVRND_str(DateTime time, double depth_m, double yaw, double pitch, double roll)
        {
            // With the default talker ID the tag is "PVRND". The date and time take two fields,
            // and depth, yaw, pitch and roll are written with three decimals.
            string dataPart = "P" + TalkerID + "ND" + DELIM_FIELD + Timestamp_mS(time)
                + DELIM_FIELD + depth_m.ToString("0.000", CultureInfo.InvariantCulture) + DELIM_FIELD + yaw.ToString("0.000", CultureInfo.InvariantCulture)
                + DELIM_FIELD + pitch.ToString("0.000", CultureInfo.InvariantCulture) + DELIM_FIELD + roll.ToString("0.000", CultureInfo.InvariantCulture);
            NMEA0183_Checksum chkSum = new NMEA0183_Checksum(dataPart);
            return DELIM_SYNC + dataPart + DELIM_CHKSUM + chkSum + DELIM_EOL;
        }
        static public byte[] PVRND(DateTime time, double depth_m, double yaw, double pitch, double roll)
        {
            return Encoding.ASCII.GetBytes(PVRND_str(time, depth_m, yaw, pitch, roll));
        }
    }
}
