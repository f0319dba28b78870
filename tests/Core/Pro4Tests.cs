/*
 * Tests the PRO4 packet layer: packets built with Build_Request and Build_Response are fed to a
 * parser whole, split or corrupted, and the packets it raises are collected and checked. Further
 * tests cover an extended-length frame, an ID filter supplied by overriding Accept_ID, a CommPort
 * opened with no hardware, and an enumeration reply turned into a device by the factory.
 */
using System.Collections.Generic;
using System.Linq;
using SolviVia;
using SolviVia.Communication;
using SolviVia.Device;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K1 PRO4 packet build/parse, K3 enumeration reply -> device factory
    public class Pro4Tests
    {
        /// <summary>
        /// The tests read the list right after parse returns, so they rely on PacketRx being raised
        /// during the parse call.
        /// </summary>
        static List<Protocol_PRO4_Packet> Collect(Protocol_PRO4_Parser parser)
        {
            var got = new List<Protocol_PRO4_Packet>();
            parser.PacketRx += (s, e) => got.Add(e.packet);
            return got;
        }

        [Fact]
        public void K1_RequestAndResponseRoundTripThroughParser_SplitFrame()
        {
            var parser = new Protocol_PRO4_Parser();
            var got = Collect(parser);

            var req = Protocol_PRO4_Packet.Build_Request(5, 0x80, 0x10, new byte[] { 1, 2, 3 });
            parser.parse(req.PacketBuffer);
            Assert.True(got[0].IsRequest);
            Assert.Equal(new byte[] { 1, 2, 3 }, got[0].payload);
            Assert.Equal(0x80, got[0].header.flags);

            var resp = Protocol_PRO4_Packet.Build_Response(5, 0x83, 0x10, 7, new byte[] { 9, 8, 7 });
            // The first five bytes are only part of the header, so no packet is raised until the
            // rest arrives and the parser completes the frame.
            parser.parse(resp.PacketBuffer.Take(5).ToArray());
            Assert.Single(got);
            parser.parse(resp.PacketBuffer.Skip(5).ToArray());
            Assert.Equal(2, got.Count);
            var p = got[1];
            Assert.True(p.IsResponse);
            Assert.False(p.IsDeviceSpecific);
            // ResponseLength counts the three payload bytes; DeviceType is the 7 passed to
            // Build_Response.
            Assert.Equal(3, p.ResponseLength);
            Assert.Equal(7, p.DeviceType);
            Assert.Equal(0x10, p.header.address);
            Assert.Equal(new byte[] { 9, 8, 7 }, p.payload);
        }

        [Fact]
        public void K1_BadPayloadOrHeaderChecksumIsCountedAndDropped()
        {
            var parser = new Protocol_PRO4_Parser();
            var got = Collect(parser);
            var good = Protocol_PRO4_Packet.Build_Response(1, 0x03, 0, 1, new byte[] { 4, 5 }).PacketBuffer;

            var badPayload = (byte[])good.Clone();
            badPayload[badPayload.Length - 1] ^= 0x5A;
            // Flipping bits of the last byte breaks the payload checksum; parse returns one
            // counted error and raises nothing.
            Assert.Equal(1u, parser.parse(badPayload));

            var badHeader = (byte[])good.Clone();
            badHeader[Protocol_PRO4_Packet.PROTOCOL_PRO4_HEADER_ADDR_XSUM] ^= 0x01;
            // A bad header checksum only has to be counted more than once here; the exact count is
            // not pinned.
            Assert.True(parser.parse(badHeader) > 1u);
            Assert.Empty(got);

            // The parser resynchronises on the next good frame.
            parser.parse(good);
            Assert.Single(got);
            // Flags 0x03 make this response device specific, unlike the 0x83 one in the first
            // test.
            Assert.True(got[0].IsDeviceSpecific);
        }

        class Filtered : Protocol_PRO4_Parser
        {
            protected override bool Accept_ID(byte id, bool isResponse) { return id != 9; }
        }

        [Fact]
        public void K1_ExtendedLengthAndFilteredPackets()
        {
            // Extended length: length 255, then a 2-byte length and its checksum (10-byte header).
            var parser = new Filtered();
            var got = Collect(parser);
            // The header checksum is the XOR of the six header bytes before it, the last being the
            // 0xFF length marker.
            byte h = 0xFD ^ 0xDF ^ 5 ^ 0x83 ^ 0x10 ^ 0xFF;
            // After h comes the length 4 as two little-endian bytes and its checksum 4, then four
            // payload bytes, the device type 7 and the payload 9, 8, 6, closed by their XOR.
            parser.parse(new byte[] { 0xFD, 0xDF, 5, 0x83, 0x10, 0xFF, h, 4, 0, 4, 7, 9, 8, 6, 7 ^ 9 ^ 8 ^ 6 });
            Assert.Equal(7, got.Single().DeviceType);
            Assert.Equal(new byte[] { 9, 8, 6 }, got[0].payload);

            // A packet the ID filter rejects is skipped; the next one still arrives.
            parser.parse(Protocol_PRO4_Packet.Build_Request(9, 0, 0, new byte[] { 1, 2 }).PacketBuffer);
            // Packet 9 is rejected by Accept_ID, and packet 5 sent right after it is still parsed.
            parser.parse(Protocol_PRO4_Packet.Build_Request(5, 0, 0, new byte[] { 3 }).PacketBuffer);
            Assert.Equal(new byte[] { 3 }, got[1].payload);
        }

        [Fact]
        public void CommPortOpenFailsCleanlyWithoutHardware()
        {
            var port = new CommPort();
            // Neither a missing port nor an invalid name makes Open throw; both return false, and
            // Write on the unopened port returns false too.
            Assert.False(port.Open("COM250"));
            Assert.False(port.Open("no port name"));
            Assert.False(port.Write(new byte[] { 1 }));
            port.Dispose();
        }

        [Theory]
        [InlineData(DeviceTypes.DEVICE_DVL, typeof(DVL))]
        [InlineData(DeviceTypes.DEVICE_GENERIC_SENSOR_MODULE, typeof(Protocol_PRO4_InterfaceAdapter))]
        public void K3_EnumerationReplyCreatesDevice(DeviceTypes type, System.Type expected)
        {
            // An enumeration reply as renneRel reads it: node id, group id, then the serial.
            var parser = new Protocol_PRO4_Parser();
            var got = Collect(parser);
            parser.parse(Protocol_PRO4_Packet.Build_Response(0xFF, 0xFF, 0xFE, (byte)type,
                new byte[] { 12, 3, (byte)'S', (byte)'N', 0 }).PacketBuffer);
            var reply = got.Single();

            var id = new Protocol_PRO4_Ennumeration_ID();
            id.deviceType = reply.DeviceType;
            id.nodeID = reply.payload[0];
            id.groupID = reply.payload[1];
            // The factory creates the device class for the type and copies the node and group ids
            // into NetworkID and NetworkGroupID.
            Protocol_PRO4_Ennumeration_DeviceFactory.CreateCurrentDeviceActual(id, (DeviceTypes)id.deviceType);

            Assert.IsType(expected, id.deviceActual);
            Assert.Equal(12, id.deviceActual.NetworkID);
            Assert.Equal(3, id.deviceActual.NetworkGroupID);
        }
    }
}
