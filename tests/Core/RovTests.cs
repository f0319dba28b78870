/*
 * Covers how ROV turns register traffic into state and back: CSR dumps and type 3 and 4
 * device-specific replies fill telemetry, a hardware description reply gives serial and revisions,
 * and UpdateCSR packs thruster, light and heading targets into the next packet. Image builds a
 * 240-byte register image and Put places little-endian shorts in it; ConnectedRov replays a dump
 * until init mode ends. Single-byte CSR writes and the save-parameters request, whose completion
 * waits for a distinct reply value, are tested as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolviVia;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K2 ROV telemetry, CSR register image, control packets, save parameters
    public class RovTests
    {
        /// <summary>
        /// The MemoryStream wraps a fixed 240-byte array, so it cannot grow, bytes not written stay
        /// zero, and ToArray returns all 240.
        /// </summary>
        static byte[] Image(Action<BinaryWriter> fill)
        {
            var ms = new MemoryStream(new byte[240]);
            var w = new BinaryWriter(ms);
            fill(w);
            return ms.ToArray();
        }

        /// <summary>
        /// BinaryWriter writes little-endian, so the short fills addr and addr + 1.
        /// </summary>
        static void Put(BinaryWriter w, int addr, short v) { w.Seek(addr, SeekOrigin.Begin); w.Write(v); }

        // Eleven CSR dumps end the init sequence (InitDone zeroes the pressure offset).
        static ROV ConnectedRov(byte[] dump)
        {
            var rov = new ROV();
            for (int i = 0; i < 11; i++) rov.HandleResponse_CSR(0, dump);
            Assert.False(rov.InitMode);
            return rov;
        }

        [Fact]
        public void K2_CsrDumpAndType3And4ResponsesFillTelemetry()
        {
            byte[] dump = Image(w =>
            {
                Put(w, 95, 80);          // power available (byte)
                Put(w, 102, 1013);       // pressure, mbar
                // 1234 tenths reads back as 123.4 degrees because the firmware bytes below give
                // 3.1.0.
                Put(w, 104, 1234);       // yaw, tenths of a degree on firmware >= 2.4
                Put(w, 122, 1550);       // water temp, 1/100 C
                Put(w, 130, 35);         // internal temp
                Put(w, 202, -7);         // compass offset x (HSI)
                w.Seek(226, SeekOrigin.Begin); w.Write((byte)0x5A); // HSI flag
                w.Seek(235, SeekOrigin.Begin); w.Write(new byte[] { 3, 1, 0 }); // firmware 3.1.0
            });
            var rov = ConnectedRov(dump);
            Assert.Equal("3.1.0", rov.FirmwareString);
            Assert.Equal(123.4, rov.navigation.Yaw, 3);
            Assert.Equal(15.5, rov.watertemp, 3);
            Assert.Equal(35.0, rov.health.InternalTemp);
            Assert.Equal(80, rov.powerManager.PowerAvailable);
            Assert.Equal(0x5A, rov.navigation.CompassCalibration.Flag);
            // Depth is 0 because init takes the 1013 mbar pressure of the dumps as its reference.
            Assert.Equal(0.0, rov.navigation.Depth, 6);

            // type 3: yaw/pitch/roll, pressure, water temp
            byte[] p3 = Image(w => { w.Seek(0, SeekOrigin.Begin); w.Write((short)900); w.Write((short)-50); w.Write((short)25); w.Write((ushort)2013); w.Write((short)1200); });
            // p3 holds yaw 900, pitch -50 and roll 25 in tenths of a degree, pressure 2013 mbar
            // and water temperature 1200 hundredths.
            Assert.True(rov.HandleResponse_DeviceSpecific(3, p3));
            Assert.Equal(90.0, rov.navigation.Yaw, 3);
            Assert.Equal(-5.0, rov.navigation.Pitch, 3);
            Assert.Equal(2.5, rov.navigation.Roll, 3);
            Assert.Equal(12.0, rov.watertemp, 3);
            // 2013 - 1013 = 1000 mbar, times 100 gives 100000 Pa, divided by 1025 kg/m3 times
            // standard gravity is about 9.95 m.
            Assert.Equal(1000 * 100 / (1025 * 9.80665), rov.navigation.Depth, 3);

            // type 4: attitude/pressure, internal temp + humidity, total power
            byte[] p4 = Image(w => { w.Seek(8, SeekOrigin.Begin); w.Write((ushort)41); w.Write((ushort)12); w.Write((byte)55); });
            // p4 puts internal temperature at offset 8, humidity at 10 and total power as one byte
            // at 12.
            Assert.True(rov.HandleResponse_DeviceSpecific(4, p4));
            Assert.Equal(41.0, rov.health.InternalTemp);
            Assert.Equal(12, rov.health.InternalHumidity);
            Assert.Equal(55, rov.powerManager.PowerAvailable);
        }

        [Fact]
        public void K2_HardwareConfigReplyGivesSerialAndRevisions()
        {
            var desc = new SolviVia.Device.DeviceDescriptionPRO4 { DataStructVersionNumber = 1 };
            desc.DeviceData.SN = "AB12";
            for (int i = 0; i < desc.Revision.Length; i++) desc.Revision[i] = "r" + i;
            // One spare leading byte, because a register 247 reply drops its first byte before
            // decoding.
            var raw = new byte[1 + desc.Buffer.Length];
            desc.Buffer.CopyTo(raw, 1);

            var rov = new ROV();
            rov.HandleResponse_CSR(247, raw); // register 247: first byte dropped
            Assert.Equal("AB12", rov.SN);
            // The eight revision strings are joined with newlines.
            Assert.Equal("r0\nr1\nr2\nr3\nr4\nr5\nr6\nr7", rov.HardwareComponentVersionString);

            // Readers take each field where its writer put it.
            var back = new SolviVia.Device.DeviceDescriptionPRO4 { Buffer = desc.Buffer };
            Assert.Equal(BitConverter.ToUInt32(new byte[] { 0x60, 0x0D, 0xF0, 0x0D }, 0), back.DeviceData.ValidAppDataFlag);
            // Even with a serial longer than its field, the buffer comes back unchanged from a
            // round trip.
            var data = new SolviVia.Device.BootloaderDeviceData { SN = "SN-0123456789ABCDEF" };   // longer than the 16-byte field
            Assert.Equal(data.buffer, new SolviVia.Device.BootloaderDeviceData { buffer = data.buffer }.buffer);
            var pam = new SolviVia.Device.DeviceDescriptionPAM { DataStructVersionNumber = 3 };
            pam.DeviceData.SN = "P1";
            Assert.Equal(3u, new SolviVia.Device.DeviceDescriptionPAM { Buffer = pam.Buffer }.DataStructVersionNumber);
        }

        class ThrustOverride : IOverride<ROV>
        {
            /// <summary>
            /// Only this override sets a target; the 33 at payload offset 2 shows UpdateCSR runs
            /// Control for the IOverride&lt;ROV&gt; entry even with a non-controlling override
            /// ahead of it in the list.
            /// </summary>
            public bool Control(ROV rov) { rov.thruster[1].Target = 33; return true; }
            public bool Start() { return true; }
            public bool RequestOff() { return true; }
            public bool IsOn { get { return true; } }
            public string LastErrorMessage { get { return ""; } }
            public bool End() { return true; }
        }

        class OtherOverride : IOverrideBase
        {
            public bool Start() { return true; }
            public bool RequestOff() { return true; }
            public bool IsOn { get { return true; } }
            public string LastErrorMessage { get { return ""; } }
            public bool End() { return true; }
        }

        [Fact]
        public void K2_UpdateCsrPutsTargetsAtTheirAddresses()
        {
            var rov = ConnectedRov(new byte[240]);
            rov.overrides = new List<IOverrideBase> { new OtherOverride(), new ThrustOverride() };
            rov.thruster[0].Target = 50;
            // Inverted rotation negates the target, so 20 is sent as -20.
            rov.thruster[2].InvertThrusterRotation = true;
            rov.thruster[2].Target = 20;
            rov.mainLights.Target = 70;
            rov.autoMode[1].Target = 355;
            // Declination 10 is added to heading 355 only in the packet: 365 wraps to 5.
            rov.navigation.MagneticDeclination = 10;
            rov.UpdateCSR();

            var std = rov.NextPacketToSend;
            Assert.Equal(3, std.header.flags); // write, reply type 3
            byte[] p = std.payload;
            // Payload layout asserted here: thrusters as shorts at 0, 2 and 4, main lights as one
            // byte at 6 and the heading target as a short at 13.
            Assert.Equal(15, p.Length);
            Assert.Equal(50, BitConverter.ToInt16(p, 0));
            Assert.Equal(33, BitConverter.ToInt16(p, 2));
            Assert.Equal(-20, BitConverter.ToInt16(p, 4));
            Assert.Equal(70, p[6]);
            Assert.Equal(5, BitConverter.ToInt16(p, 13)); // 355 + 10 wrapped
            rov.HandleResponse_DeviceSpecific(3, new byte[10]);
            Assert.Equal(355, rov.autoMode[1].Target); // declination is not added twice
        }

        [Fact]
        public void K2_CsrByteSetWritesOneByte()
        {
            var csr = new SolviVia.Communication.CSR(3);
            csr.CSR_SetData(0, new byte[] { 1, 2, 3 });
            uint addr = 2;
            // Address 2 is the buffer's last byte; the ref argument is advanced past each byte
            // written, as the 1 after writing at 0 shows.
            csr.CSR_SetData(ref addr, (byte)9); // the buffer's last byte
            addr = 0;
            csr.CSR_SetData(ref addr, (byte)8);
            Assert.Equal(1u, addr);
            Assert.Equal(new byte[] { 8, 2, 9 }, csr.CSR_GetDataCopy(0, 3));
        }

        [Fact]
        public void K2_SaveParametersSends1234AndCompletesOn4321()
        {
            var rov = ConnectedRov(new byte[240]);
            rov.EngineRoomMode = true;
            rov.SaveParameters = true;
            rov.HandleResponse_CSR(0, new byte[0]); // any reply runs UpdateCSR
            var pkt = rov.NextPacketToSend;
            Assert.Equal(238, pkt.header.address);
            // The request is 0x1234 in little-endian order, written to register 238.
            Assert.Equal(new byte[] { 0x34, 0x12 }, pkt.payload);
            Assert.True(rov.SaveParametersOperationPending);
            // While the save is pending the timeout is raised to 2000; completion sets it back to
            // 100.
            Assert.Equal(2000u, rov.CommsTimeout);

            rov.HandleResponse_CSR(238, new byte[] { 0x34, 0x12 }); // echo: still pending
            Assert.True(rov.SaveParametersOperationPending);
            // Only the value 0x4321 completes the operation.
            rov.HandleResponse_CSR(238, new byte[] { 0x21, 0x43 });
            Assert.True(rov.SaveParametersOperationComplete);
            Assert.Equal(100u, rov.CommsTimeout);
        }
    }
}
