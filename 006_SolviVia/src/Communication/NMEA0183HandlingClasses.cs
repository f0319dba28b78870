/*
 * Parses NMEA 0183 text sentences into typed readers. NMEA0183_DataObject splits a whole sentence
 * at commas and the asterisk, then takes the two-letter talker id and three-letter format from the
 * first field. The GGA, GLL and RMC subclasses read fields by fixed index and parse them on each
 * property read, so a malformed or empty field throws only when that property is read.
 * NMEA0183_TimeStamp decodes hhmmss.ss time fields. NMEA0183_Checksum gives the XOR checksum as
 * two uppercase hex digits, which the generator appends after '*'.
 */
using System;
using System.Globalization;

namespace SolviVia.Communication
{
    public class NMEA0183_TimeStamp
    {
        public int hh;
        public int mm;
        public int ss;
        public int ms;

        /// <summary>
        /// The constructor reads fixed character positions, so a field shorter than six characters
        /// throws IndexOutOfRangeException. ms stays 0 unless the field is exactly nine characters
        /// long. Example: "123519.45" gives hh 12, mm 35, ss 19 and ms 450.
        /// </summary>
        public NMEA0183_TimeStamp(string field)
        {
            // Field should have form hhmmss.ss
            string s;

            s = "" + field[0] + field[1];
            hh = int.Parse(s);

            s = "" + field[2] + field[3];
            mm = int.Parse(s);

            s = "" + field[4] + field[5];
            ss = int.Parse(s);

            if (field.Length == 9) // leave off with too few characters
            {
                s = "" + field[7] + field[8];
                // The two digits are hundredths of a second, so multiplying by 10 gives
                // milliseconds: ".45" becomes 450.
                ms = int.Parse(s) * 10; // only 2 decimal places in NMEA
            }
        }
        public override string ToString()
        {
            // The "00" format only pads to two digits, so 450 ms prints as "450" and 0 ms prints
            // as "00".
            return hh.ToString("00") + ":" + mm.ToString("00") + ":" + ss.ToString("00") + "." + ms.ToString("00");
        }
    }
    public class NMEA0183_Checksum
    {
        /// <summary>
        /// Holds the two hex characters of the checksum, high nibble first.
        /// </summary>
        char[] val;

        /// <summary>
        /// d carries a nibble value from 0 to 15 in a char. Values 0-9 map to '0'-'9' and 10-15 map
        /// to 'A'-'F'.
        /// </summary>
        char NibbleToHexChar(char d)
        {
            if (d < 10)
            {
                return (char)('0' + d);
            }
            return (char)('A' + d - 10);
        }

        /// <summary>
        /// str should be only the text between '$' and '*'. Each character is cut to a byte and
        /// XORed into the sum. Example: "AB" gives 0x41 ^ 0x42 = 0x03, which is written as "03".
        /// </summary>
        public NMEA0183_Checksum(string str)
        {
            val = new char[2];

            byte chksum = 0;

            for (int i = 0; i < str.Length; i++)
            {
                chksum ^= (byte)str[i];
            }

            char c1 = (char)((chksum & 0xF0) >> 4);
            char c2 = (char)(chksum & 0xF);

            val[0] = NibbleToHexChar(c1);
            val[1] = NibbleToHexChar(c2);

        }
        public override string ToString()
        {
            return new String(val);
        }
    }
    public class NMEA0183_DataObject
    {
        public string sentence;
        public string id;
        public string format;
        public string source;
        public string[] fields;

        public void init(string src, string nmea_sentence)
        {
            source = src;
            sentence = nmea_sentence;
            char[] delimiters = { ',', '*' };

            // The checksum becomes the last element because '*' is also a delimiter. Empty fields
            // stay as empty strings, so the field indexes keep their positions.
            fields = sentence.Split(delimiters);

            // Substring(1, 2) skips the '$': "$GPGGA" gives id "GP" and format "GGA". A first
            // field shorter than six characters throws ArgumentOutOfRangeException.
            id = fields[0].Substring(1, 2);
            format = fields[0].Substring(3, 3);
        }



        public NMEA0183_DataObject(string src, string nmea_sentence)
        {
            init(src, nmea_sentence);
        }


    }
    public class NMEA0183_GGA : NMEA0183_DataObject
    {
        // Global Positioning System Fix Data. Time, Position and fix related data for a GPS receiver.
        public NMEA0183_GGA(string src, string nmea_sentence)
            : base(src, nmea_sentence)
        {
        }

