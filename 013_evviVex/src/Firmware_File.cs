/*
 * Loads an Intel HEX file into one contiguous byte array. Open parses every line with HexFileLine,
 * keeps only data records while tracking the lowest start and the highest end address, then copies
 * each record to its address minus addressStart. Any read, parse or checksum exception makes Open
 * return false. Other record types, address records included, are checked but not otherwise used.
 */
using System;
using System.Collections.Generic;
using System.IO;



namespace evviVex
{
    class Firmware_File
    {
        #region Data
        public byte[] buffer;
        public string fileName;
        /// <summary>
        /// addressStart is inclusive and addressEnd exclusive. For records of 16 bytes at 0x100 and
        /// 8 bytes at 0x120, the start is 0x100, the end is 0x128 and the buffer holds 40 bytes,
        /// with 0x110 to 0x11F left zero.
        /// </summary>
        public Int32 addressStart, addressEnd;
        #endregion

        public bool Open(string filename)
        {
            try
            {
                // http://en.wikipedia.org/wiki/Intel_HEX
                fileName = filename;
                List<HexFileLine> hexFileLines = new List<HexFileLine>();
                // Starting at the opposite extremes lets the first data record set both bounds.
                addressEnd = int.MinValue;
                addressStart = int.MaxValue;

                StreamReader f = new StreamReader(fileName);
                string line;
                while ((line = f.ReadLine()) != null)
                {
                    HexFileLine hfl = new HexFileLine();
                    hfl.Parse(line);
                    if (hfl.recordType == (int)HexFileLine.RecordType.Data)
                    {
                        hexFileLines.Add(hfl);
                        if (hfl.address < addressStart) addressStart = hfl.address;
                        int end = hfl.address + hfl.byteCount;
                        if (end > addressEnd) addressEnd = end;
                    }
                }
                f.Close();
                buffer = new byte[addressEnd - addressStart];
                foreach (HexFileLine l in hexFileLines)
                {
                    // Records are copied in file order, so where two records overlap the later one
                    // wins.
                    int i = l.address - addressStart;
                    foreach (byte b in l.data)
                        buffer[i++] = b;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private class HexFileLine
        {
            #region Data
            public byte byteCount;
            public Int32 address;
            public byte recordType;
            public byte[] data;
            public byte chksum;
            #endregion
            #region Types
            /// <summary>
            /// The record-type codes 0 to 5 of the Intel HEX format, in that order.
            /// </summary>
            public enum RecordType : int
            {
                Data=0,
                EOF,
                ExtSegAddr,
                StartSegAddr,
                ExtLinearAddr,
                StartLinearAddr
            }
            #endregion
            /// <summary>
            /// Reads fixed columns: count at 1-2, address at 3-6, type at 7-8, data from 9, and
            /// checksum in the last two characters. Short lines throw, and so does a record whose
            /// bytes, checksum included, do not sum to zero in their low eight bits.
            /// </summary>
            public void Parse(string line)
            {
                // Character 0, the record mark, is skipped.
                byteCount = System.Convert.ToByte(line.Substring(1, 2), 16);
                address = System.Convert.ToInt32(line.Substring(3, 4), 16);
                recordType = System.Convert.ToByte(line.Substring(7, 2), 16);
                data = new byte[byteCount];
                for (int i = 0; i < byteCount; i++)
                {
                    string hex = line.Substring(9 + 2 * i, 2);
                    data[i] = System.Convert.ToByte(hex, 16);
                }
                chksum = System.Convert.ToByte(line.Substring(line.Length - 2, 2), 16);
                // The checksum covers bytes, so the 16-bit address counts as its two bytes: 0x1234
                // adds 0x12 + 0x34.
                int sum = byteCount + (address >> 8) + (address & 0xFF) + recordType + chksum;
                foreach (byte b in data)
                    sum += b;
                if ((sum & 0xFF) != 0)
                    throw new FormatException("Checksum mismatch");
            }
        }
    }
}
