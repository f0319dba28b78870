using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SolviVia;
using SolviVia.Communication;
using SolviVia.Util;
using Xunit;

namespace ixriTo.Tests.Core
{
    // K9 remote network link, K10 interface adapter relay and KCF SmartTether (loopback only)
    public class LinkTests
    {
        static int FreeTcpPort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }
        static int FreeUdpPort() { using (var u = new UdpClient(0)) return ((IPEndPoint)u.Client.LocalEndPoint).Port; }

        static void WaitFor(Func<bool> cond)
        {
            bool ok = false;
            for (int i = 0; i < 100 && !(ok = cond()); i++) Thread.Sleep(50);
            Assert.True(ok);
        }

        static UdpClient Listener(int port)
        {
            var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            u.Client.ReceiveTimeout = 5000;
            return u;
        }

        class ServerPipe : NetworkCommsPipe
        {
            public List<byte[]> Received = new List<byte[]>();
            protected override void Rx(byte[] buf) { lock (Received) Received.Add(buf); }
            protected override string ConfigFileName { get { return "coreTest_network_pipe.config"; } }

            // What the socket layer does when a closed socket's pending receive ends.
            public void EndReceiveOnClosedSocket()
            {
                var closed = new UdpClient(0);
                closed.Close();
                object state = Activator.CreateInstance(typeof(NetworkCommsPipe).GetNestedType("UdpState", BindingFlags.NonPublic), true);
                state.GetType().GetField("u").SetValue(state, closed);
                Rx_callback(new TaskCompletionSource<object>(state).Task);
            }
        }

        [Fact]
        public void K9_RemoteLinkNegotiatesAndCarriesPackets()
        {
            var server = new ServerPipe();
            server.config.TCP_connect_port = FreeTcpPort();
            server.config.UDP_port_in = FreeUdpPort();
            server.CanConnect = true;
            server.AcceptClients();
            try
            {
                var rov = new ROV();
                var cm = new CommsManager();
                cm.AttachDevice(rov);
                var raw = new List<Protocol_PRO4_Packet>();
                cm.HandleRawPacket += p => { lock (raw) raw.Add(p); };
                cm.RemoteCommsPipe.config.UDP_port_in = FreeUdpPort();
                cm.RemoteCommsPipe.config.My_IPAddressString = "127.0.0.1";

                Assert.True(cm.RemoteCommsPipe.ConnectToRemoteServer(IPAddress.Loopback, server.config.TCP_connect_port));
                Assert.True(cm.IsConnectedNetworkClient);
                WaitFor(() => server.IsConnected && server.IsServer);

                var request = Protocol_PRO4_Packet.Build_Request(1, 3, 0, new byte[] { 1, 2 });
                cm.RemoteCommsPipe.Tx(request.PacketBuffer);
                WaitFor(() => { lock (server.Received) return server.Received.Count == 1; });
                Assert.Equal(request.PacketBuffer, server.Received[0]);

                // The server relays the vehicle's reply; the client parses it into the ROV.
                var payload = new byte[10];
                BitConverter.GetBytes((short)45).CopyTo(payload, 0);
                server.Tx(Protocol_PRO4_Packet.Build_Response(1, 3, 0, 1, payload).PacketBuffer);
                WaitFor(() => { lock (raw) return raw.Count == 1; });
                Assert.Equal(45.0, rov.navigation.Yaw, 3);

                using (var busy = new UdpClient { ExclusiveAddressUse = true })
                {
                    // The UDP port is taken, so no link is set up.
                    busy.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
                    cm.RemoteCommsPipe.config.UDP_port_in = ((IPEndPoint)busy.Client.LocalEndPoint).Port;
                    Assert.False(cm.RemoteCommsPipe.ConnectToRemoteServer(IPAddress.Loopback, server.config.TCP_connect_port));
                }
            }
            finally
            {
                server.Stop();
                File.Delete(new ConfigurationFile<object>().StandardDirectory + "coreTest_network_pipe.config");
            }
        }

        // A client negotiating again sets the link up again on the same pipe, which closes the old
        // socket first. The receive still pending on it then ends, and must not be re-armed on the
        // closed socket: BeginReceive would throw on a thread-pool thread and end the cockpit. The
        // test host swallows such throws, so that ending is also driven here on the test's thread.
        [Fact]
        public void K9_LinkSetUpAgainStillReceives()
        {
            var pipe = new ServerPipe();
            int inPort = FreeUdpPort(), outPort = FreeUdpPort();
            try
            {
                Assert.True(pipe.SetupDualUDPLinks(IPAddress.Loopback, inPort, outPort));
                pipe.StopConnection();
                pipe.EndReceiveOnClosedSocket();
                Assert.True(pipe.SetupDualUDPLinks(IPAddress.Loopback, inPort, outPort));
                Assert.True(pipe.SetupDualUDPLinks(IPAddress.Loopback, inPort, outPort));
                Thread.Sleep(300);
                using (var sender = new UdpClient())
                    sender.Send(new byte[] { 7 }, 1, new IPEndPoint(IPAddress.Loopback, inPort));
                WaitFor(() => { lock (pipe.Received) return pipe.Received.Count == 1; });
            }
            finally { pipe.StopConnection(); }
        }

