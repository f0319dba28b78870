/*
 * These tests exercise the communication-layer calls of the renneRel tool without its user
 * interface. A synthetic enumeration response is pushed through CommsManager's private receive
 * handler, checked where it reaches the raw-packet event, and then handed to the device factory.
 * Two request frames are compared byte for byte with expected hex text. An interface adapter is
 * saved through AccessoryConfigurationFiles and read back with SingleObjectSerializer. The tests
 * share no state, and the save test removes its own files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SolviVia.Communication;
using SolviVia.Device;
using SolviVia.Util;
using Xunit;

namespace ixriTo.Tests.renneRel
{
    // renneRel's DeviceConfiguration is a WPF control that cannot load under Mono: these tests drive the 006 calls it makes.
    public class RenneRelTests
    {
        /// <summary>
        /// BitConverter.ToString gives uppercase pairs joined by hyphens, such as "FA-AF"; swapping
        /// the hyphens for spaces yields "FA AF", so expected frames can be written as readable
        /// strings.
        /// </summary>
        static string Hex(byte[] b) { return BitConverter.ToString(b).Replace("-", " "); }

        [Fact]
        public void R1_EnumerationReply_ReachesRawPacketHandler_AndFactoryBuildsListedType()
        {
            var comms = new CommsManager();
            comms.ManualPacketTransmission = true;
            Protocol_PRO4_Packet got = null;
            // The handler keeps whichever packet arrives; if nothing is delivered, got stays null
            // and the NotNull assertion fails.
            comms.HandleRawPacket += p => got = p;

            // The payload is the bytes 5 and 2, followed by the ASCII "SN1234" padded with two NUL
            // bytes.
            byte[] payload = new byte[] { 5, 2 }.Concat(Encoding.ASCII.GetBytes("SN1234\0\0")).ToArray();
            var reply = Protocol_PRO4_Packet.Build_Response(5, 0xFF, 0xFE, (byte)DeviceTypes.DEVICE_THRUSTER_MODULE, payload);
            // The serial port's data arrives at CommsManager through this private handler.
            typeof(CommsManager).GetMethod("ActivePort_ReceivedData", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(comms, new object[] { null, new CommPort.DataReceivedArgs(reply.PacketBuffer) });

            Assert.NotNull(got);
            Assert.True(got.IsResponse);
            Assert.Equal(0xFE, got.header.address);
            Assert.Equal(0xFF, got.header.flags);
            Assert.Equal(new byte[] { 5, 2 }, got.payload.Take(2).ToArray());
            // Trim('\0') strips the NUL padding so the comparison is against the bare serial.
            Assert.Equal("SN1234", Encoding.ASCII.GetString(got.payload, 2, got.payload.Length - 2).Trim('\0'));
            Assert.Equal("DEVICE_THRUSTER_MODULE", ((DeviceTypes)got.DeviceType).ToString());

            // Node 5 and group 2 are set directly to match the payload; the factory is expected to
            // fill id.deviceActual, which the assertions below read.
            var id = new Protocol_PRO4_Ennumeration_ID { deviceType = got.DeviceType, nodeID = 5, groupID = 2 };
            Protocol_PRO4_Ennumeration_DeviceFactory.CreateCurrentDeviceActual(id, (DeviceTypes)id.deviceType);
            Assert.IsType<SolviVia.ExternalThruster>(id.deviceActual);
            Assert.Equal(5, id.deviceActual.NetworkID);
            Assert.Equal(2, id.deviceActual.NetworkGroupID);
        }

        [Fact]
        public void R6_R8_ProgramAndBlinkFrames()
        {
            // The serial is copied to the start and zero-filled up to offset 16, where five bytes
            // fill offsets 16 to 20.
            byte[] idWrite = new byte[21];
            Encoding.ASCII.GetBytes("SN1").CopyTo(idWrite, 0);
            new byte[] { 5, 2, 4, 5, 2 }.CopyTo(idWrite, 16);
            Assert.Equal("FA AF FF 01 FD 15 43 53 4E 31 00 00 00 00 00 00 00 00 00 00 00 00 00 05 02 04 05 02 28",
                Hex(Protocol_PRO4_Packet.Build_Request(0xFF, 0x01, 0xFD, idWrite).PacketBuffer));
            // R8: blink LED, no payload.
            Assert.Equal("FA AF 05 01 F0 00 A1 00",
                Hex(Protocol_PRO4_Packet.Build_Request(5, 0x01, 0xF0, null).PacketBuffer));
        }

        [Fact]
        public void R7_SavedDevFiles_LoadBackAsCockpitReadsThem()
        {
            // The IDs and adapter settings renneRel writes (an ExternalThruster round trip is Core K8's).
            var config = new AccessoryConfigurationFiles();
            // The "N" format gives 32 hex digits with no hyphens, so the tag is unique and the
            // cleanup pattern matches only this run's files.
            string tag = "renneRelTest" + Guid.NewGuid().ToString("N");

            var adapter = (Protocol_PRO4_InterfaceAdapter)Protocol_PRO4_Ennumeration_DeviceFactory.CreateDevice(DeviceTypes.DEVICE_PROTOCOL_ADAPTER_MUX);
            adapter.DeviceName = tag + "A";
            adapter.NetworkID = 16;
            adapter.NetworkGroupID = 2;
            adapter.DeviceBaudRate = 38400;
            adapter.DeviceUsesRS485 = true;

            try
            {
                config.Save(adapter);

                var a = (Protocol_PRO4_InterfaceAdapter)new SingleObjectSerializer().Read(config.StandardDirectory + adapter.DeviceName + ".dev");
                Assert.Equal(16, a.NetworkID);
                Assert.Equal(2, a.NetworkGroupID);
                Assert.Equal(38400, a.DeviceBaudRate);
                Assert.True(a.DeviceUsesRS485);
            }
            finally
            {
                // Because this runs in finally, every file starting with the tag is deleted even
                // when an assertion fails.
                foreach (string f in Directory.GetFiles(config.StandardDirectory, tag + "*"))
                    File.Delete(f);
            }
        }
    }
}
