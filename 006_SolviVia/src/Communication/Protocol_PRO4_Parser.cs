/*
 * Rebuilds PRO4 packets from a byte stream with a state machine that keeps its state between
 * parse() calls, so a frame may arrive split across several buffers. The machine finds a sync pair
 * and collects the 7-byte header while checking its XOR. It reads the extended length if the
 * length byte is 255, then copies the payload into a new Protocol_PRO4_Packet and checks the
 * trailing payload XOR. A packet that passes and is accepted by Accept_ID is raised through
 * Handler as the PacketRx event. After the checksum byte, or after any failed check, the machine
 * returns to UNSYNC.
 */
using System;

namespace SolviVia.Communication
{
    public class Protocol_PRO4_Parser
    {

        enum Parser_State
        {
            UNSYNC,
            PRO4_SYNC,
            PRO4_HEADER,
            PRO4_PAYLOAD,
            PRO4_XSUM,
            PRO4_EXTENDED_LENGTH
        }
        Protocol_PRO4_Packet packet;
        Parser_State parse_state;

        public CommPort AttachedPort { get; protected set; }
       
        byte[] packetHeaderBuf;
        /// <summary>
        /// err_cnt counts bad sync bytes and failed checksums since construction. Init does not
        /// clear it, so parse returns a running total, not a per-call count.
        /// </summary>
        uint err_cnt, index;
        byte checksum;

        void Init()
        {
            parse_state = Parser_State.UNSYNC;
            index = 0;
            // Sized for the 10-byte extended header, so the three extra length bytes fit after the
            // base header.
            packetHeaderBuf = new byte[Protocol_PRO4_Packet.PROTOCOL_PRO4_EXTENDED_LENGTH_HEADER_SIZE];
        }

        public Protocol_PRO4_Parser()
        {
            Init();
        }
        public Protocol_PRO4_Parser(CommPort port)
        {
            AttachedPort = port;
            Init();
        }


        public event EventHandler<Protocol_PRO4_Packet_EventArgs> PacketRx;


        /// <summary>
        /// Filtering hook. Rejected packets are still read to the end so the parser stays aligned,
        /// but their payload is not stored and they are not delivered.
        /// </summary>
        protected virtual bool Accept_ID(byte device_id, bool isResponse)
        {
            return true;
        }

        protected virtual void Handler(Protocol_PRO4_Packet packet)
        {
            if (PacketRx != null)
                PacketRx(this, new Protocol_PRO4_Packet_EventArgs(packet));
        }