        // The comm loop over a client link keeps running with no device attached, and no device
        // is attached under it while it runs.
        [Fact]
        public void K9_CommLoopWithNoDeviceRunsAndLocksTheDeviceList()
        {
            var cm = new CommsManager();
            cm.RemoteCommsPipe.CanBeServer = false;
            Assert.True(cm.RemoteCommsPipe.SetupDualUDPLinks(IPAddress.Loopback, FreeUdpPort(), FreeUdpPort()));
            cm.Start("COM250");
            try
            {
                Assert.Throws<InvalidOperationException>(() => cm.AttachDevice(new ROV()));
                Thread.Sleep(300);
                Assert.True(((Thread)typeof(CommsManager).GetField("thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cm)).IsAlive);
            }
            finally { cm.Stop(); cm.RemoteCommsPipe.StopConnection(); }
        }

        [Fact]
        public void K10_InterfaceAdapterRelaysUdpBothWays()
        {
            int appPort = FreeUdpPort(), adapterIn = FreeUdpPort();
            using (var app = Listener(appPort))
            {
                var adapter = new Protocol_PRO4_InterfaceAdapter { NetworkID = 20 };
                Assert.True(adapter.Open("127.0.0.1:" + appPort + ":" + adapterIn, 0));

                app.Send(new byte[] { (byte)'h', (byte)'i' }, 2, new IPEndPoint(IPAddress.Loopback, adapterIn));
                Protocol_PRO4_Packet pkt = null;
                WaitFor(() => (pkt = adapter.NextPacketToSend).payload.Length > 0); // polled while empty
                Assert.Equal(20, pkt.header.id);
                Assert.Equal(0xF0, pkt.header.address);
                Assert.Equal(new byte[] { (byte)'h', (byte)'i' }, pkt.payload);

                // The reply's first byte is the port id; the rest goes back to the application.
                adapter.HandleResponse_DeviceSpecific(0, new byte[] { 0, (byte)'o', (byte)'k' });
                IPEndPoint from = null;
                Assert.Equal(new byte[] { (byte)'o', (byte)'k' }, app.Receive(ref from));

                // Buffered to the end of line: a chunk ending mid-line waits for the rest.
                adapter.ImmediateOutput = false;
                adapter.BufferedEOLChar = '\n';
                adapter.RxEvent += b => { };
                adapter.HandleResponse_DeviceSpecific(0, new byte[] { 0, (byte)'o' });
                adapter.HandleResponse_DeviceSpecific(0, new byte[] { 0, (byte)'k', (byte)'\n' });
                Assert.Equal(new byte[] { (byte)'o', (byte)'k', (byte)'\n' }, app.Receive(ref from));

                // Close stops the listener: what the application sends now is not relayed.
                adapter.Close();
                app.Send(new byte[] { 1 }, 1, new IPEndPoint(IPAddress.Loopback, adapterIn));
                Thread.Sleep(300);
                Assert.Empty(adapter.NextPacketToSend.payload);
            }
        }

        [Fact]
        public void K10_KcfSmartTetherAnswersWithRovHeadingAndDepth()
        {
            int appPort = FreeUdpPort();
            using (var app = Listener(appPort))
            {
                var rov = new ROV();
                rov.navigation.Yaw = 90;
                rov.navigation.Depth = 12.3;
                var kcf = new InterfaceAdapter_KCF_SmartTether { ROV = rov };
                Assert.True(kcf.OpenNetworkSockets(IPAddress.Loopback, appPort));

                kcf.Port_ReceivedData(null, new CommPort.DataReceivedArgs(new byte[] { 0xFF, (byte)'I' }));
                IPEndPoint from = null;
                byte[] r = app.Receive(ref from);
                Assert.Equal(13, r.Length);
                Assert.Equal(new byte[] { 0x80, (byte)'I', 0x00, 0x00, 0x7F, 0xFF, 0, 0, 0, 123 }, r.Take(10).ToArray());
                Assert.Equal(0, r.Sum(b => b) % 256);
            }
        }
    }
}
