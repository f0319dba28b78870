/*
 * Builds, parses and inspects PRO4 packets. A packet is a 2-byte sync (0xFA 0xAF for requests,
 * 0xFD 0xDF for responses), then id, flags, address and length bytes, then a header checksum that
 * is the XOR of those six bytes. The payload follows from index 7, and a last byte holds the XOR
 * of the payload. Format_Request and Format_Response fill the header fields and the byte buffer
 * together. The constructors that take a header buffer allocate an empty frame that
 * Protocol_PRO4_Parser fills through SetData. The flag and id properties decode the header, and
 * payload slices the data back out.
 */
using System.Linq;

namespace SolviVia.Communication
{
    public class Protocol_PRO4_Packet
    {                
        public const uint PROTOCOL_PRO4_HEADER_ADDR_SYNC = 0;
        public const uint PROTOCOL_PRO4_HEADER_ADDR_ID = 2;
        public const uint PROTOCOL_PRO4_HEADER_ADDR_FLAGS = 3;
        public const uint PROTOCOL_PRO4_HEADER_ADDR_ADDRESS = 4;
        public const uint PROTOCOL_PRO4_HEADER_ADDR_LENGTH = 5;
        public const uint PROTOCOL_PRO4_HEADER_ADDR_XSUM = 6;
        /// <summary>
        /// Bootloader serial number size in bytes.
        /// </summary>
        const int BOOTLOADER_SN_SIZE = 16;

        public const uint PROTOCOL_PRO4_HEADER_SIZE = 7;
        /// <summary>
        /// A length byte of 255 (LENGTH_EXTENDED) adds three header bytes: a 16-bit length (low
        /// byte first) and their XOR.
        /// </summary>
        public const uint PROTOCOL_PRO4_EXTENDED_LENGTH_HEADER_SIZE = 10;
        public const uint PROTOCOL_PRO4_DATA_PAYLOAD_START_INDEX = 7;
        public const uint PROTOCOL_PRO4_REQUEST_DATA_PAYLOAD_START_INDEX = 7;
        /// <summary>
        /// Response payloads start one byte later than request payloads, because a response places
        /// its device type byte at index 7.
        /// </summary>
        public const uint PROTOCOL_PRO4_RESPONSE_DATA_PAYLOAD_START_INDEX = 8;
        public const uint PROTOCOL_PRO4_EXTENDED_LENGTH_REQUEST_DATA_PAYLOAD_START_INDEX = 10;
        public const uint PROTOCOL_PRO4_EXTENDED_LENGTH_RESPONSE_DATA_PAYLOAD_START_INDEX = 11;

        public const uint SYNC_REQUEST = 0xFAAF;
        public const byte SYNC_REQUEST_1 = 0xFA;
        public const byte SYNC_REQUEST_2 = 0xAF;
        public const uint SYNC_RESPONSE = 0xFDDF;
        public const byte SYNC_RESPONSE_1 = 0xFD;
        public const byte SYNC_RESPONSE_2 = 0xDF;

        public const byte ID_BROADCAST = 0xFF;
        public const byte ID_MULTICAST_FLAG = 0x80;
        public const byte ID_RELAY_REQUEST_FLAG = 0x40;

        public const byte NO_RESPONSE = 0x00;
        public const byte RESPONSE_ACK = 0x01;
        public const byte RESPONSE_TYPE_FLAG = 0x80;
        public const byte RESPONSE_CSR_DUMP = 0x80;
        public const byte RESPONSE_LENGTH_MASK = 0x7F;
        public const byte RESPONSE_LENGTH_MAX = 127;
        public const byte RESPONSE_ENNUMERATION_FLAG = 0xFF;

        public const short CSR_SAVE_SETTINGS_PASSWORD = 0x1234;
        public const short CSR_SAVE_SETTINGS_COMPLETE = 0x4321;
        public const byte TOP_OF_CSR = 240;
        public const byte CSR_LENGTH = 255;

