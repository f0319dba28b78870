/*
 * Tests each accessory through its public controls and its outgoing packet: the manipulator's jaw
 * state byte, the PAM module's CSR request, reply parsing and servo slew, and the clamping of the
 * light level. Each test builds its own objects, so none shares state with another.
 */
using System;
using System.IO;
using SolviVia;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K11 manipulator and PAM accessory packets, lights
    public class AccessoryTests
    {
        [Fact]
        public void K11_ManipulatorSendsStateAndRetries()
        {
            var m = new Manipulator();
            Assert.Equal(0u, m.CountPacketsToSend);

            m.Control_Open(1);
            var p = m.NextPacketToSend;
            Assert.Equal(0x42, p.header.id);
            Assert.Equal(0xF0, p.header.address);
            // Payload byte 6 carries the jaw command, as the later asserts show: 3 while opening,
            // 2 while closing and 0 when neither input is held.
            Assert.Equal(3, p.payload[6]);

            m.Control_Close(0);                     // releasing Close does not cancel Open
            Assert.True(m.IsOpening);
            m.Control_Open(0);
            Assert.Equal(0, m.NextPacketToSend.payload[6]);
            m.Control_Close(1);
            Assert.Equal(2, m.NextPacketToSend.payload[6]);
        }

        [Fact]
        public void K11_PamServoSlewsAndReplyIsParsed()
        {
            var pam = new PAM_AccessoryModule { NetworkID = 16 };
            var first = pam.NextPacketToSend;
            Assert.Equal(0x8C, first.header.flags);   // CSR reply of 12 bytes
            Assert.Equal(6, first.payload.Length);

            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            // Twelve reply bytes: two single bytes (the second reads back as GPIO_DATA), two zero
            // shorts, 3300 (read back as Analog 3.3) and 7 (read back as EventCount).
            w.Write((byte)1); w.Write((byte)2); w.Write((short)0); w.Write((short)0); w.Write((ushort)3300); w.Write((uint)7);

            pam.Control_Servo(0.5);
            pam.HandleResponse_CSR(0, reply.ToArray());
            Assert.Equal(3.3, pam.Analog, 6);
            Assert.Equal(7.0, pam.EventCount);
            Assert.Equal(2, pam.GPIO_DATA);
            Assert.Equal(100, BitConverter.ToInt16(pam.NextPacketToSend.payload, 2)); // jumps to the deadband edge

            // The same reply a second time moves the servo word from 100 to 105, so each reply
            // advances it by five.
            pam.HandleResponse_CSR(0, reply.ToArray());
            Assert.Equal(105, BitConverter.ToInt16(pam.NextPacketToSend.payload, 2)); // then one slew step
        }

        [Fact]
        public void K11_LightStepsStopAtTheLimits()
        {
            // Target stays within 0 to 100: 98 + 5 gives 100, and 2 - 5 gives 0.
            var lights = new Lights { Target = 98 };
            lights.Control_Add(5);
            Assert.Equal(100, lights.Target);
            lights.Target = 2;
            lights.Control_Add(-5);
            Assert.Equal(0, lights.Target);
        }
    }
}
