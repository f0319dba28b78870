/*
 * Checks the bytes and text that the VISCA and LYYN Hawk command builders return, and how
 * LyynHawk's properties map control input and clamp values, all without a serial port. Each
 * expected VISCA array is a whole packet: the address byte, 0x01 for a command or 0x09 for an
 * inquiry, the command bytes, then the 0xFF terminator.
 */
using System.Text;
using SolviVia;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K6 VISCA command builder, K7 LYYN Hawk commands and control
    public class CameraProtocolTests
    {
        [Fact]
        public void K6_ViscaCommandBytes()
        {
            const byte cam = Protocol_VISCA.DEFAULT_ID;
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x00, 0x02, 0xFF }, Protocol_VISCA.CAM_power(cam, true));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x07, 0x02, 0xFF }, Protocol_VISCA.CAM_Zoom(cam, Protocol_VISCA.CAM_Zoom_type.Tele));
            // Variable speed goes into the low nibble, so speed 5 turns 0x20 into 0x25.
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x07, 0x25, 0xFF }, Protocol_VISCA.CAM_Zoom(cam, Protocol_VISCA.CAM_Zoom_type.TeleVariable, 5));
            // Direct zoom splits 0x1234 into one nibble per byte, high nibble first: 0x01 0x02
            // 0x03 0x04.
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x47, 0x01, 0x02, 0x03, 0x04, 0xFF }, Protocol_VISCA.CAM_Zoom(cam, Protocol_VISCA.CAM_Zoom_type.Direct, 0x1234));
            // Zoom and focus follow each other as four nibbles each, so 0xABCD ends the packet as
            // 0x0A 0x0B 0x0C 0x0D.
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x47, 0x01, 0x02, 0x03, 0x04, 0x0A, 0x0B, 0x0C, 0x0D, 0xFF }, Protocol_VISCA.CAM_ZoomFocus(cam, 0x1234, 0xABCD));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x28, 0x0A, 0x0B, 0x0C, 0x0D, 0xFF }, Protocol_VISCA.CAM_Focus(cam, Protocol_VISCA.CAM_Focus_type.NearLimit, 0xABCD));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x38, 0x02, 0xFF }, Protocol_VISCA.CAM_Focus(cam, Protocol_VISCA.CAM_Focus_type.AutoOn));
            Assert.Equal(new byte[] { 0x81, 0x09, 0x04, 0x47, 0xFF }, Protocol_VISCA.INQ_build(cam, 0x47));
            // Camera 1 answers with 0x90, which is 1 + 8 shifted into the high nibble.
            Assert.Equal(0x90, new Protocol_VISCA().Build_ACK_ID(1));
            // direct set: value nibbles in the last two parameter bytes; commands with their own codes and lengths
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x4A, 0x00, 0x00, 0x01, 0x03, 0xFF }, Protocol_VISCA.CAM_Shutter(cam, Protocol_VISCA.CONTROL_ACTION.DIRECT, Protocol_VISCA.ShutterSpeed_60_30.spd_1_4000));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x2C, 0x07, 0xFF }, Protocol_VISCA.CAM_GainLimit(cam, Protocol_VISCA.GainLimit.gain_12dB));
            // 0x10 is sent as four nibbles: 0x00 0x00 0x01 0x00.
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x5D, 0x00, 0x00, 0x01, 0x00, 0xFF }, Protocol_VISCA.CAM_AEResponse(cam, 0x10));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x31, 0x02, 0xFF }, Protocol_VISCA.CAM_AutoICRAlarmReply(cam, true));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x22, 0x01, 0x02, 0x03, 0x04, 0xFF }, Protocol_VISCA.CAM_IDWrite(cam, 0x1234));
            // Day 0x123 and Night 0x456 each take three nibbles.
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x6D, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0xFF }, Protocol_VISCA.CAM_Alarm(cam, Protocol_VISCA.CONTROL_ALARM_type.SETDayNightLevel, Day: 0x123, Night: 0x456));
            // The register number 0x50 goes as one whole byte; only the value 0x2A is split, into
            // 0x02 0x0A.
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x24, 0x50, 0x02, 0x0A, 0xFF }, Protocol_VISCA.CAM_RegisterValue(cam, 0x50, 0x2A));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x20, 0x01, 0x02, 0x03, 0x02, 0x06, 0xFF }, Protocol_VISCA.CAM_ColorEnhance(cam, Protocol_VISCA.CONTROL_ColorEnhance_type.Set, 0x010203, Protocol_VISCA.CONTROL_ColorEnhance_color.Green, Protocol_VISCA.CONTROL_ColorEnhance_color.Blue));
            Assert.Equal(new byte[] { 0x81, 0x01, 0x04, 0x53, 0x00, 0xFF }, Protocol_VISCA.CAM_NoiseReduction(cam, 0));
            Assert.Equal(new byte[] { 0x81, 0x09, 0x7E, 0x7E, 0x00, 0xFF }, Protocol_VISCA.INQ_Block_build(cam, 0x00));
        }

        // The reply side (Request/GetResponse) reads a serial port, which the tests do not open.
        [Fact]
        public void K7_LyynCommandsAndControlMapping()
        {
            // Each command is its name and argument in ASCII, ended by a carriage return.
            Assert.Equal("BRIG128\r", Encoding.ASCII.GetString(LyynHawk.COMMANDS.BRIG("128")));
            Assert.Equal("LYNN?\r", Encoding.ASCII.GetString(LyynHawk.COMMANDS.LYYN("?")));
            Assert.Equal("SERN?\r", Encoding.ASCII.GetString(LyynHawk.COMMANDS.SERN));

            var lyyn = new LyynHawk();
            lyyn.Control(-1.0);            // first input only sets the reference
            Assert.Equal(0, lyyn.Lyynification);
            lyyn.Control(1.0);
            // Moving from the -1.0 reference to 1.0 gives 9.
            Assert.Equal(9, lyyn.Lyynification);
            lyyn.Control_Add(-3);
            Assert.Equal(6, lyyn.Lyynification);
            // A brightness of 300 is clamped to 255.
            lyyn.Brightness = 300;
            Assert.Equal(255, lyyn.Brightness);
            // Turning the unit off reads back as Bypass 1.
            lyyn.On = false;
            Assert.Equal(1, lyyn.Bypass);
        }
    }
}