        public const byte ADDR_APPLICATION_SAVE_CONFIG = 238;
        public const byte ADDR_CUSTOM_COMMAND = 240;
        public const byte ADDR_CONFIG_DATA_SIZE = 245;
        public const byte ADDR_CONFIG_DATA = 247;
        public const byte ADDR_NODE_ID = 251;
        public const byte ADDR_GROUP_ID = 252;
        public const byte ADDR_DEVICE_ID = 253;
        public const byte ADDR_UTILITY = 254;

        public const uint REBOOT_CODE = 0xADDE;
        public const byte REBOOT_CODE_1 = 0xDE;
        public const byte REBOOT_CODE_2 = 0xAD;

        public const uint REQUEST_ID_CODE = 0x4449;
        public const byte REQUEST_ID_CODE_1 = 0x49;
        public const byte REQUEST_ID_CODE_2 = 0x44;

        public const uint BROADCAST_ID_CODE = 0x4942;
        public const byte BROADCAST_ID_CODE_1 = 0x42;
        public const byte BROADCAST_ID_CODE_2 = 0x49;

        /// <summary>
        /// Header fields, kept in step with the first bytes of packetBuffer by the Format methods
        /// and FormatHeaderFromBuffer.
        /// </summary>
        public Protocol_PRO4_Packet_Header header;
        public byte payloadChecksum;

        public const byte LENGTH_EXTENDED = 255;        

        /// <summary>
        /// Request flags: bit 7 set asks for a CSR reply (0x80 = dump, RESPONSE_CSR_DUMP); bit 7
        /// clear asks for the device-specific response of that type (ROV.DeviceSpecificResponsePacketType).
        /// </summary>
        public enum PredefinedPacketTypes : byte
        {
            // Bit 7 clear and no type: the payload is written; ORed with a response type below.
            CSR_Write_Read = NO_RESPONSE,
            // ROV.DeviceSpecificResponsePacketType.FULL_ATTITUDE_DEPTH_WATER_TEMP.
            Response_FULL_ATTITUDE_DEPTH_WATER_TEMP = 0x03,
            // ROV.DeviceSpecificResponsePacketType.FULL_ATTITUDE_DEPTH_HEALTH.
            Response_FULL_ATTITUDE_DEPTH_HEALTH = 0x04,
            // RESPONSE_CSR_DUMP: the reply is the register map, handled by HandleResponse_CSR.
            CSR_Read = RESPONSE_CSR_DUMP,
        }
		
		byte[] packetBuffer;

        public byte[] PacketBuffer { get { return packetBuffer; } }

        public Protocol_PRO4_Packet() 
        {           
            payloadChecksum = 0;
            packetBuffer = null;
        }
        /// <summary>
        /// Construct a packet from a buffer containing the header of a packet
        /// </summary>
        /// <param name="headerBuffer"> Full header buffer of size
        ///									PROTOCOL_PRO4_HEADER_SIZE</param>
        /// <param name="isExtenededLength">If the packet contains an extended
        ///									length field</param>
        public Protocol_PRO4_Packet(byte[] headerBuffer, bool isExtenededLength)
        {
            // Whether the frame is extended comes from the header's length byte (255) as parsed
            // here. The size is the header, then the payload length, then one checksum byte, and
            // only the header bytes are copied in.
            FormatHeaderFromBuffer(headerBuffer);
            if (IsExtendedLength == false)
            {
                packetBuffer = new byte[PROTOCOL_PRO4_HEADER_SIZE +
                    header.length + 1];
                System.Array.Copy(headerBuffer, packetBuffer,
                    PROTOCOL_PRO4_HEADER_SIZE);
            }
            else
            {
                packetBuffer = new byte[PROTOCOL_PRO4_EXTENDED_LENGTH_HEADER_SIZE +
                    header.extended_length + 1];
                System.Array.Copy(headerBuffer, packetBuffer,
                    PROTOCOL_PRO4_EXTENDED_LENGTH_HEADER_SIZE);
            }
        }