        public uint parse(byte[] inBuffer)
        {
            int len;

            foreach (byte b in inBuffer)
            {
                switch (parse_state)
                {
                    case Parser_State.UNSYNC:
                        // Either first sync byte starts a frame. The running checksum starts with
                        // it.
                        if ((b == Protocol_PRO4_Packet.SYNC_REQUEST_1) ||
                            (b == Protocol_PRO4_Packet.SYNC_RESPONSE_1))
                        {
                            index = 0;
                            checksum = b;
                            packetHeaderBuf[index++] = b;
                            parse_state = Parser_State.PRO4_SYNC;
                        }
                        else
                        {
                            err_cnt++;
                        }
                        break;
                    case Parser_State.PRO4_SYNC:
                        // The second byte must match the first: 0xFA must be followed by 0xAF and
                        // 0xFD by 0xDF. A mixed pair drops back to UNSYNC.
                        if (((packetHeaderBuf[0] == Protocol_PRO4_Packet.SYNC_REQUEST_1) &&
                             (b == Protocol_PRO4_Packet.SYNC_REQUEST_2)) ||
                            ((packetHeaderBuf[0] == Protocol_PRO4_Packet.SYNC_RESPONSE_1) &&
                             (b == Protocol_PRO4_Packet.SYNC_RESPONSE_2)))
                        {
                            parse_state = Parser_State.PRO4_HEADER;
                            checksum ^= b;
                            packetHeaderBuf[index++] = b;
                        }
                        else
                        {
                            err_cnt++;
                            parse_state = Parser_State.UNSYNC;
                        }
                        break;

                    case Parser_State.PRO4_HEADER:
                        packetHeaderBuf[index++] = b;
                        if (index == Protocol_PRO4_Packet.PROTOCOL_PRO4_HEADER_SIZE)
                        {
                            // At this point checksum holds the XOR of bytes 0–5, because the
                            // current byte is XORed in only after this test.
                            if (b == checksum)
                            {
                                if (packetHeaderBuf[Protocol_PRO4_Packet.PROTOCOL_PRO4_HEADER_ADDR_LENGTH] == Protocol_PRO4_Packet.LENGTH_EXTENDED)
                                {
                                    parse_state = Parser_State.PRO4_EXTENDED_LENGTH;
                                }
                                else
                                {
                                    packet = new Protocol_PRO4_Packet(packetHeaderBuf, false);
                                    index = 0;
                                    // Zeroed so the payload state uses the base length byte.
                                    packet.header.extended_length = 0;

                                    if (packet.header.length > 0)
                                    {
                                        parse_state = Parser_State.PRO4_PAYLOAD;
                                    }
                                    else
                                    {
                                        parse_state = Parser_State.PRO4_XSUM;
                                    }
                                }
                            }
                            else
                            {
                                err_cnt++;
                                parse_state = Parser_State.UNSYNC;
                            }
                        }
                        // For a valid header this XOR returns checksum to 0, since the header
                        // checksum equals the XOR of the bytes before it. The payload checksum
                        // therefore starts from zero.
                        checksum ^= b;
                        break;
                    case Parser_State.PRO4_EXTENDED_LENGTH:
                        switch (index)
                        {
                            case Protocol_PRO4_Packet.PROTOCOL_PRO4_HEADER_SIZE:
                                packetHeaderBuf[index] = b;
                                index++;
                                checksum ^= b;
                                break;

                            case Protocol_PRO4_Packet.PROTOCOL_PRO4_HEADER_SIZE + 1:
                                packetHeaderBuf[index] = b;
                                index++;
                                checksum ^= b;
                                break;

                            case Protocol_PRO4_Packet.PROTOCOL_PRO4_HEADER_SIZE + 2:
                                packetHeaderBuf[index] = b;
                                index++;
                                packet = new Protocol_PRO4_Packet(packetHeaderBuf, true);
                                // The third extended byte must equal the XOR of the two length
                                // bytes. The running checksum is then reset to 0 for the payload.
                                if (b == packet.header.extended_length_checksum)
                                {
                                    index = 0;
                                    if (packet.header.extended_length > 0)
                                    {
                                        parse_state = Parser_State.PRO4_PAYLOAD;
                                    }
                                    else
                                    {
                                        parse_state = Parser_State.PRO4_XSUM;
                                    }
                                    checksum = 0;
                                }
                                else
                                {
                                    err_cnt++;
                                    parse_state = Parser_State.UNSYNC;
                                }
                                break;

                            default:
                                break;
                        }
                        break;
                    case Parser_State.PRO4_PAYLOAD:
                        if (Accept_ID(packet.header.id, packet.IsResponse))
                        {
                            packet.SetData(b, index);
                        }
                        index++;
                        checksum ^= b;
                        if (packet.header.extended_length > 0)
                        {
                            len = packet.header.extended_length;
                        }
                        else
                        {
                            len = packet.header.length;
                        }
                        // Example: a response with length 5 moves to the checksum state after its
                        // five payload bytes, device type included.
                        if (index == len)
                        {
                            parse_state = Parser_State.PRO4_XSUM;
                        }
                        break;
                    case Parser_State.PRO4_XSUM:
                        // Example: FA AF 05 90 FD 00 3D goes straight to this state (length 0)
                        // with checksum 0, so a final 00 matches and the packet is delivered.
                        if (b == checksum)
                        {
                            if (Accept_ID(packet.header.id, packet.IsResponse))
                            {
                                packet.payloadChecksum = checksum;
                                // Stores the checksum in the packet's last slot, at payload index
                                // length.
                                packet.SetData(b, index++);
                                Handler(packet);
                            }
                        }
                        else
                        {
                            Console.WriteLine("Bad CheckSum");
                            err_cnt++;
                        }
                        // Success or failure, the next byte must start a new sync.
                        parse_state = Parser_State.UNSYNC;
                        break;
                    default:
                        parse_state = Parser_State.UNSYNC;
                        break;
                }
            }
            return err_cnt;
        }
    }
}
