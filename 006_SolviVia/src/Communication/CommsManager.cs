/*
 * Runs a background polling loop that cycles through attached devices keyed by network ID. It
 * sends each device its queued packets over the serial port or a remote network link, then waits
 * for the reply up to a per-device timeout. Bytes from the port arrive at ActivePort_ReceivedData,
 * where they either go straight to a raw-comms device or through the PRO4 parser. Parsed responses
 * are routed by header ID to the matching device and signal GotResponse, which releases the
 * waiting loop. Devices must be attached before Start, because Start locks the device list until
 * Stop. While no port is open, the loop tries remote auto-connect and port auto-detection every
 * 250 ms.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolviVia;
using SolviVia.Device;
using SolviVia.Util;
using SolviVia.Communication;

namespace SolviVia.Communication
{
    public class CommsManager
    {
        /// <summary>
        /// Toggled by GetNextDevice so that the interleave device is polled between every other
        /// device. With devices enumerated as A (interleave), B, C, the order is A, B, A, C, A, B.
        /// </summary>
        private bool InterleaveDeviceFlag = true;	// run interleave after EVERY device
        /// <summary>
        /// Set in AttachDevice to the first device added while the dictionary is empty.
        /// </summary>
        private Protocol_PRO4_IDevice InterleaveDevice;	// interleaved device (ID = 0)
        private Thread thread;
        /// <summary>
        /// Maps network ID to device. Response header IDs and byte 2 of forwarded remote frames are
        /// looked up here.
        /// </summary>
        private Dictionary<int, Protocol_PRO4_IDevice> device;
        /// <summary>
        /// Round-robin cursor kept across GetNextDevice calls. It is replaced whenever the
        /// dictionary changes, because an enumerator throws once its dictionary is modified.
        /// </summary>
        private Dictionary<int, Protocol_PRO4_IDevice>.Enumerator device_enummerator;

        /// <summary>
        /// Reset before each transmission and set once a response has been handled. The loop waits
        /// on it to pace requests.
        /// </summary>
        public ManualResetEvent GotResponse { get; set; }
        public static bool AllowAutoDetect { get; set; }
        /// <summary>
        /// When true, the loop stops polling devices and writes only the packet stored through
        /// Manual_Packet, once, then clears it.
        /// </summary>
        public bool ManualPacketTransmission { get; set; }
        private Protocol_PRO4_Packet _Manual_Packet;
        public Protocol_PRO4_Packet Manual_Packet { set { _Manual_Packet = value; } }
        /// <summary>
        /// Receives every parsed response. When no device is current, incoming data is parsed only
        /// if this event has a subscriber.
        /// </summary>
        public event Action<Protocol_PRO4_Packet> HandleRawPacket;
        public RemoteNetworkLink RemoteCommsPipe;
        private bool kill;
        private CommPort ActivePort;
        /// <summary>
        /// Guards deviceListIsLocked, which stays true while the loop runs and makes AttachDevice
        /// and SwitchDeviceID throw.
        /// </summary>
        private object deviceListSync;
        private bool deviceListIsLocked;
        private Protocol_PRO4_Parser Protocol_pro4;
        private ulong MissedResponseCount;
        private ulong ErrorCount;
        /// <summary>
        /// Static, so the time of the last response and the interval between consecutive responses
        /// are shared by all instances.
        /// </summary>
        private static DateTime LastPacketTime;
        private static TimeSpan ConsecutiveRXTimeSpan;
        /// <summary>
        /// Wires parser and port events to this instance, starts the enumerator over the empty
        /// dictionary, and re-enables the static AllowAutoDetect on every construction.
        /// </summary>
        public CommsManager()
        {
            Protocol_pro4 = new Protocol_PRO4_Parser();
            Protocol_pro4.PacketRx += new EventHandler<Protocol_PRO4_Packet_EventArgs>(Protocol_pro4_PacketRx);

            this.ActivePort = new CommPort();
            this.ActivePort.ReceivedData += new CommPort.ReceivedDataHandler(this.ActivePort_ReceivedData);

            this.GotResponse = new ManualResetEvent(false);
            this.deviceListSync = new object();
            this.deviceListIsLocked = false;
            this.device = new Dictionary<int, Protocol_PRO4_IDevice>();
            this.device_enummerator = device.GetEnumerator();

            AllowAutoDetect = true;
            this.RemoteCommsPipe = new RemoteNetworkLink(this);
        }
        /// <summary>
        /// In server mode, relays frames from remote clients to the local port. In client mode,
        /// feeds received frames into the manager as if they came from the port.
        /// </summary>
        public class RemoteNetworkLink : NetworkCommsPipe
        {
            private CommsManager commsManager;
            public RemoteNetworkLink(CommsManager cm) { commsManager = cm; }
            new public void Tx(byte[] buf) { base.Tx(buf); }
            protected override void Rx(byte[] buf)
            {
                if (this.IsServer)
                {
                    // Byte 2 is read as the node ID, so frames shorter than three bytes are
                    // dropped.
                    if (buf == null || buf.Length < 3) return;
                    // Reset before writing so that only the reply to this frame can signal.
                    commsManager.GotResponse.Reset();
                    int nodeKey = buf[2];
                    // Frames for an unattached node ID are discarded. Stamping the transmit time
                    // lets Protocol_pro4_PacketRx compute the turnaround when the reply is parsed.
                    try { commsManager.device[nodeKey].CommStatistics.LastTransmissionTime = DateTime.Now; }
                    catch (System.Collections.Generic.KeyNotFoundException) { return; }
                    commsManager.ActivePort.Write(buf);
                }
                else
                    commsManager.ActivePort_ReceivedData(this, new CommPort.DataReceivedArgs(buf));
            }
            public bool ConnectToRemoteServer()
            {
                // Returns false without trying to connect when the configured server string does
                // not parse as an address.
                if (config.Server_IPAddress == null) return false;
                return ConnectDualUDPLinks();
            }

            public bool ConnectToRemoteServer(System.Net.IPAddress addr, int port)
            {
                // Stores the port and address in config first, so later parameterless connects
                // reuse them.
                config.TCP_connect_port = port;
                config.Server_IPAddress = addr;
                return ConnectDualUDPLinks();
            }

            protected override string ConfigFileName { get { return "remote_network_link.config"; } }
        }
        /// <summary>
        /// Attach a device-- associates the device with a specific network ID and makes any traffic with that ID route to the device
        /// </summary>
        /// <param name="dev"></param>
        public void AttachDevice(Protocol_PRO4_IDevice dev)
        {
            // The whole check-and-add runs under deviceListSync so it cannot interleave with Start
            // or Stop flipping the lock flag.
            lock (this.deviceListSync)
            {
                if (this.deviceListIsLocked)
                    throw new InvalidOperationException("Devices can only be attached when comm loop is inactive");
                // For a duplicate ID the first device is kept and the new one is only traced.
                if (!device.Keys.Contains(dev.NetworkID))
                {
                    if (this.device.Count == 0) this.InterleaveDevice = dev;	// assign interleave
                    this.device.Add(dev.NetworkID, dev);
                    // A fresh enumerator is needed because the Add invalidated the previous one.
                    this.device_enummerator = this.device.GetEnumerator();
                }
                else
                    Trace.WriteLine("Multilpe devices with same node ID are defined");
            }
        }
        /* re-assign ID on the fly */
        public void SwitchDeviceID(Protocol_PRO4_IDevice dev, int oldId)
        {
            lock (this.deviceListSync)
            {
                if (this.deviceListIsLocked)
                    throw new InvalidOperationException("Devices ID's can only be altered when comm loop is inactive");
                // The device must already carry its new NetworkID. Dictionary.Add throws
                // ArgumentException if another device already holds that ID.
                this.device.Remove(oldId);
                this.device.Add(dev.NetworkID, dev);
                this.device_enummerator = this.device.GetEnumerator();
            }
        }

        /// <summary>
        /// Set by the loop to the device being polled. It decides how incoming bytes are
        /// interpreted.
        /// </summary>
        private Protocol_PRO4_IDevice CurrentDevice { get; set; }
        /// <summary>
        /// Also called by RemoteNetworkLink in client mode, so network replies take the same path
        /// as port data.
        /// </summary>
        private void ActivePort_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg)
        {
            // When serving remote clients, every chunk from the port is forwarded to the network
            // before local handling.
            if (this.RemoteCommsPipe.IsConnected && this.RemoteCommsPipe.IsServer)
                this.RemoteCommsPipe.Tx(dataArg.buffer);
            if (this.CurrentDevice != null)
            {
                // A raw-comms device receives the whole chunk with flags 0. A true return marks
                // the response as complete. Otherwise the parser's return value is added to
                // ErrorCount.
                if (this.CurrentDevice.UsesRawComms)
                {
                    if (this.CurrentDevice.HandleResponse_DeviceSpecific(0, dataArg.buffer))
                        this.GotResponse.Set();
                }
                else
                    this.ErrorCount += Protocol_pro4.parse(dataArg.buffer);
            }
            else
            {
                // With no current device, data is parsed only when someone listens for raw
                // packets; otherwise it is discarded.
                if (HandleRawPacket != null)
                    this.ErrorCount += Protocol_pro4.parse(dataArg.buffer);
            }
        }
        /// <summary>
        /// Setting true starts accepting clients only if the pipe can act as a server; any other
        /// case stops the pipe. The getter reports that capability, not whether the pipe is
        /// listening.
        /// </summary>
        public bool AllowRemoteConnections
        {
            set
            {
                if (this.RemoteCommsPipe.CanBeServer && value)
                    this.RemoteCommsPipe.AcceptClients();
                else
                    this.RemoteCommsPipe.Stop();
            }
            get { return this.RemoteCommsPipe.CanBeServer; }
        }
        /// <summary>
        /// Starts the communications manager thread
        /// </summary>
        /// <param name="CommPortName">
        /// enter "auto" or null for auto detection
        /// </param>
        public void Start(string CommPortName)
        {
            Trace.WriteLine("CommsManager Start " + CommPortName);
            CommsManager.LastPacketTime = DateTime.Now;
            this.ErrorCount = 0;
            this.kill = false;
            // Null and "auto" in any letter case select auto mode. The port then stays closed, so
            // the loop's idle branch runs auto-detection.
            if (CommPortName == null) CommPortName = "AUTO"; //Enforce AUTO mode if null is passed in here
            if (CommPortName.ToUpper() != "AUTO")
                this.ActivePort.Open(CommPortName);
            // Locked before the thread starts so no device can be attached while the loop
            // enumerates the dictionary.
            lock (this.deviceListSync)
                this.deviceListIsLocked = true;
            // CommsLoop is static and receives this instance as its thread parameter.
            this.thread = new System.Threading.Thread(CommsManager.CommsLoop);
            this.thread.Name = "Comm Loop " + CommPortName;
            this.thread.Start(this);
            Trace.WriteLine("CommsManager Start Done");
            this.AllowRemoteConnections = this.RemoteCommsPipe.CanBeServer;
        }
        /// <summary>
        /// returns the name of last port that was attempted (where succesful, this is the port that the comm loop was attached to)
        /// </summary>
        /// <returns></returns>
        public String Stop()
        {
            // Polled by the loop, the packet loop and AutoDetectionLoop so each of them can exit.
            this.kill = true;
            this.RemoteCommsPipe.Stop();
            // Interrupts any port enumeration in progress. It is cleared again once the port is
            // closed.
            CommPort.ForceStopEnumerating = true;
            Trace.WriteLine("CommsManager Stopping Thread");
            try
            {
                // Waits up to five seconds for the loop to finish before aborting it.
                if (this.thread.ThreadState != System.Threading.ThreadState.Stopped &&
                    !this.thread.Join(5000))
                {
                    this.thread.Abort();
                    Trace.WriteLine("CommsManager Thread had to be aborted");
                }
                Trace.WriteLine("CommsManager Thread stopped or aborted.");
                // Unlocked only after the thread has ended, so devices can be attached again.
                lock (this.deviceListSync)
                {
                    this.deviceListIsLocked = false;
                }
                try { Trace.WriteLine("CommsManager Closing port: " + this.ActivePort.SimpleName); this.ActivePort.Close(); }
                catch (Exception ex) { Trace.WriteLine("CommsManager Exception: " + ex.Message); }
                Trace.WriteLine("CommsManager Thread stop done.");
                CommPort.ForceStopEnumerating = false;
                // If anything in the shutdown sequence throws, the caller gets null instead of the
                // port name.
                return this.ActivePort.SimpleName;
            }
            catch { }
            return null;
        }
        /// <summary>
        /// This function is called whenever a packet is received from the SAT. A packet results a request from one of the devices
        /// connected to the tether. 
        /// </summary>
        /// <param name="sender">The instance of the packet signalling this event occurred OR Remote Instance of computer signaling the event in addition to packet itself.</param>
        /// <param name="e">Event arguments containing the packet received from over the tether </param>
        private void Protocol_pro4_PacketRx(object sender, Protocol_PRO4_Packet_EventArgs e)
        {
            /* got a response 
             */
            if (e.packet.IsResponse)
            {
                // Only responses are processed. The interval since the previous response is
                // recorded before the timestamp moves on.
                CommsManager.ConsecutiveRXTimeSpan = DateTime.Now - CommsManager.LastPacketTime;
                CommsManager.LastPacketTime = DateTime.Now;
                if (this.device != null && this.device.Count > 0)
                {
                    /* locate correct device by network ID */
                    Protocol_PRO4_IDevice dev;
                    // An unknown ID leaves dev null. The packet still reaches HandleRawPacket and
                    // still sets GotResponse.
                    try { dev = device[e.packet.header.id]; }
                    catch (System.Collections.Generic.KeyNotFoundException) { dev = null; }
                    
                    if (dev != null)
                    {
                        /* record reception statistics */
                        dev.CommStatistics.LastReceptionTime = DateTime.Now;
                        // Milliseconds since the last transmit stamp. A reply arriving 45 ms after
                        // the request was written gives 45.
                        dev.CommStatistics.CurrentTurnAroundTime = (DateTime.Now - dev.CommStatistics.LastTransmissionTime).TotalMilliseconds;
                        dev.CommStatistics.ConsecutiveMissedResponseCount = 0;
                        dev.CommStatistics.CountRX += (ulong)e.packet.PacketBuffer.Length;
                        // Device-specific packets pass header flags and payload. All others go to
                        // the CSR handler with the register address.
                        if (e.packet.IsDeviceSpecific)
                            dev.HandleResponse_DeviceSpecific(e.packet.header.flags, e.packet.payload);
                        else
                            dev.HandleResponse_CSR(e.packet.header.address, e.packet.payload);
                    }
                }
                if (this.HandleRawPacket != null) this.HandleRawPacket(e.packet);
                // Set after all handlers have run, so the waiting loop sends its next packet only
                // once the response has been consumed.
                this.GotResponse.Set();
            }
        }
        private Protocol_PRO4_IDevice GetNextDevice()
        {
            Protocol_PRO4_IDevice dev;
            // With a single device, that device is always returned.
            if (this.InterleaveDeviceFlag || this.device.Count == 1)
            {
                dev = this.InterleaveDevice;
                this.InterleaveDeviceFlag = false; // alternate interleave w/ nexct device
            }
            else
            {
                // At the end of the dictionary the cursor wraps back to the first entry.
                if (!this.device_enummerator.MoveNext())
                {
                    this.device_enummerator = this.device.GetEnumerator();
                    this.device_enummerator.MoveNext();	// move to the first device
                }
                dev = this.device_enummerator.Current.Value;
                // Resets the cursor and returns null. The loop then polls nothing this pass.
                if (dev == null)
                {
                    Console.WriteLine("Dev==null?");
                    this.device_enummerator = this.device.GetEnumerator();
                    this.device_enummerator.MoveNext();
                    return null;
                }
                else
                {
                    // The interleave device is skipped in the rotation because it is already
                    // polled every other call.
                    if (dev == this.InterleaveDevice)
                    {
                        this.device_enummerator.MoveNext();
                        dev = this.device_enummerator.Current.Value;
                    }
                    this.InterleaveDeviceFlag = true; // alternate interleave w/ next device	
                }
            }
            return dev;
        }
        private static void CommsLoop(object commsManagerObj)
        {
            Trace.WriteLine("CommsManager Starting Comms Loop");
            CommsManager commsManager = (CommsManager)commsManagerObj;
            Protocol_PRO4_IDevice dev;
            Protocol_PRO4_Packet packet;
            while (true)
            {
                // Polling runs when the port is open or when connected to a server as a network
                // client.
                if (commsManager.ActivePort.IsOpen || (commsManager.RemoteCommsPipe.IsConnected && commsManager.RemoteCommsPipe.IsClient))
                {
                    // As a connected server the loop sends nothing itself; traffic is driven by
                    // RemoteNetworkLink.Rx.
                    if (!(commsManager.RemoteCommsPipe.IsConnected && commsManager.RemoteCommsPipe.IsServer))
                    {
                        if (commsManager.ManualPacketTransmission)
                        {
                            if (commsManager._Manual_Packet != null)
                            {
                                commsManager.ActivePort.Write(commsManager._Manual_Packet.PacketBuffer);
                                commsManager._Manual_Packet = null;
                            }
                        }
                        else
                        {
                            dev = commsManager.GetNextDevice();
                            commsManager.CurrentDevice = dev;
                            // Sends up to CountPacketsToSend packets from the current device,
                            // checking kill before each one.
                            for (int i = 0; dev != null && i < dev.CountPacketsToSend; i++)
                            {
                                if (commsManager.kill)
                                    break;
                                packet = dev.NextPacketToSend;
                                // Reset before the write so a signal left over from an earlier
                                // packet is not taken as this reply.
                                commsManager.GotResponse.Reset();
                                dev.CommStatistics.LastTransmissionTime = DateTime.Now;
                                dev.CommStatistics.CountTX += (ulong)packet.PacketBuffer.Length;
                                // A network client sends the full frame over the link. A raw-comms
                                // device gets only the payload on the port.
                                if (commsManager.RemoteCommsPipe.IsConnected && commsManager.RemoteCommsPipe.IsClient)
                                    commsManager.RemoteCommsPipe.Tx(packet.PacketBuffer);
                                else if (dev.UsesRawComms)
                                    commsManager.ActivePort.Write(packet.payload);
                                else
                                    commsManager.ActivePort.Write(packet.PacketBuffer);
                                // Non-zero flags mean a reply is expected. On timeout the miss
                                // counters rise and the loop moves on to the next packet.
                                if (packet.header.flags > 0)	// WAIT for response
                                {
                                    if (!commsManager.GotResponse.WaitOne((int)dev.CommsTimeout))
                                    {
                                        commsManager.MissedResponseCount++;
                                        commsManager.ErrorCount++;
                                        dev.CommStatistics.ConsecutiveMissedResponseCount++;
                                        dev.CommStatistics.TotalMissedResponseCount++;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Idle branch: connect to a server if configured, then search for a local
                    // port.
                    if (commsManager.RemoteCommsPipe.config.AutoConnectToServer)
                        commsManager.RemoteCommsPipe.ConnectToRemoteServer();
                    if (CommsManager.AllowAutoDetect)
                    {
                        commsManager.AutoDetectionLoop();
                        // Re-locked after auto-detection so the device list stays frozen while
                        // polling resumes.
                        lock (commsManager.deviceListSync)
                            commsManager.deviceListIsLocked = true;
                        // Remote connections are enabled only once a port has actually opened.
                        if (commsManager.ActivePort.IsOpen)
                            commsManager.RemoteCommsPipe.CanConnect = true;
                    }
                    Thread.Sleep(250);
                }
                if (commsManager.kill)
                    break;
            }
            Trace.WriteLine("CommsManager Comms Loop Done");
        }
        /// <summary>
        /// Sends exploratory probes every 250 ms until a device answers, kill is set, auto-detect
        /// is turned off, or the remote link connects. Done runs in every case, and a detected
        /// connection name is opened as the active port.
        /// </summary>
        private void AutoDetectionLoop()
        {
            AutoDetect ad = new AutoDetect();
            while (!ad.DeviceDetected && !this.kill && CommsManager.AllowAutoDetect && !this.RemoteCommsPipe.IsConnected)
            {
                ad.SendExploratory();
                Thread.Sleep(250);
            }
            ad.Done();
            if (ad.DeviceDetected)
            {
                Trace.WriteLine("CommsManager Autodetect OK " + ad.ConnectionName);
                this.ActivePort.Open(ad.ConnectionName);
            }
        }

        /// <summary>
        /// Both are true only while a remote connection exists and the link is in that role.
        /// </summary>
        public bool IsConnectedNetworkServer { get { return this.RemoteCommsPipe.IsConnected && this.RemoteCommsPipe.IsServer; } }
        public bool IsConnectedNetworkClient { get { return this.RemoteCommsPipe.IsConnected && this.RemoteCommsPipe.IsClient; } }
        public bool ConnectToRemoteServer() { return this.RemoteCommsPipe.ConnectToRemoteServer(); }

    }
}
