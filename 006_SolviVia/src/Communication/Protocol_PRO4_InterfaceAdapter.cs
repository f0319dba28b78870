using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Net.Sockets;
using System.Net;

namespace SolviVia.Communication
{
    /// <summary>
    /// Relays raw bytes between a serial or UDP port and a bus device. Input holds bytes bound for
    /// the device, and Output holds device replies waiting to go to the host.
    /// </summary>
    [Serializable()]
    [XmlRoot("Protocol_PRO4_InterfaceAdapter")]
    public class Protocol_PRO4_InterfaceAdapter : Protocol_PRO4_IDevice
    {
        /// <summary>
        /// Count byte that asks the device to send everything it has; a fixed count is sent with
        /// the top bit set.
        /// </summary>
        public const byte REPLY_SEND_MAX_AVAILABLE_FLAG = 0x7F;

        Queue<byte> Input;
        Queue<byte> Output;
        uint BytesRecieved;

        /// <summary>
        /// Gets a value indicating whether this instance is connected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsConnected
        {
            get { return CommStatistics.ConsecutiveMissedResponseCount < 15; }
        }
        
        #region IPRO4Device
        
        /// <summary>
        /// Gets or sets the name of the device.
        /// </summary>
        /// <value>The name of the device.</value>
        public virtual string DeviceName {get; set;}

        /// <summary>
        /// Gets or sets a value indicating whether [uses raw comms].
        /// </summary>
        /// <value><c>true</c> if [uses raw comms]; otherwise, <c>false</c>.</value>
        public virtual bool UsesRawComms { get; set; }

        /// <summary>
        /// Gets or sets the type of the device.
        /// </summary>
        /// <value>The type of the device.</value>
        public virtual byte DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the network ID.
        /// </summary>
        /// <value>The network ID.</value>
        public virtual byte NetworkID { get; set; }

        /// <summary>
        /// Gets or sets the network group ID.
        /// </summary>
        /// <value>The network group ID.</value>
        public virtual byte NetworkGroupID { get; set; }

        /// <summary>
        /// Gets or sets the communication statistics.
        /// </summary>
        /// <value>The communication statistics.</value>
        [XmlIgnore]
        public CommStats CommStatistics { get; set; }

        /// <summary>
        /// Resets the communications.
        /// </summary>
        public virtual void ResetCommunications()
        {
            CommStatistics.ConsecutiveMissedResponseCount = 0;
            CommsDisabled = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether communications are disabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is disabled; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore] 
        public virtual bool CommsDisabled {  get; set; }

        /// <summary>
        /// Handles the response from the device.
        /// </summary>
        /// <param name="responseTypeId">The response type id.</param>
        /// <param name="buf">The buf.</param>
        /// <returns></returns>
        public virtual bool HandleResponse_DeviceSpecific(int responseTypeId, byte[] buf)
        {
            // If we are not using raw comms, we must first read the addr id.
            if (UsesRawComms == false)
            {
                // NOTE: This value should always be 0, since port ID 0 is reserved for devices on the other side of the interface board 
                byte portid;
                // The port id byte is read but not used; only the bytes after it are relayed.
                portid = buf[0];
                // Skip past the port id
                Rx(buf.Skip(1).ToArray());
            }
            else
            {
                Rx(buf);
            }
            
            // The count includes the port id byte, so in non-raw mode it runs one ahead of the
            // relayed bytes.
            BytesRecieved += (uint)buf.Length;

            // Returning false means the response is not yet complete; Tx resets the count for each
            // new request.
            if (BytesRecieved >= ExpectedResponseLength)
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }

        /// <summary>
        /// Handles the response_ CSR registers.
        /// </summary>
        /// <param name="addr">The addr.</param>
        /// <param name="buf">The buf.</param>
        public virtual void HandleResponse_CSR(uint addr, byte[] buf)
        {
        }