        /// <summary>
        /// Construct a packet from a header and a payload.
        /// </summary>
        /// <param name="headerBuffer"> Full header buffer of size
        ///									PROTOCOL_PRO4_HEADER_SIZE</param>
        /// <param name="payload">The payload of the packet</param>
        public Protocol_PRO4_Packet(byte[] headerBuffer, byte[] payload)
        {
            FormatHeaderFromBuffer(headerBuffer);
            // Sized from the header's length byte, so the payload must fit in header.length bytes
            // starting at index 7.
            packetBuffer = new byte[PROTOCOL_PRO4_HEADER_SIZE +
                header.length + 1];
            System.Array.Copy(headerBuffer, packetBuffer,
                PROTOCOL_PRO4_HEADER_SIZE);
            payload.CopyTo(packetBuffer, PROTOCOL_PRO4_DATA_PAYLOAD_START_INDEX);
        }

        public static Protocol_PRO4_Packet Build_Request(byte id, byte flags, byte address, byte[] payload)
        {
            Protocol_PRO4_Packet packet = new Protocol_PRO4_Packet();

            packet.Format_Request(id, flags, address, payload);

            return packet;
        }
        /// <summary>
        /// Flags 0x90 set bit 7 (CSR reply) with length field 0x10, so ResponseLength reads 16.
        /// Example for id 5: FA AF 05 90 FD 00 3D 00, where 3D is the XOR of the first six bytes
        /// and the final 00 is the checksum of an empty payload.
        /// </summary>
        public static Protocol_PRO4_Packet Build_Request_DeviceID(byte id)
        {
            Protocol_PRO4_Packet request = new Protocol_PRO4_Packet();
            request.Format_Request(
                id, 0x90, Protocol_PRO4_Packet.ADDR_DEVICE_ID, null);
            return request;
        }

        public static Protocol_PRO4_Packet Build_Request_ConfigData(byte id)
        {
            Protocol_PRO4_Packet request = new Protocol_PRO4_Packet();
            // Flags 0x80: CSR reply with a length field of 0, addressed to the config-data
            // register (247).
            request.Format_Request(
                id, 0x80, Protocol_PRO4_Packet.ADDR_CONFIG_DATA, null);
            return request;
        }

        /// <summary>
        /// Sends the three bytes '?', 'I', 'D' to the custom-command address (240). The default
        /// target is the broadcast id 0xFF.
        /// </summary>
        public static Protocol_PRO4_Packet BuildEnummerateCommand(byte NodeIDToReset = Protocol_PRO4_Packet.ID_BROADCAST)
        {
            Protocol_PRO4_Packet request = Build_Request(
                NodeIDToReset,
                (byte)0,
                Protocol_PRO4_Packet.ADDR_CUSTOM_COMMAND,
                new byte[] { (byte)'?', (byte)'I', (byte)'D' });
            return request;
        }

        public static Protocol_PRO4_Packet BuildResetCommand(byte NodeIDToReset)
        {
            // Sends the two reboot bytes, low byte 0xDE first, to the utility address (254) of the
            // given node.
            Protocol_PRO4_Packet request = Build_Request(
                NodeIDToReset,
                (byte)0,
                Protocol_PRO4_Packet.ADDR_UTILITY,
                new byte[] { 
                    Protocol_PRO4_Packet.REBOOT_CODE_1,
                    Protocol_PRO4_Packet.REBOOT_CODE_2 });
            return request;
        }

