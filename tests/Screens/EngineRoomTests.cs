using System;
using System.Linq;
using SolviVia;
using SolviVia.Communication;
using Xunit;

namespace ixriTo.Tests.Screens
{
    // C13. EngineRoom is a WPF window (does not load under Mono): its Update copies the panels into
    // ROV.thruster/autoMode/powerManager and hands the save button on as ROV.SaveParameters, with
    // EngineRoomMode set while it is open. This test starts from those ROV members.
    public class EngineRoomTests
    {
        static ROV EngineRoomRov()
        {
            ROV rov = new ROV();
            rov.InitMode = false;
            rov.EngineRoomMode = true;
            return rov;
        }

        static byte[] Payload(Protocol_PRO4_Packet p)
        {
            return p.PacketBuffer.Skip(7).Take(p.PacketBuffer.Length - 8).ToArray();
        }

        [Fact]
        public void PanelValuesReachTheCsrImageSentToTheVehicle()
        {
            ROV rov = EngineRoomRov();
            // Port/starboard panel feeds thrusters 0 and 1, the vertical panel thruster 2.
            for (int i = 0; i < 2; i++)
            {
                rov.thruster[i].Slew_rate = 0.0625;
                rov.thruster[i].Deadband = 0.25;
                rov.thruster[i].Max_limit_set = 0.75;
            }
            rov.thruster[2].Slew_rate = 0.03125;
            rov.thruster[2].Deadband = 0.5;
            rov.thruster[2].Max_limit_set = 1;
            // autoMode[0] is auto depth, autoMode[1] auto heading.
            rov.autoMode[0].pid.P = -0.0625;
            rov.autoMode[0].pid.K = 1;
            rov.autoMode[1].pid.P = 0.03125;
            rov.autoMode[1].pid.D = 0.5;
            rov.powerManager.Current_LimitMax = 16;
            rov.powerManager.Voltage_LimitMin = 53;
            rov.powerManager.PowerAvailable_Current_decrement = 0.125;
            rov.powerManager.PowerAvailable_MaxThrust_clamp = 0.75;
            rov.powerManager.Absolute_Power_min = 0.25;
            rov.powerManager.Absolute_Power_max = 1;

            rov.PropagateCSR();
            byte[] csr = Payload(rov.NextPacketToSend);
            Func<int, short> at = a => BitConverter.ToInt16(csr, a);

            Assert.Equal(90, csr.Length);
            Assert.Equal(new short[] { 250, 250, 500, 750, 750, 1000, 625, 625, 312 }, Enumerable.Range(0, 9).Select(i => at(20 + 2 * i)));
            Assert.Equal(new short[] { -625, 0, 0, 10000, 312, 0, 5000, 0 }, Enumerable.Range(0, 8).Select(i => at(38 + 2 * i)));
            Assert.Equal(1600, at(70));
            Assert.Equal(5300, at(72));
            Assert.Equal(125, at(78));
            Assert.Equal(750, at(84));
            Assert.Equal(new byte[] { 25, 100 }, csr.Skip(88).ToArray());
            // The model reads the image back, so the panels show what the vehicle holds.
            Assert.Equal(0.5, rov.thruster[2].Deadband);
            Assert.Equal(-0.0625, rov.autoMode[0].pid.P);

            // Saving (round trip in tests/Core K2) clears AnyConfigChanged, which the engine room's
            // save indicator shows.
            rov.AnyConfigChanged = true;
            rov.SaveParameters = true;
            rov.PropagateCSR();
            Assert.Equal(Protocol_PRO4_Packet.ADDR_APPLICATION_SAVE_CONFIG, rov.NextPacketToSend.PacketBuffer[4]);
            Assert.False(rov.AnyConfigChanged);
        }
    }
}
