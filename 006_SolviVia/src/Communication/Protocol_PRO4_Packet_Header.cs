/*
 * Holds the fields of a PRO4 packet header as public values. It has no parsing or packing logic of
 * its own.
 */
using System.Security.Cryptography;

namespace SolviVia.Communication
{
    public struct Protocol_PRO4_Packet_Header
    {
        public byte sync_1;
        public byte sync_2;
        public byte id;
        public byte flags;
        public byte address;
        public byte length;
        public byte checksum;
        public int extended_length;
        public int extended_length_checksum;
    }
}