        /// <summary>
        /// Counts the send packets to send.
        /// </summary>
        /// <value>The count packets to send.</value>
        [XmlIgnore] 
        public virtual uint CountPacketsToSend
        {
            get
            {
                if (Input.Count > 0)
                {
                    return (1);
                }
                else
                {
                    // When the device is not host initiated it is polled every cycle, even with no
                    // outgoing bytes, so its data still gets collected.
                    if (HostInitiatedComms == false)
                    {
                        if (IsConnected == true)
                        {
                            return (1);
                        }
                        else
                        {
                            return (0);
                        }
                    }
                    else
                    {
                        return (0);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the next packet to send.
        /// </summary>
        /// <value>The next packet to send.</value>
        [XmlIgnore] 
        public virtual Protocol_PRO4_Packet NextPacketToSend
        {
            get
            {
                return (Tx());
            }
        }

        /// <summary>
        /// Gets the device's T out (Turn Around Time) in u sec.
        /// </summary>
        /// <value>The device T out; Turn Around Time in u sec.</value>
        public virtual uint CommsTimeout { get; set; }
        #endregion

        #region Network Port

        CommPort relay_port;

        System.Net.IPEndPoint endpoint_network_relay_port_out;
        System.Net.Sockets.Socket network_relay_port_out;

        UdpClient network_relay_port_in;
        System.Net.IPEndPoint endpoint_network_relay_port_in;

        /// <summary>
        /// Gets or sets the name of the port.
        /// </summary>
        /// <value>The name of the port.</value>
        public virtual CommPortName PortName { get; set; }

        /// <summary>
        /// Gets or sets the baud rate.
        /// </summary>
        /// <value>The baud rate.</value>
        public virtual int BaudRate { get; set; }
    
        /// <summary>
        /// Gets or sets the length of the max.
        /// </summary>
        /// <value>The length of the max.</value>
        public virtual int MaxLength_input { get; set; }

        /// <summary>
        /// Gets or sets the length of the max.
        /// </summary>
        /// <value>The length of the max.</value>
        public virtual int MaxLength_output { get; set; }

        /// <summary>
        /// Gets or sets the max tx count.
        /// </summary>
        /// <value>The max tx count.</value>
        public virtual byte MaxTxCount { get; set; }

        /// <summary>
        /// Gets or sets the expected response length.
        /// </summary>
        /// <value>The expected response length.</value>
        public virtual uint ExpectedResponseLength { get; set; }

        /// <summary>
        /// Gets or sets the max RX count.
        /// </summary>
        /// <value>The max RX count.</value>
        public byte MaxRxCount
        {
            get
            {
                return _MaxRxCount;
            }
            set
            {
                // Values above 0x7F would collide with the flag bit and become 0, which means
                // "send all available".
                if (value > 0x7F)
                {
                    _MaxRxCount = 0;
                }
                else
                {
                    _MaxRxCount = value;
                }
            }
        }
        byte _MaxRxCount;

        /// <summary>
        /// Gets or sets a value indicating whether [immediate output].
        /// </summary>
        /// <value><c>true</c> if [immediate output]; otherwise, <c>false</c>.</value>
        public virtual bool ImmediateOutput { get; set; }

        /// <summary>
        /// Gets or sets the buffered EOL char.
        /// </summary>
        /// <value>The buffered EOL char.</value>
        public virtual char? BufferedEOLChar { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is host initiated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is host initiated; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HostInitiatedComms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [device uses RS485].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [device uses RS485]; otherwise, <c>false</c>.
        /// </value>
        public virtual bool DeviceUsesRS485 { get; set; }

        /// <summary>
        /// Gets or sets the device baud rate.
        /// </summary>
        /// <value>The device baud rate.</value>
        public virtual int DeviceBaudRate { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="Protocol_PRO4_InterfaceAdapter"/> class.
        /// </summary>
        public Protocol_PRO4_InterfaceAdapter()
        {
            // CommStatistics must exist before IsConnected is read, and the queues before any data
            // arrives.
            relay_port = new CommPort();
            CommStatistics = new CommStats();
            relay_port.ReceivedData += new CommPort.ReceivedDataHandler(Port_ReceivedData);
            MaxLength_input = 1024;
            MaxLength_output = 1024;
            Input = new Queue<byte>(MaxLength_input);
            Output = new Queue<byte>(MaxLength_output);
            ImmediateOutput = true;
            DeviceUsesRS485 = false;
            // Caps each request payload at 127 bytes.
            MaxTxCount = 0x7F;
        }

        /// <summary>
        /// Opens the network sockets.
        /// </summary>
        /// <param name="addr">The addr.</param>
        /// <param name="outport">The outport.</param>
        /// <param name="inport">The inport.</param>
        /// <returns></returns>
        public bool OpenNetworkSockets(IPAddress addr, int outport, int inport = -1)
        {
            try
            {
                network_relay_port_out = new System.Net.Sockets.Socket(AddressFamily.InterNetwork,
                              SocketType.Dgram, ProtocolType.Udp);
                endpoint_network_relay_port_out = new System.Net.IPEndPoint(addr, outport);

                // Zero or a negative port means send only, with no UDP listener.
                if (inport > 0)
                {
                    network_relay_port_in = new UdpClient(inport);
                    endpoint_network_relay_port_in = new System.Net.IPEndPoint(addr, inport);
                    UdpState s = new UdpState();
                    s.e = endpoint_network_relay_port_in;
                    s.u = network_relay_port_in;
                    network_relay_port_in.BeginReceive(new AsyncCallback(Network_ReceivedData), s);
                }
                return (true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Network Socket Error: " + ex.Message);
                return (false);
            }

        }

        /// <summary>
        /// Opens the specified port name.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <param name="baudRate">The baud rate.</param>
        /// <returns></returns>
        public bool Open(string portName, int baudRate)
        {
            PortName = new CommPortName();
            PortName.SimpleName = portName;
            this.BaudRate = baudRate;
            if (PortName.IsNetAddress == true)
            {
                return OpenNetworkSockets(PortName.IPAddress, PortName.PortNumber, PortName.PortNumberInput);
            }
            else
            {
                return (relay_port.Open(portName, baudRate, true));
            }
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            if (PortName == null)
            {
                return false;
            }
            else if (PortName.IsNetAddress == true)
            {
                return OpenNetworkSockets(PortName.IPAddress, PortName.PortNumber, PortName.PortNumberInput);
            }
            else
            {
                return (relay_port.Open(PortName.SimpleName, BaudRate, true));
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            relay_port.Close();
            if (network_relay_port_in != null) network_relay_port_in.Close();
            if (network_relay_port_out != null) network_relay_port_out.Close();
            network_relay_port_out = null;
        }

        /// <summary>
        /// Gets or sets the total count tx.
        /// </summary>
        /// <value>The total count tx.</value>
        public long TotalRelayCountTx { get; set; }

        /// <summary>
        /// Gets or sets the total relay count rx.
        /// </summary>
        /// <value>The total relay count rx.</value>
        public long TotalRealyCountRx { get; set; }

        /// <summary>
        /// Occurs wheen the buffer recieves a complete newline terminated message
        /// </summary>
        public event Action<byte[]> RxEvent;
        
        /// <summary>
        /// Immediates the output write.
        /// </summary>
        /// <param name="data">The data.</param>
        private void ImmediateOutputWrtie(byte[] data)
        {
            // The UDP socket, when open, takes priority over the serial port. If neither is open,
            // the data is dropped.
            if(network_relay_port_out != null)
            {
                network_relay_port_out.SendTo(data, endpoint_network_relay_port_out);
            }
            else if(relay_port.IsOpen == true)
            {
                relay_port.Write(data);
            }
        }

        /// <summary>
        /// Handles the response from the device and relays it to the controlling computer.
        /// </summary>
        /// <param name="data">The data.</param>
        public virtual void Rx(byte [] data)
        {
            if (data.Length > 0)
            {
                TotalRealyCountRx += data.Length;

                if (ImmediateOutput == true)
                {
                    ImmediateOutputWrtie(data);
                }
                else
                {
                    lock (Output)
                    {
                        // Add data to buffer
                        foreach (byte value in data)
                        {
                            // When the buffer is full, extra bytes are dropped but are still
                            // checked for the EOL character.
                            if (Output.Count < MaxLength_output)
                            {
                                Output.Enqueue(value);
                            }

                            // If the input is a new line, emit this buffer
                            if ((BufferedEOLChar != null) && ((value == BufferedEOLChar) || (Output.Count >= MaxLength_output)))
                            {
                                // Out empties the buffer, so the RxEvent that follows gets only
                                // the bytes after the last flush, and leaves them buffered for
                                // the host.
                                ImmediateOutputWrtie(Out);
                            }
                        }

                        if (RxEvent != null)
                        {
                            RxEvent(BufferedEOLChar != null ? Output.ToArray() : Out);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends RAW data from the controlling computer, through th PRO4 device command interface to the interface adapter
        /// </summary>
        public virtual Protocol_PRO4_Packet Tx()
        {
            // Sends at most MaxTxCount queued bytes per packet; the rest wait for later polls.
            int size = Math.Min(Input.Count, MaxTxCount);
            Protocol_PRO4_Packet p = new Protocol_PRO4_Packet();
            byte[] data;

            if (size > 0)
            {
                data = new byte[size];
                TotalRelayCountTx += size;

                // The count was taken outside the lock, so this relies on nothing else dequeuing
                // from Input.
                lock (Input)
                {
                    for (int i = 0; i < size; i++)
                    {
                        data[i] = Input.Dequeue();
                    }
                }
            }
            else if (HostInitiatedComms == true)
            {
                // Host initiated with nothing to send means no poll.
                return null;
            }
            else
            {
                data = null;
            }

            byte count;

            if (MaxRxCount == 0)
            {
                count = Protocol_PRO4_InterfaceAdapter.REPLY_SEND_MAX_AVAILABLE_FLAG;
            }
            else
            {
                count = (byte)(0x80 | MaxRxCount);
            }

            p.Format_Request(NetworkID, count, Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND, data);

            // Resets the reply byte count that HandleResponse_DeviceSpecific compares with
            // ExpectedResponseLength.
            BytesRecieved = 0;

            return (p);
        }

        /// <summary>
        /// Gets the data from the buffer, and clears the buffer
        /// </summary>
        /// <value>The out.</value>
        public virtual byte[] Out
        {
            get
            {
                byte[] data = null;

                lock (Output)
                {
                    data = Output.ToArray();
                    Output.Clear();
                }

                return (data);
            }
        }

        #region IntInput

        /// <summary>
        /// Gets the length of the RX buffer
        /// </summary>
        /// <value>The length of the RX.</value>
        [XmlIgnore]
        public int RxCount
        {
            get { return Output.Count; }
        }

        /// <summary>
        /// Writes the input from the controlling computer to the interface adapter
        /// </summary>
        /// <param name="buf">The buf.</param>
        /// <returns></returns>
        public virtual bool Write(byte[] buf)
        {
            foreach (byte b in buf)
            {
                // Stops at the first rejected byte, so the bytes before it stay queued and the
                // rest are lost.
                if (Write(b) == false)
                {
                    return (false);
                }
            }
            return (true);
        }

        /// <summary>
        /// Writes a signle byte inputs from the controlling computer to the interface adapter
        /// </summary>
        /// <param name="b">The b.</param>
        /// <returns></returns>
        public virtual bool Write(byte b)
        {
            // The capacity check is outside the lock. When full, the byte is rejected.
            if (Input.Count < MaxLength_input)
            {
                lock (Input)
                {
                    Input.Enqueue(b);
                }
                return (true);
            }
            else
            {
                return (false);
            }
        }

        #endregion
        
        #region I/O Callbacks

        /// <summary>
        /// Networks the received data.
        /// </summary>
        /// <param name="ar">The ar.</param>
        // Callback for network connections
        public virtual void Network_ReceivedData(IAsyncResult ar)
        {
            UdpClient u = ((UdpState)(ar.AsyncState)).u;
            IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

            byte[] data;
            try { data = u.EndReceive(ar, ref e); }
            catch (ObjectDisposedException) { return; } // Close closed the listener

            Write(data);

            UdpState s = new UdpState();
            s.u = network_relay_port_in;
            s.e = endpoint_network_relay_port_in;
            // The next receive is started only after the datagram is queued, so datagrams are
            // handled one at a time. If EndReceive throws, receiving stops.
            network_relay_port_in.BeginReceive(new AsyncCallback(Network_ReceivedData), s);
        }

        /// <summary>
        /// Handles the ReceivedData event of the Port control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="dataArg">The <see cref="CommPort.DataReceivedArgs"/> instance containing the event data.</param>
        // Callback for relaying from the serial port to the PRO 4 device
        public virtual void Port_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg)
        {
            Write(dataArg.buffer);
        }
        #endregion
        #endregion
    }
}