        public void Format_Request(byte id, byte flags, byte address, byte[] payload)
        {
            int payloadLength = 0;
            if (payload != null)
                payloadLength = payload.Length;
            // A length byte of 255 would mark an extended-length frame, so request payloads are
            // limited to 254 bytes.
            if (payloadLength > 254)
                throw (new System.InvalidOperationException("Extended length packets are not supported yet."));

            packetBuffer = new byte[PROTOCOL_PRO4_HEADER_SIZE + payloadLength + 1];
            packetBuffer[0] = header.sync_1 = SYNC_REQUEST_1;
            packetBuffer[1] = header.sync_2 = SYNC_REQUEST_2;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_ID] = header.id = id;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_FLAGS] = header.flags = flags;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_ADDRESS] = header.address = address;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_LENGTH] = header.length = (byte)payloadLength;
            // The header checksum has to be computed after the six header fields are stored,
            // because it XORs them.
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_XSUM] = CalcHeaderChecksum();
            if (payload != null)
                payload.CopyTo(packetBuffer, PROTOCOL_PRO4_DATA_PAYLOAD_START_INDEX);
            // The new array ends in 0, so XORing the whole tail including that last slot gives the
            // XOR of the payload alone.
            packetBuffer[packetBuffer.Length - 1] = CalcPayloadChecksum();
        }

        public static Protocol_PRO4_Packet Build_Response(byte id, byte flags, byte address, byte deviceType, byte[] payload)
        {
            Protocol_PRO4_Packet packet = new Protocol_PRO4_Packet();
            packet.Format_Response(id, flags, address, deviceType, payload);
            return packet;
        }

        public void Format_Response(byte id, byte flags, byte address, byte deviceType, byte[] payload)
        {
            // The device type byte counts toward the length, so a response payload can hold at
            // most 253 bytes and a null payload still gives length 1.
            int payloadLength = 1;
            if (payload != null)
                payloadLength = payload.Length + 1;
            if (payloadLength > 254)
                throw (new System.InvalidOperationException("Extended length packets are not supported yet."));

            packetBuffer = new byte[PROTOCOL_PRO4_HEADER_SIZE + payloadLength + 1];
            packetBuffer[0] = header.sync_1 = SYNC_RESPONSE_1;
            packetBuffer[1] = header.sync_2 = SYNC_RESPONSE_2;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_ID] = header.id = id;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_FLAGS] = header.flags = flags;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_ADDRESS] = header.address = address;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_LENGTH] = header.length = (byte)payloadLength;
            packetBuffer[PROTOCOL_PRO4_HEADER_ADDR_XSUM] = CalcHeaderChecksum();
            packetBuffer[PROTOCOL_PRO4_DATA_PAYLOAD_START_INDEX] = deviceType;
            if (payload != null)
                payload.CopyTo(packetBuffer, PROTOCOL_PRO4_RESPONSE_DATA_PAYLOAD_START_INDEX);
            packetBuffer[packetBuffer.Length - 1] = CalcPayloadChecksum();
        }

        public byte CalcHeaderChecksum()
        {
            // XOR of the six bytes before the checksum. The parser compares against the same
            // value.
            byte csr = (byte)(header.sync_1 ^ header.sync_2 ^ header.id ^ header.flags ^ header.address ^ header.length);
            header.checksum = csr;
            return csr;
        }
        public byte CalcPayloadChecksum()
        {
            byte chksum = 0;

            // Covers every byte from index 7 to the end, including the final slot. That slot must
            // still be zero for the result to be the payload XOR.
            if (packetBuffer != null)
            {
                for (uint i = PROTOCOL_PRO4_HEADER_SIZE; i < packetBuffer.Length; i++)
                {
                    chksum ^= packetBuffer[i];
                }
            }
            payloadChecksum = chksum;
            return chksum;
        }
        public void FormatHeaderFromBuffer(byte[] headerBuffer)
        {
            // Only the 7-byte base header is required. The extended-length bytes at indexes 7–9
            // are read only when the length byte is 255, and the caller must then supply them.
            if (headerBuffer.Length < PROTOCOL_PRO4_HEADER_SIZE)
                throw (new System.InvalidOperationException("Buffer size is not equal to PROTOCOL_PRO4_HEADER_SIZE"));
            header.sync_1 = headerBuffer[0];
            header.sync_2 = headerBuffer[1];
            header.id = headerBuffer[2];
            header.flags = headerBuffer[3];
            header.address = headerBuffer[4];
            header.length = headerBuffer[5];
            header.checksum = headerBuffer[6];
            if (IsExtendedLength)
            {
                header.extended_length = headerBuffer[7];
                // Little-endian: byte 7 is the low byte and byte 8 the high byte, so 0x10 0x02
                // gives 0x0210 = 528.
                header.extended_length += headerBuffer[8] << 8;
                header.extended_length_checksum = (byte)(headerBuffer[7] ^ headerBuffer[8]);
            }
        }

        /// <summary>
        /// dataIndex counts from the first byte after the header (7 or 10). The parser also uses
        /// this method to write the trailing checksum at index length.
        /// </summary>
        public void SetData(byte data, uint dataIndex)
        {
            uint offset;
            if (IsExtendedLength)
                offset = PROTOCOL_PRO4_EXTENDED_LENGTH_HEADER_SIZE;
            else
                offset = PROTOCOL_PRO4_HEADER_SIZE;
            packetBuffer[offset + dataIndex] = data;
        }

        public override string ToString()
        {
            string s = "";
            // Each byte becomes "0x" and two uppercase hex digits followed by a space, for example
            // "0xFA 0xAF ".
            foreach (byte b in packetBuffer)
                s += "0x" + b.ToString("X2") + " ";
            return s;
        }


        /// <summary>
        /// Packet is a request packet.
        /// </summary>
        public bool IsRequest
        {
            get
            {
                if (header.sync_1 == SYNC_REQUEST_1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Packet is a response packet.
        /// </summary>
        public bool IsResponse
        {
            get
            {
                if (header.sync_1 == SYNC_RESPONSE_1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Packet uses an extended length field.
        /// </summary>
        public bool IsExtendedLength
        {
            get
            {
                if (header.length == LENGTH_EXTENDED)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Device Type
        /// </summary>
        public byte DeviceType
        {
            get
            {
                // Valid for response frames only: the device type is the byte just before the
                // response payload, at index 7 or 10.
                if (IsExtendedLength)
                    return packetBuffer[PROTOCOL_PRO4_EXTENDED_LENGTH_RESPONSE_DATA_PAYLOAD_START_INDEX - 1];
                else
                    return packetBuffer[PROTOCOL_PRO4_RESPONSE_DATA_PAYLOAD_START_INDEX - 1];
            }
        }

        /// <summary>
        /// Check the RESPONSE_TYPE_FLAG of the flags attribute.
        /// </summary>
        public bool IsDeviceSpecific
        {
            get
            {
                // A clear bit 7 requests the device-specific reply named by the flags (see
                // PredefinedPacketTypes).
                if ((header.flags & RESPONSE_TYPE_FLAG) == 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Parse the ResponseLength of the flags attribute.
        /// </summary>
        public int ResponseLength 
        {
            get
            {
                // Returns -1 for device-specific requests. Otherwise the low seven bits give the
                // requested length, for example 0x90 gives 16.
                if ((header.flags & RESPONSE_TYPE_FLAG) == 0)
                    return -1;
                return header.flags & RESPONSE_LENGTH_MASK;
            }
        }

        /// <summary>
        /// Id packet is a multicast packet
        /// </summary>
        public bool IsMulticast
        {
            get
            {
                // Any id with bit 7 set counts, so the broadcast id 0xFF also reports as
                // multicast.
                if ((header.id & ID_MULTICAST_FLAG) == ID_MULTICAST_FLAG)
                    return true;
                return false;
            }
        }

        public bool IsBroadcast
        {
            get
            {
                if (header.id == ID_BROADCAST)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// A copy of the payload bytes. For responses it starts after the device type byte and
        /// takes length − 1 bytes, because the length counts that byte. For example, response
        /// length 5 yields 4 bytes from index 8.
        /// </summary>
        public byte[] payload
        {
            get
            {
                int payloadStartIndex;
                int payloadLength;
                if (IsExtendedLength)
                {
                    if (IsRequest)
                    {
                        payloadStartIndex = (int)PROTOCOL_PRO4_EXTENDED_LENGTH_REQUEST_DATA_PAYLOAD_START_INDEX;
                    }
                    else
                    {
                        payloadStartIndex = (int)PROTOCOL_PRO4_EXTENDED_LENGTH_RESPONSE_DATA_PAYLOAD_START_INDEX;
                    }
                    payloadLength = header.extended_length;
                }
                else
                {
                    if (IsRequest)
                    {
                        payloadStartIndex = (int)PROTOCOL_PRO4_REQUEST_DATA_PAYLOAD_START_INDEX;
                    }
                    else
                    {
                        payloadStartIndex = (int)PROTOCOL_PRO4_RESPONSE_DATA_PAYLOAD_START_INDEX;
                    }
                    payloadLength = header.length;
                }
                if (IsResponse)
                    return packetBuffer.Skip(payloadStartIndex).Take(payloadLength - 1).ToArray();
                else
                    return packetBuffer.Skip(payloadStartIndex).Take(payloadLength).ToArray();
            }
        }

    }
}
