/*
 * Exercises NMEA0183 handling: positioning and payout sheave streams parse sentences into a
 * position or a tether length, and the generator builds output sentences. Feed splits text over
 * two receive events so sentences must be reassembled across chunks, and CheckedFields validates
 * framing and checksum before returning the fields.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using SolviVia.Communication;
using SolviVia.Mathematics.Geometry;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K4 NMEA0183 input (positioning, payout), K5 NMEA0183 output sentences
    public class NmeaTests
    {
        /// <summary>
        /// The split offset is a byte index into the ASCII text; each half arrives as its own
        /// DataReceived event, as a serial port may deliver it.
        /// </summary>
        static void Feed(Input_Data_Stream_NMEA0183_Device stream, string text, int split)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            stream.Port_ReceivedData(null, new CommPort.DataReceivedArgs(b.Take(split).ToArray()));
            stream.Port_ReceivedData(null, new CommPort.DataReceivedArgs(b.Skip(split).ToArray()));
        }

        [Fact]
        public void K4_GgaAndRmcUpdateGeoPosition()
        {
            var gps = new Input_Data_Stream_NMEA0183_Device_PositioningSystem();
            Assert.False(gps.GeoPos.Valid);
            // The text before '$' must be skipped, and the split at 20 falls inside the latitude
            // field. 4807.038 N is read as 48 degrees 07.038 minutes.
            Feed(gps, "noise$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n", 20);
            Assert.Equal("048\u00b0 07.0380' N 011\u00b0 31.0000' E", gps.GeoPos.ToString());

            const string rmc = "$GPRMC,123519,A,3351.500,S,15112.250,W,022.4,084.4,230394,003.1,W*6A\r\n";
            // The split at 9 falls inside the ZDA sentence; the RMC that follows it in the second
            // chunk replaces the GGA position.
            Feed(gps, "$GPZDA,1,2*00\r\n" + rmc, 9);
            Assert.Equal("033\u00b0 51.5000' S 151\u00b0 12.2500' W", gps.GeoPos.ToString());
            Assert.Equal(84.4, new NMEA0183_RMC("gps", rmc).CMG);     // a decimal course over ground
            Assert.Equal(InputDataStreamTypes.functions[(int)InputDataStreamTypes.StreamFunctions.ROV_Position], gps.Function);
        }

        [Fact]
        public void K4_PayoutSheaveLengthAndFunction()
        {
            var sheave = new Input_Data_Stream_NMEA0183_Device_PayoutSheave();
            // The offset is subtracted from the reading: 152.5 - 2.5 gives 150.0, printed as "L:
            // 0150.0 m".
            sheave.LengthOffset = 2.5;
            // no reading (empty field) and a short sentence keep the last length, on the receive path
            Feed(sheave, "$PXLEN,A,152.5,M*00\r\n$PXLEN,A,,M*00\r\n$PXLEN*00\r\n", 7);
            Assert.Equal("L: 0150.0 m", sheave.OutputString);
            Assert.Equal("Tether Payout", sheave.Function);

            // The adapter takes whole sentences directly and has no offset set, so 12.5 shows
            // unchanged and the empty field again keeps it.
            var adapter = new InterfaceAdapter_NMEA0183_Device_PayoutSheave();
            adapter.HandleSentence("$PXLEN,A,12.5,M*00\r\n");
            adapter.HandleSentence("$PXLEN,A,,M*00\r\n");
            Assert.Equal("L: 0012.5 m", adapter.OutputString);
        }

        // Sentences are read and written with '.' decimals under a comma-decimal culture.
        [Fact]
        public void K4_K5_PointDecimalsOnACommaLocale()
        {
            var gps = new Input_Data_Stream_NMEA0183_Device_PositioningSystem();
            var sheave = new Input_Data_Stream_NMEA0183_Device_PayoutSheave();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses ',' as its decimal separator; the previous culture is restored in finally
            // so later tests on this thread are not affected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Feed(gps, "$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*47\r\n", 5);
                Feed(sheave, "$PXLEN,A,152.5,M*00\r\n", 7);
                Assert.Equal(new Angle(27, 42.8271, 0).rad, new Angle("2742.8271").rad, 12);
                Assert.Equal(new[] { "VRDPT", "12.3", "0.5" }, CheckedFields(NMEA0183_Protocl_Generator.DPT_str(12.34, 0.5)));
                // The date keeps '/' separators with the month first, where de-DE itself would
                // format it as 07.03.2020.
                Assert.Equal("03/07/2020", CheckedFields(NMEA0183_Protocl_Generator.PVRND_str(new DateTime(2020, 3, 7), 10.5, 90, -1, 2))[1]);
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            // Checked after the culture is restored, these show that values parsed under de-DE
            // kept their point decimals: 152.5 with no offset.
            Assert.Equal("048\u00b0 07.0380' N 011\u00b0 31.0000' E", gps.GeoPos.ToString());
            Assert.Equal("L: 0152.5 m", sheave.OutputString);
        }

        // The checksum is the XOR of everything between '$' and '*', as two hex digits.
        static string[] CheckedFields(string sentence)
        {
            Assert.StartsWith("$", sentence);
            Assert.EndsWith("\r\n", sentence);
            int star = sentence.IndexOf('*');
            byte x = 0;
            foreach (char c in sentence.Substring(1, star - 1)) x ^= (byte)c;
            // The XOR byte is printed as two uppercase hex digits and must equal the two
            // characters after '*'.
            Assert.Equal(x.ToString("X2"), sentence.Substring(star + 1, 2));
            // The fields leave out '$' and the checksum, so the first one is the talker and
            // sentence type, such as "VRDPT".
            return sentence.Substring(1, star - 1).Split(',');
        }

        [Fact]
        public void K5_OutputSentencesCarryFieldsAndChecksum()
        {
            Assert.Equal(new[] { "VRDPT", "12.3", "0.5" }, CheckedFields(NMEA0183_Protocl_Generator.DPT_str(12.34, 0.5)));
            // A negative deviation of -2.5 is written as 2.5 W, a positive variation of 3 as 3.0
            // E.
            Assert.Equal(new[] { "VRHDG", "100.0", "2.5", "W", "3.0", "E" }, CheckedFields(NMEA0183_Protocl_Generator.HDG_str(100, -2.5, 3)));
            Assert.Equal(new[] { "VRMTW", "15.5", "C" }, CheckedFields(Encoding.ASCII.GetString(NMEA0183_Protocl_Generator.MTW(15.5))));
            var f = CheckedFields(NMEA0183_Protocl_Generator.PVRND_str(new DateTime(2020, 3, 7, 14, 5, 9, 123), 10.5, 90, -1, 2));
            Assert.Equal("PVRND", f[0]);
            Assert.Equal("14:05:09.123", f[2]);
            Assert.Equal(new[] { "10.500", "90.000", "-1.000", "2.000" }, f.Skip(3).ToArray());
        }
    }
}
