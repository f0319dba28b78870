using System;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using SolviVia;
using SolviVia.Communication;
using Xunit;

namespace ixriTo.Tests.Screens
{
    // C16. DataExportSettingsDisplay (WPF) builds Output_Data_Stream_NMEA0183 streams from its
    // check boxes and starts them; the output thread calls DoOutput every MinDelay.
    public class DataExportTests
    {
        [DllImport("libc")] static extern int open(string path, int flags, int mode);

        // Mono's SerialPort.Open needs a real serial line (its DTR ioctl fails on a pseudo-terminal),
        // so the stream's own port is handed Mono's serial stream over a file descriptor instead.
        static void OpenPortOnFile(SerialPort port, string file)
        {
            int fd = open(file, 1 | 0x200, 0);
            Type streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
            object stream = FormatterServices.GetUninitializedObject(streamType);
            streamType.GetField("fd", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stream, fd);
            typeof(SerialPort).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(port, stream);
            typeof(SerialPort).GetField("is_open", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(port, true);
        }

        static string Output(ROV rov, Action<Output_Data_Stream_NMEA0183> check)
        {
            Output_Data_Stream_NMEA0183 stream = new Output_Data_Stream_NMEA0183();
            stream.MinDelay = 0;
            check(stream);
            stream.SetROV(rov);
            string file = Path.GetTempFileName();
            OpenPortOnFile(stream.port.port, file);
            stream.DoOutput();
            stream.Close();
            return File.ReadAllText(file);
        }

        [Fact]
        public void CheckedSentencesAreWrittenFromTheRov()
        {
            ROV rov = new ROV();
            rov.watertemp = 12.5;
            rov.navigation.Yaw = 90;

            string all = Output(rov, s => { s.SendDPT = true; s.SendHDG = true; s.SendPVRND = true; s.SendMTW = true; });
            Assert.Contains("$VRDPT,", all);
            Assert.Contains("$VRHDG,90.0,", all);
            Assert.Contains("$VRMTW,12.5,C*", all);
            Assert.Contains("$PVRND,", all);

            Assert.Equal(NMEA0183_Protocl_Generator.MTW_str(12.5), Output(rov, s => s.SendMTW = true));
        }
    }
}