        public NMEA0183_TimeStamp timestamp
        {
            get
            {
                return new NMEA0183_TimeStamp(fields[1]);
            }
        }
        /// <summary>
        /// The value is returned as sent (NMEA ddmm.mmmm) with no conversion to degrees and no
        /// sign. The hemisphere is read separately from N_S.
        /// </summary>
        public double lat
        {
            get
            {
                return double.Parse(fields[2], CultureInfo.InvariantCulture);
            }
        }

        public char N_S
        {
            get
            {
                return fields[3][0];
            }
        }

        public double lon
        {
            get
            {
                return double.Parse(fields[4], CultureInfo.InvariantCulture);
            }
        }

        public char E_W
        {
            get
            {
                return fields[5][0];
            }
        }

        // 0 - invalid
        // 1 - fix valid
        // 2 - synced by restart, no valid position
        public double quality
        {
            // The quality code is an integer in the sentence but is parsed as a double.
            get
            {
                return double.Parse(fields[6], CultureInfo.InvariantCulture);
            }
        }

        // number of Satellites being tracked (00-12)
        public int satCnt
        {
            get
            {
                return int.Parse(fields[7]);
            }
        }

        public double hdop
        {
            get
            {
                return double.Parse(fields[8], CultureInfo.InvariantCulture);
            }
        }

        public double alt
        {
            get
            {
                return double.Parse(fields[9], CultureInfo.InvariantCulture);
            }
        }
        public char altUnits
        {
            get
            {
                return fields[10][0];
            }
        }

        public double geoidalSeparation
        {
            get
            {
                return double.Parse(fields[11], CultureInfo.InvariantCulture);
            }
        }
        public char geoidalSeparationUnits
        {
            get
            {
                return fields[12][0];
            }
        }

        /// <summary>
        /// This field is empty when no differential data is present, and double.Parse throws
        /// FormatException on an empty string.
        /// </summary>
        public double ageOfDifferentialData
        {
            get
            {
                return double.Parse(fields[13], CultureInfo.InvariantCulture);
            }
        }

        public int differentialStationID
        {
            get
            {
                // The last GGA field comes before '*', so in "0000*47" fields[14] is "0000" and
                // fields[15] is the checksum "47".
                return int.Parse(fields[14]);
            }
        }
    }

    /// <summary>
    /// GLL field order is latitude, N/S, longitude, E/W and then UTC time at index 5.
    /// </summary>
    public class NMEA0183_GLL : NMEA0183_DataObject
    {
        public NMEA0183_GLL(string src, string nmea_sentence)
            : base(src, nmea_sentence)
        {
        }

        public double lat
        {
            get
            {
                return double.Parse(fields[1], CultureInfo.InvariantCulture);
            }
        }

        public char N_S
        {
            get
            {
                return fields[2][0];
            }
        }

        public double lon
        {
            get
            {
                return double.Parse(fields[3], CultureInfo.InvariantCulture);
            }
        }

        public char E_W
        {
            get
            {
                return fields[4][0];
            }
        }

        public NMEA0183_TimeStamp timestamp
        {
            get
            {
                return new NMEA0183_TimeStamp(fields[5]);
            }
        }
    }
    public class NMEA0183_RMC : NMEA0183_DataObject
    {
        public NMEA0183_RMC(string src, string nmea_sentence)
            : base(src, nmea_sentence)
        {
        }
        public NMEA0183_TimeStamp timestamp
        {
            get
            {
                return new NMEA0183_TimeStamp(fields[1]);
            }
        }

        public char Valid
        {
            get
            {
                // This is the first character of the RMC status field.
                return fields[2][0];
            }
        }

        public double lat
        {
            get
            {
                return double.Parse(fields[3], CultureInfo.InvariantCulture);
            }
        }

        public char N_S
        {
            get
            {
                return fields[4][0];
            }
        }

        public double lon
        {
            get
            {
                return double.Parse(fields[5], CultureInfo.InvariantCulture);
            }
        }

        public char E_W
        {
            get
            {
                return fields[6][0];
            }
        }

        public double SOG
        {
            get
            {
                return double.Parse(fields[7], CultureInfo.InvariantCulture);
            }
        }

        public double CMG
        {
            get
            {
                return double.Parse(fields[8], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The ddmmyy date is kept as a number, so a leading zero is lost: "010120" becomes 10120.
        /// </summary>
        public uint date
        {
            get
            {
                return uint.Parse(fields[9]);
            }
        }

        public double magVariation
        {
            get
            {
                // This field is often empty, and an empty value throws FormatException here.
                return double.Parse(fields[10], CultureInfo.InvariantCulture);
            }
        }

        public char magEW
        {
            get
            {
                return fields[11][0];
            }
        }
    }
}
