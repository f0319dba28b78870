using System.Net;
using System.Net.Sockets;
using System.Threading;
using SolviVia;
using SolviVia.Communication;
using Xunit;

namespace ixriTo.Tests.Screens
{
    // C17. CommsDiagnostic_DevicePane (WPF) shows a device's CommStats: TX/RX counts, missed
    // responses, turnaround and last reception. Here the CommsManager fills them for a ROV over
    // its network client link, with the test answering on 127.0.0.1 in the vehicle's place.
    public class CommsDiagnosticsTests
    {
        static int FreePort()
        {
            UdpClient u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            int port = ((IPEndPoint)u.Client.LocalEndPoint).Port;
            u.Close();
            return port;
        }

        [Fact]
        public void CommStatsCountTrafficAndMissedResponses()
        {
            ROV rov = new ROV();
            UdpClient vehicle = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            vehicle.Client.ReceiveTimeout = 2000;
            int clientPort = FreePort();
            CommsManager cm = new CommsManager();
            cm.RemoteCommsPipe.CanBeServer = false;
            cm.RemoteCommsPipe.SetupDualUDPLinks(IPAddress.Loopback, clientPort, ((IPEndPoint)vehicle.Client.LocalEndPoint).Port);
            cm.AttachDevice(rov);
            cm.Start("AUTO");
            try
            {
                IPEndPoint from = null;
                vehicle.Receive(ref from);
                Thread.Sleep(300);
                // The first request went unanswered; answer the one now waiting.
                vehicle.Receive(ref from);
                byte[] response = Protocol_PRO4_Packet.Build_Response(rov.NetworkID, Protocol_PRO4_Packet.RESPONSE_CSR_DUMP, 0, rov.DeviceType, new byte[4]).PacketBuffer;
                vehicle.Send(response, response.Length, new IPEndPoint(IPAddress.Loopback, clientPort));
                for (int i = 0; i < 40 && rov.CommStatistics.CountRX == 0; i++)
                    Thread.Sleep(50);
            }
            finally
            {
                cm.Stop();
                cm.RemoteCommsPipe.StopConnection();
                vehicle.Close();
            }

            CommStats stats = rov.CommStatistics;
            Assert.True(stats.TotalMissedResponseCount >= 1);
            Assert.True(stats.CountTX >= 2 * 8);
            Assert.Equal(13u, stats.CountRX);
            Assert.InRange(stats.CurrentTurnAroundTime, 0.001, 2000);
            Assert.True((System.DateTime.Now - stats.LastReceptionTime).TotalMilliseconds < 2000);
        }
    }
}
