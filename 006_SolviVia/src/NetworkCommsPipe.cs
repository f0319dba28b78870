/*
 * Links two peers with a pair of UDP sockets that are set up through a short TCP handshake. On the
 * server side, AcceptClients starts a thread that accepts TCP connections, reads a
 * semicolon-separated VRNET_INIT request, replies with its own address and ports, and opens UDP
 * sockets toward the client. On the client side, ConnectDualUDPLinks sends that request and opens
 * UDP sockets from the server's reply. Once linked, Tx sends datagrams to endpoint_out, and a
 * receive loop that re-arms itself passes each datagram on input to the virtual Rx. Settings load
 * from a config file in the constructor and are saved back in Stop.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using SolviVia.Util;

namespace SolviVia
{
    namespace Communication
    {
        public class NetworkCommsPipe
        {
            /// <summary>
            /// Bound to the local in port; Rx_callback reads datagrams from it.
            /// </summary>
            UdpClient input;
            /// <summary>
            /// Unbound datagram socket; Tx sends through it to endpoint_out, which is the peer's in
            /// port.
            /// </summary>
            Socket output;
            IPEndPoint endpoint_in;
            IPEndPoint endpoint_out;


            /// <summary>
            /// Loaded in the constructor and written back by Stop; CanBeServer reads and writes it
            /// directly.
            /// </summary>
            public NetworkCommsPipeConfig config;

            public const string NET_COMMAND_INIT = "VRNET_INIT";
            public const string NET_COMMAND_INIT_FAIL = "VRNET_INIT_FAIL";
            public const string NET_LINKTYPE_DUAL_UDP = "DUAL_UDP";

            /// <summary>
            /// Set by Stop and polled by WaitForClient; Stop also stops the listener, so the
            /// blocking AcceptSocket throws and the loop can see the flag.
            /// </summary>
            bool killNegotiationThread;
            Thread ConnectionNegotiationThread;
            TcpListener ConnectionNegotiationListner;

            /// <summary>
            /// Holds field 1 of the server's reply, such as VRNET_INIT_FAIL or DUAL_UDP, even when
            /// negotiation then fails.
            /// </summary>
            public string ServerInitReponse;

            /// <summary>
            /// If the file fails to load, the default config stays in place and only a trace line
            /// is written.
            /// </summary>
            public NetworkCommsPipe()
            {
                config = new NetworkCommsPipeConfig();

                ConfigurationFile<NetworkCommsPipeConfig> cf = new ConfigurationFile<NetworkCommsPipeConfig>();

                IsServer = false;

                if (cf.Load(ConfigFileName))
                {
                    config = cf.Data;
                }
                else
                {
                    Trace.WriteLine("NetworkCommsPipe: Error Opening " + ConfigFileName);
                }
            }

            public bool CanBeServer
            {
                get
                {
                    return config.CanBeServer;
                }
                set
                {
                    config.CanBeServer = value;
                }

            }

            /// <summary>
            /// Starts the listener and thread once; later calls do nothing while the listener
            /// exists.
            /// </summary>
            public void AcceptClients()
            {
                if (ConnectionNegotiationListner == null)
                {
                    ConnectionNegotiationListner = new TcpListener(IPAddress.Any, config.TCP_connect_port);

                    ConnectionNegotiationListner.Start();

                    ConnectionNegotiationThread = new Thread(new ParameterizedThreadStart(WaitForClient));
                    ConnectionNegotiationThread.Start(this);
                }
            }



            /// <summary>
            /// Order matters: set the flag, stop the listener to unblock AcceptSocket, then wait
            /// 5000 ms before aborting. Exceptions are swallowed and the config is saved in every
            /// case.
            /// </summary>
            public void Stop()
            {
                killNegotiationThread = true;
                
                Trace.WriteLine("NetworkCommsPipe: Stopping Thread");

                if (ConnectionNegotiationListner != null)
                {
                    ConnectionNegotiationListner.Stop();
                }

                if (ConnectionNegotiationThread != null)
                {
                    try
                    {
                        if (ConnectionNegotiationThread.ThreadState != System.Threading.ThreadState.Stopped)
                        {
                            if (!ConnectionNegotiationThread.Join(5000))
                            {
                                ConnectionNegotiationThread.Abort();
                                Trace.WriteLine("NetworkCommsPipe: Thread had to be aborted");
                            }
                        }
                        Trace.WriteLine("NetworkCommsPipe: Thread stop done.");
                    }
                    catch { }
                }


                ConfigurationFile<NetworkCommsPipeConfig> cf = new ConfigurationFile<NetworkCommsPipeConfig>();

                cf.SaveFile(ConfigFileName, config);
            }


            /// <summary>
            /// Relative file name used for both load and save; derived classes may override it.
            /// </summary>
            protected virtual string ConfigFileName
            {
                get
                {
                    return "network_pipe.config";
                }
            }

			/// <summary>
			/// Read by WaitForClient; while it is false, every VRNET_INIT request receives the
			/// failure reply.
			/// </summary>
			public bool CanConnect { get; set; }

            /// <summary>
            /// Handles one connection per loop pass: accept it, read a single receive of up to 256
            /// bytes, split it on ';', reply, close.
            /// </summary>
            private void WaitForClient(object _pipe)
            {
                NetworkCommsPipe pipe = (NetworkCommsPipe)_pipe;

                Trace.WriteLine("NetworkCommsPipe: Waiting For Client");

                while (!pipe.killNegotiationThread)
                {
                    Socket handler = null;
                    try
                    {


                        handler = ConnectionNegotiationListner.AcceptSocket();
                        handler.ReceiveTimeout = pipe.config.NegotiationRxTimeout;


                        Trace.WriteLine("NetworkCommsPipe: Accepted Socket");



                    }
                    catch (SocketException)
                    {
                        // A SocketException while not stopping leaves handler null, and the loop
                        // tries again.
                        if (pipe.killNegotiationThread)
                        {
                            break;
                        }
                    }




                    if (handler != null && handler.Connected)
                    {
                        try
                        {
                            byte[] buf = new byte[256];

                            int n_bytes = handler.Receive(buf);

                            string r = System.Text.Encoding.ASCII.GetString(buf, 0, n_bytes);
                            // A client request "VRNET_INIT;DUAL_UDP;CLIENT;addr;6000;6001" puts
                            // the client's in port 6000 at index 4; index 5 is never read.
                            string[] lines = r.Split(';');

                            // The server's own address on this connection is sent back to the
                            // client, and the client's address becomes the UDP target.
                            IPAddress server = ((IPEndPoint)handler.LocalEndPoint).Address;
                            IPAddress client = ((IPEndPoint)handler.RemoteEndPoint).Address;

                            if (lines[0] == NET_COMMAND_INIT)
                            {
                                if (!CanConnect)
                                {
                                    // Field 1 of this reply is VRNET_INIT_FAIL, which
                                    // ConnectDualUDPLinks checks for to return false.
                                    handler.Send(Encoding.ASCII.GetBytes("VRNET_INIT;VRNET_INIT_FAIL;NOT CONNECTED TO ROV"));
                                    Trace.WriteLine("NetworkCommsPipe: attempted link denied (NO ROV) " + r);
                                }
                                //see what type is being requested
                                else if (lines[1] == NET_LINKTYPE_DUAL_UDP)
                                {
                                    // The reply uses the request's layout, so the client finds
                                    // this side's in port at index 4. Each side then listens on
                                    // its own in port and sends to the peer's in port.
                                    handler.Send(Encoding.ASCII.GetBytes("VRNET_INIT;DUAL_UDP;SERVER;" + server + ";" + pipe.config.UDP_port_in + ";" + pipe.config.UDP_port_out));
                                    SetupDualUDPLinks(client, pipe.config.UDP_port_in, Int32.Parse(lines[4]));

                                    // IsClient is simply the negation of this, so an instance
                                    // reports itself as a client until a negotiation succeeds
                                    // here.
                                    IsServer = true;

                                    Trace.WriteLine("NetworkCommsPipe: negotiated link " + r);
                                }
                            }

                            handler.Close();
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("NetworkCommsPipe: WaitForClient Error " + ex.Message);
                        }

                    }
                }
            }




            /// <summary>
            /// Waits on BeginConnect's handle for up to timeout milliseconds; if the wait times
            /// out, it closes the socket and returns null.
            /// </summary>
            public Socket ConnectToServer(IPAddress addr, int port, int timeout)
            {
                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                IAsyncResult result = socket.BeginConnect(addr, port, null, null);

                Trace.WriteLine("NetworkCommsPipe: Trying to contact server " + addr + ":" + port);

                bool success = result.AsyncWaitHandle.WaitOne(timeout, true);

                if (!success)
                {
                    Trace.WriteLine("NetworkCommsPipe: Could not connect to server via TCP/IP");
                    socket.Close();
                    return null;
                }
                else
                {
                    return socket;
                }
            }



            /// <summary>
            /// Client side of the handshake; it returns true only after a DUAL_UDP reply and a
            /// successful SetupDualUDPLinks.
            /// </summary>
            public bool ConnectDualUDPLinks(IPAddress addr, int port)
            {


                Socket socket = ConnectToServer(addr, port, config.NegotiationRxTimeout);


                if (socket == null)
                {
                    return false;
                }


                // Limits how long the reply Receive can block.
                socket.ReceiveTimeout = config.NegotiationRxTimeout;


                Trace.WriteLine("NetworkCommsPipe: Negotiating UDP links to server");

                try{
                socket.Send(Encoding.ASCII.GetBytes("VRNET_INIT;DUAL_UDP;CLIENT;" + config.My_IPAddress.ToString() + ";" + config.UDP_port_in + ";" + config.UDP_port_out));


                byte[] buf = new byte[256];
                int n_bytes = socket.Receive(buf);
                bool linkUp = false;

                if (n_bytes > 0)
                {
                    string r = System.Text.Encoding.ASCII.GetString(buf);
                    string[] lines = r.Split(';');

                    if (lines[0] == NET_COMMAND_INIT)
                    {
                        ServerInitReponse = lines[1];

                        if (lines[1] == NET_COMMAND_INIT_FAIL)
                        {
                            Trace.WriteLine("NetworkCommsPipe: No ROV connected to server.");
                            socket.Close();
                            return false;
                        }
                        else if (lines[1] == NET_LINKTYPE_DUAL_UDP)
                        {
                            // A reply "VRNET_INIT;DUAL_UDP;SERVER;addr;5000;5001" makes this side
                            // send to the server's port 5000 while it listens on its own
                            // UDP_port_in.
                            linkUp = SetupDualUDPLinks(addr, config.UDP_port_in, Int32.Parse(lines[4]));
                        }
                    }
                    // Any other value in field 1 closes the socket and returns false, because
                    // linkUp stays false.
                    socket.Close();
                    return linkUp;

                }
                else
                {
                    Trace.WriteLine("NetworkCommsPipe: No response from server.");
                }

                }catch(Exception ex){
                    Trace.WriteLine("NetworkCommsPipe: Error negotiating link to server: " + ex.Message);
                    socket.Close();
                    return false;
                        

                }
                // Reached when the server sent zero bytes.
                return false;

            }

            /// <summary>
            /// Uses the configured server address and TCP port.
            /// </summary>
            public bool ConnectDualUDPLinks()
            {
                return ConnectDualUDPLinks(config.Server_IPAddress, config.TCP_connect_port);
            }


            /// <summary>
            /// Arms a single asynchronous receive; Rx_callback calls this again after each
            /// datagram, which keeps the loop going.
            /// </summary>
            void InitRxCallback()
            {
                UdpState s = new UdpState();

                s.u = input;
                s.e = endpoint_in;

                input.BeginReceive(Rx_callback, s);
            }

            public bool IsServer { get; set; }

            public bool IsClient
            {
                get
                {
                    return !IsServer;
                }
            }

            public bool IsConnected { get; set; }

            /// <summary>
            /// Skips fields that are null. Closing input makes a pending receive end with
            /// ObjectDisposedException, which stops the loop in Rx_callback.
            /// </summary>
            public void StopConnection()
            {
                if (input != null)
                {
                    Trace.WriteLine("NetworkCommsPipe: Closing Input UDP");
                    if (input.Client != null)
                    {
                        input.Client.Close();
                    }
                    input.Close();
                }

                if (output != null)
                {
                    Trace.WriteLine("NetworkCommsPipe: Closing Output UDP");
                    output.Close();
                }


                IsConnected = false;
            }


            /// <summary>
            /// Replaces any existing link: it closes the old sockets, opens new ones and arms the
            /// receive loop. Any exception returns false, and IsConnected stays false once
            /// StopConnection has run.
            /// </summary>
            public bool SetupDualUDPLinks(IPAddress addr, int inPort, int outPort)
            {
                try
                {

                    Trace.WriteLine("NetworkCommsPipe: SetupDualUDPLinks: " + addr + " " + inPort + " " + outPort);
                    
                    StopConnection();

                    Trace.WriteLine("NetworkCommsPipe: SetupDualUDPLinks Opening Ports");
                    

                    output = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    endpoint_out = new IPEndPoint(addr, outPort);
                    // Binding fails if inPort is already in use, which makes the method return
                    // false.
                    input = new UdpClient(inPort);
                    endpoint_in = new IPEndPoint(addr, inPort);


                    InitRxCallback();

                    IsConnected = true;



                }
                catch
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Rx_callback casts to this nested type, which C# name lookup picks over the
            /// namespace-level UdpState inside this class.
            /// </summary>
            class UdpState
            {
                public IPEndPoint e;
                public UdpClient u;
            }

            /// <summary>
            /// Needs output and endpoint_out from SetupDualUDPLinks; both are unset before the
            /// first link.
            /// </summary>
            public void Tx(byte[] buf)
            {
                output.SendTo(buf,endpoint_out);
            }

            /// <summary>
            /// By default it prints the datagram as ASCII; derived classes override it to consume
            /// the data.
            /// </summary>
            protected virtual void Rx(byte[] buf)
            {
                Console.WriteLine(System.Text.Encoding.ASCII.GetString(buf));
            }


            /// <summary>
            /// Runs as the async receive callback; empty datagrams are skipped, but the receive is
            /// still re-armed.
            /// </summary>
            protected void Rx_callback(IAsyncResult ar)
            {
                try
                {
                    UdpClient u = ((UdpState)(ar.AsyncState)).u;
                    IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

                    // EndReceive replaces e with the sender's endpoint.
                    byte[] rx_data = u.EndReceive(ar, ref e);


                    if (rx_data.Length > 0)
                    {
                        Rx(rx_data);
                    }

                }
                catch (ObjectDisposedException)
                {
                    Trace.WriteLine("NetworkCommsPipe: Rx_callback Disposed Object");
                    // the socket was closed by StopConnection; SetupDualUDPLinks arms the new one
                    return;
                }


                //setup a new RX callback
                InitRxCallback();
            }


			/// <summary>
			/// Returns false when both strings are null or both are empty. With one null and the
			/// other empty it returns true, because null != "" holds.
			/// </summary>
			public bool AllowCommPipe
            {
                get {
                    bool bRet = false;

					bRet =  (config.My_IPAddressString != null || config.Server_IPAddressString != null);
					if( bRet == false ) return false;

					bRet = (config.My_IPAddressString != "" || config.Server_IPAddressString != "");

					return bRet;

				}
            }


        }
    }
}
