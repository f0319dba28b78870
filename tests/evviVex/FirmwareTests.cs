/*
 * Tests the firmware classes that sit under the update window. Firmware_File parses Intel HEX text
 * that WriteHex builds, and FirmwareUpdater picks the newest local image and writes a reset.
 * FirmwareUpdaterSerialDriver's receive handler runs a whole flash. For the driver, Link gives the
 * CommPort's serial stream the write end of a nonblocking pipe, Device feeds device bytes straight
 * into the private receive handler, and Sent drains what the driver wrote. The tests then compare
 * the full byte stream and the raised events, and every file goes into a GUID-named temp folder
 * from TempDir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using evviVex;
using Xunit;

namespace ixriTo.Tests.evviVex
{
    // FirmwareUpdateWindow (WPF: builds the reset frame in Reset_Click) cannot load under Mono; the classes under it are tested.
    public class FirmwareTests
    {
        /// <summary>
        /// Each call makes a fresh GUID folder under the temp path with the given last name, so E1
        /// can use a dotted folder name and tests never share files.
        /// </summary>
        static string TempDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(dir);
            return dir;
        }

        // Intel HEX data records of up to 16 bytes from address, then the EOF record.
        static string WriteHex(string dir, int address, byte[] data)
        {
            var lines = new List<string>();
            for (int o = 0; o < data.Length; o += 16)
            {
                byte[] rec = data.Skip(o).Take(16).ToArray();
                int a = address + o;
                // The checksum is the two's complement of the low byte of count + address high +
                // address low + type 00 + data. For example, the end record :00000001FF sums to 1,
                // and -1 as a byte is FF. 40 bytes at 0x0100 give records of 16, 16 and 8 bytes at
                // 0x0100, 0x0110 and 0x0120.
                byte cs = (byte)(rec.Length + (a >> 8) + (a & 0xFF) + rec.Sum(b => b));
                lines.Add(":" + rec.Length.ToString("X2") + a.ToString("X4") + "00"
                    + string.Concat(rec.Select(b => b.ToString("X2"))) + ((byte)-cs).ToString("X2"));
            }
            lines.Add(":00000001FF");
            // The name is always Pro_1.hex, and callers keep images apart by folder.
            string path = Path.Combine(dir, "Pro_1.hex");
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Gives non-constant bytes 3, 10, 17, ... that wrap past 255, so any misplaced or missing
        /// byte changes the comparisons.
        /// </summary>
        static byte[] Image(int n) { return Enumerable.Range(0, n).Select(i => (byte)(i * 7 + 3)).ToArray(); }

        [Fact]
        public void E2_HexFileParsesIntoBufferAndSpan()
        {
            int address = 0x0100;
            byte[] data = Image(40);
            var file = new Firmware_File();
            Assert.True(file.Open(WriteHex(TempDir("hex"), address, data)));
            // addressEnd lies one past the last byte: 0x0100 + 40.
            Assert.Equal(address, file.addressStart);
            Assert.Equal(address + 40, file.addressEnd);
            Assert.Equal(data, file.buffer);
            // Opening a missing file returns false.
            Assert.False(new Firmware_File().Open(Path.Combine(TempDir("none"), "missing.hex")));

            // the first data byte (03) corrupted to FF: the record's checksum no longer holds
            string path = WriteHex(TempDir("bad"), address, data);
            string[] lines = File.ReadAllLines(path);
            // Character 9 is the first data byte, after 1 character for ':', 2 for the count, 4
            // for the address and 2 for the record type.
            lines[0] = lines[0].Remove(9, 2).Insert(9, "FF");
            File.WriteAllLines(path, lines);
            Assert.False(new Firmware_File().Open(path));
        }

        [Fact]
        public void E1_NewestVersionIsPickedEvenWithDotsInTheFolderName()
        {
            string dir = TempDir("fw_store.v1");
            foreach (string n in new[] { "Pro_2.hex", "Pro_1_10_0.hex", "Pro_1_2_3.hex", "Pro_beta.hex", "Pam_9_9_9.hex" })
                File.WriteAllText(Path.Combine(dir, n), "");
            // The missing first directory is passed over. 1_10_0 must beat 1_2_3, which holds only
            // if version parts compare as numbers, since as text "1_2" sorts after "1_1".
            // Pro_2.hex and Pro_beta.hex are present but not expected, and Pam_9_9_9.hex has
            // another prefix.
            string picked = new FirmwareUpdater().FindLatestFirmwareLocal(
                new List<string> { Path.Combine(dir, "missing"), dir }, "Pro");
            Assert.Equal(Path.Combine(dir, "Pro_1_10_0.hex"), picked);
        }

        [Fact]
        public void E3_ResetWithNoFirmwareFoundWritesNothingAndDoesNotThrow()
        {
            // Only checks that no exception escapes; nothing written is read back.
            Assert.Null(Record.Exception(() => new FirmwareUpdater().SerialPortWrite(new byte[10])));
        }

        #region E5: the driver's receive handler, with the serial line as a pipe
        [DllImport("libc")] static extern int pipe2(int[] fds, int flags);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")] static extern int close(int fd);

        sealed class Link : IDisposable
        {
            const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Instance;
            /// <summary>
            /// pipe[0] is the read end that Sent drains, and pipe[1] is the write end given to the
            /// serial stream.
            /// </summary>
            int[] pipe = new int[2];
            public CommPort port = new CommPort();
            public FirmwareUpdaterSerialDriver driver = new FirmwareUpdaterSerialDriver();
            public List<FirmwareUpdateEventArgs> events = new List<FirmwareUpdateEventArgs>();

            public Link(Firmware_File file)
            {
                // Mono's SerialPort opens no pseudo-terminal (its modem-line ioctls fail), so the
                // CommPort's SerialPort gets Mono's serial stream on a pipe whose other end the test reads.
                pipe2(pipe, 0x800); // O_NONBLOCK
                var sp = (System.IO.Ports.SerialPort)typeof(CommPort).GetField("port", Any).GetValue(port);
                Type streamType = sp.GetType().Assembly.GetType("System.IO.Ports.SerialPortStream");
                object stream = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(streamType);
                // GetUninitializedObject leaves every field at zero, so the descriptor, the write
                // timeout and the port's is_open flag are set by hand.
                streamType.GetField("fd", Any).SetValue(stream, pipe[1]);
                streamType.GetField("write_timeout", Any).SetValue(stream, 500);
                sp.GetType().GetField("stream", Any).SetValue(sp, stream);
                sp.GetType().GetField("is_open", Any).SetValue(sp, true);

                driver.Firmware = file;
                driver.SerialNumberString = "ANY";
                driver.allow_reflashing = true;
                // Every event the driver raises is kept in order, so tests check the last event or
                // the only one.
                driver.FirmwareUpdateEvent += (s, e) => events.Add(e);
            }

            public void Device(params byte[] bytes)
            {
                // Invokes the private receive handler directly, so each call is one arrival of
                // device bytes, handled synchronously before Device returns.
                typeof(FirmwareUpdaterSerialDriver).GetMethod("port_ReceivedData", Any)
                    .Invoke(driver, new object[] { port, new CommPort.DataReceivedArgs(bytes) });
            }

            public byte[] Sent()
            {
                var all = new List<byte>();
                byte[] buf = new byte[4096];
                long n;
                // With O_NONBLOCK, read returns -1 once the pipe is empty instead of waiting,
                // which ends the loop.
                while ((n = (long)read(pipe[0], buf, (IntPtr)buf.Length)) > 0)
                    all.AddRange(buf.Take((int)n));
                return all.ToArray();
            }

            public void Dispose() { driver.Reset(); port.Dispose(); close(pipe[0]); }
        }

        static byte[] Banner()
        {
            // Builds "$VRBL:" followed by 32 bytes that carry "ROV123" at offset 4; the events are
            // expected to carry that value as sn.
            byte[] data = new byte[32];
            System.Text.Encoding.ASCII.GetBytes("ROV123").CopyTo(data, 4);
            return System.Text.Encoding.ASCII.GetBytes("$VRBL:").Concat(data).ToArray();
        }

        [Fact]
        public void E5_FlashSendsEachPageWithChecksumThenEndAndReportsDone()
        {
            byte[] data = Image(100);
            var file = new Firmware_File();
            file.Open(WriteHex(TempDir("img"), 0x0100, data));
            using (var link = new Link(file))
            {
                link.Device(Banner());
                link.Device((byte)'>');
                link.Device((byte)'*');
                link.Device((byte)'R', (byte)'A', (byte)'n', (byte)'c', (byte)'0');   // 64-byte pages
                link.Device((byte)'!');
                link.Device((byte)'!');

                // Expected output: '<', sixteen 0xAB bytes and '>'. Then, for each 64-byte page, a
                // two-byte page number, the page, and the low byte of its sum. The stream ends
                // with 0xFF 0xFF. 100 bytes make two pages, the second holding 36 data bytes
                // padded with 28 zeros; the page numbers 4 and 5 match the start 0x0100 (256)
                // divided by 64.
                var expected = new List<byte> { (byte)'<' };
                expected.AddRange(Enumerable.Repeat((byte)0xAB, 16));
                expected.Add((byte)'>');
                for (int page = 0; page < 2; page++)
                {
                    byte[] body = data.Skip(page * 64).Concat(new byte[64]).Take(64).ToArray();
                    expected.AddRange(new byte[] { 0x00, (byte)(4 + page) });
                    expected.AddRange(body);
                    expected.Add((byte)body.Sum(b => b));
                }
                expected.AddRange(new byte[] { 0xFF, 0xFF });

                Assert.Equal(expected.ToArray(), link.Sent());
                Assert.Equal(FirmwareUpdateState.Done, link.events.Last().state);
                // The last event must carry both Done and 100 percent.
                Assert.Equal(100, link.events.Last().percentComplete);
                Assert.Equal("ROV123", link.events.Last().sn);
            }
        }

        [Fact]
        public void E5_SerialNumberRefusalReportsSnVerifyError()
        {
            var file = new Firmware_File();
            file.Open(WriteHex(TempDir("img"), 0, Image(16)));
            using (var link = new Link(file))
            {
                link.Device(Banner());
                link.Device((byte)'>');
                link.Device((byte)'@');
                // Single requires the refusal after '>' to raise exactly one event over the whole
                // exchange.
                Assert.Equal(FirmwareUpdateState.Error_SN_Verify, link.events.Single().state);
                Assert.Equal("ROV123", link.events.Single().sn);
            }
        }
        #endregion
    }
}
