using System;
using System.Linq;
using SolviVia;
using Xunit;

namespace ixriTo.Tests.Cockpit
{
    // C3/C4 and C12 from the vehicle side. The cockpit's default controller mappings (Cockpit) and the
    // calibration window (CompassCalibration) are WPF classes that do not load under Mono: these tests
    // drive the ROV methods the mappings bind and the values the window writes, up to the packet sent.
    public class VehicleControlTests
    {
        // Eleven CSR replies end the ROV's init sequence, as on a live link.
        static ROV ConnectedRov()
        {
            var rov = new ROV();
            for (int i = 0; i < 11; i++) rov.HandleResponse_CSR(0, new byte[240]);
            return rov;
        }

        [Fact]
        public void ControllerInputsReachTheControlPacket()
        {
            var rov = ConnectedRov();
            rov.Control_HorizontalThrusters(1, 0);      // full surge, default gains 0.5
            rov.Control_VerticalThruster(-1);           // full down, Down gain 1
            rov.mainLights.Control_Add(1);
            rov.mainLights.Control_Add(1);
            rov.mainCamera.Control_Tilt_Add(5);
            rov.mainCamera.Control_Focus_Add(-1);
            rov.Control_SwitchCamera(20);               // one press, held: switches once
            rov.Control_SwitchCamera(40);
            rov.HandleResponse_DeviceSpecific(3, new byte[10]);   // a reply writes the targets into the image

            byte[] p = rov.NextPacketToSend.payload;
            Assert.Equal(50, BitConverter.ToInt16(p, 0));
            Assert.Equal(50, BitConverter.ToInt16(p, 2));
            Assert.Equal(-100, BitConverter.ToInt16(p, 4));
            Assert.Equal(2, p[6]);
            Assert.Equal(5, (sbyte)p[7]);
            Assert.Equal(-1, (sbyte)p[8]);
            Assert.Equal(1, p[9] & 1);                  // external camera selected
        }

        [Fact]
        public void CompassCalibrationIsWrittenToTheVehicle()
        {
            var rov = ConnectedRov();
            rov.EngineRoomMode = true;                  // the calibration window opens from the engine room
            // what CompassCalibration.Update writes on Calibrate: each axis' minimum and range
            MagneticCalibration cal = rov.navigation.CompassCalibration;
            cal.offset = new double[] { -300, -250, -410 };
            cal.coeffictents = new double[] { 800, 700, 760 };
            cal.TransferPending = true;
            rov.HandleResponse_DeviceSpecific(3, new byte[10]);

            var pkt = rov.NextPacketToSend;
            Assert.Equal(202, (int)pkt.header.address);
            byte[] p = pkt.payload;
            Assert.Equal(new short[] { -300, -250, -410, 800, 700, 760 },
                new[] { 0, 2, 4, 6, 8, 10 }.Select(i => BitConverter.ToInt16(p, i)));
            Assert.Equal(0xA5, p[24]);                  // HSI flag: new calibration
            Assert.Equal(0, (int)rov.NextPacketToSend.header.address);   // sent once, then control again
        }
    }
}
