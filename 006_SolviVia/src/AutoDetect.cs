/*
 * Probes every serial port that CommPort enumerates for a device that answers in the PRO4
 * protocol. The constructor opens each port and routes its incoming bytes into its own
 * Protocol_PRO4_Parser. A decoded packet with a non-zero length sets DeviceDetected and
 * ConnectionName. SendExploratory writes one request packet to every open port, cycling the
 * request id through the static AutoDetectId list. Done unhooks, closes and disposes all ports.
 */
using System;
using System.IO.Ports;
using System.Diagnostics;

using System.Collections.Generic;

namespace SolviVia
{
    namespace Communication
    {
        public class AutoDetect
        {

            /// <summary>
            /// Static id list shared by all instances; SendExploratory steps through it in order,
            /// and sends id 1 when it is empty.
            /// </summary>
            public static List<byte> AutoDetectId = new List<byte>();

            /// <summary>
            /// Each non-empty packet overwrites both properties, so ConnectionName names the most
            /// recent port to answer.
            /// </summary>
            public bool DeviceDetected { get; protected set; }
            public string ConnectionName { get; protected set; }

            /// <summary>
            /// Has one slot per enumerated port, including ports that failed to open; Done still
            /// closes and disposes those.
            /// </summary>
            CommPort[] Ports;
            /// <summary>
            /// Only ports that opened get an entry, so Done catches the KeyNotFoundException raised
            /// for the others.
            /// </summary>
            Dictionary<CommPort,Protocol_PRO4_Parser> parser = new Dictionary<CommPort,Protocol_PRO4_Parser>();

            public AutoDetect()
            {
                
                Trace.WriteLine("CommsManager Autodetect start");


                Trace.WriteLine("CommsManager Enumerate ports");

                List<CommPortName> port_names = CommPort.EnumeratePorts(true);

                Ports = new CommPort[port_names.Count];

                Trace.WriteLine("CommsManager Create parser");

                Trace.WriteLine("CommsManager Autodetect " + port_names.Count + " ports");
                for (int i = 0; i < port_names.Count; i++)
                {

                    Trace.WriteLine("CommsManager Autodetect " + port_names[i].SimpleName);
                    CommPort port = new CommPort();
                    Ports[i] = port;

                    // Handlers are attached only on a successful open, so a port that failed to
                    // open never feeds a parser.
                    if (port.Open(port_names[i].SimpleName))
                    {
                        port.ReceivedData += new CommPort.ReceivedDataHandler(port_ReceivedData);
                        parser[port] = new Protocol_PRO4_Parser(port);
                        parser[port].PacketRx += new EventHandler<Protocol_PRO4_Packet_EventArgs>(AutoDetect_PacketRx);
                    }
                    else
                    {
                        Trace.WriteLine("CommsManager Autodetect could not open " + port_names[i].SimpleName);
                    }

                }

                Trace.WriteLine("CommsManager Autodetect started.");

            }

            /// <summary>
            /// Raised by a port's parser once it decodes a full packet; the sender is that parser,
            /// and its AttachedPort is the responding port.
            /// </summary>
            void AutoDetect_PacketRx(object sender, Protocol_PRO4_Packet_EventArgs e)
            {
                Trace.WriteLine("CommsManager Autodetect Got Packet " + ((Protocol_PRO4_Parser)sender).AttachedPort.SimpleName);

                //is it the occasional zero packet that gets corrupted
                if (e.packet.header.length == 0)
                {
                    ((Protocol_PRO4_Parser)sender).AttachedPort.DiscardBuffers();
                    ((Protocol_PRO4_Parser)sender).AttachedPort.Close();
                    ((Protocol_PRO4_Parser)sender).PacketRx -= new EventHandler<Protocol_PRO4_Packet_EventArgs>(AutoDetect_PacketRx);
                    // The port is now closed, so SendExploratory no longer writes to it; its
                    // parser entry stays, so Done can still unsubscribe without error.
                    return;
                }

                // Any packet with a non-zero length counts as a reply, and the port is left open.
                DeviceDetected = true;
                ConnectionName = ((Protocol_PRO4_Parser)sender).AttachedPort.SimpleName;
            }


            /// <summary>
            /// Hands each raw buffer to the sending port's parser, which may call
            /// AutoDetect_PacketRx while it runs.
            /// </summary>
            void port_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg)
            {
                CommPort p = (CommPort)sender;

                parser[p].parse(dataArg.buffer);

                Trace.WriteLine("CommsManager Autodetect RX" + p.SimpleName);

            }

            /// <summary>
            /// Goes over all ports, opened or not; a port with no parser goes through the caught
            /// exception and is still closed and disposed.
            /// </summary>
            public void Done()
            {
                foreach (CommPort p in Ports)
                {
                    p.ReceivedData -= new CommPort.ReceivedDataHandler(port_ReceivedData);
                    try
                    {
                        parser[p].PacketRx -= new EventHandler<Protocol_PRO4_Packet_EventArgs>(AutoDetect_PacketRx);
                    }
                    catch(KeyNotFoundException)
                    {
                        Console.WriteLine("Parser not there");
                    }
                    p.Close();
                    p.Dispose();
                }
            }

            /// <summary>
            /// Position in AutoDetectId for the next call to SendExploratory.
            /// </summary>
            int idIndex = 0;
            public void SendExploratory()
            {

                byte d;
                // Example: with ids {5, 7}, successive calls send 5, 7, 5, because idIndex wraps
                // to 0 once it reaches the count.
                if (AutoDetectId.Count == 0)
                {
                    d = (byte)1;
                }
                else
                {
                    d = AutoDetectId[idIndex++];
                }

                
                if (idIndex >= AutoDetectId.Count)
                {
                    idIndex = 0;
                }
                

                // One packet is built per call and its buffer is written to every port.
                Protocol_PRO4_Packet packet = Protocol_PRO4_Packet.Build_Request(d, 1, 0, null);

                // Only open ports are written to, so ports closed after a zero-length packet, or
                // never opened, are skipped.
                foreach (CommPort port in Ports)
                {
                    if (port.IsOpen)
                    {
                        port.Write(packet.PacketBuffer);
                    }
                }
            }
        }
    }
}
