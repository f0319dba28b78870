/*
 * Implements the host side of a bootloader handshake as a state machine fed one received byte at a
 * time. parse may write replies to the port and returns the new state; the caller acts on it and
 * sends a page through SendPage each time PROGRAM_FLASH_OK comes back. A "$ID:" greeting leads
 * straight to waiting for the device's '>'. A "$VRBL:" greeting is followed by 32 data bytes
 * holding the device serial number and, after '>', by a serial-number check the device must answer
 * with '*'. Five boot-data bytes follow, after which the host sends '>' and waits for '!'.
 */
using System;
using System.Linq;
using System.Text;

namespace evviVex
{
    class ModifiedMegaLoadProtocol
    {
        /// <summary>
        /// Length of the data block after "$VRBL:", and also the page size reported for code 'Q'.
        /// </summary>
        private const int BOOTLOADER_DATA_SIZE = 32;
        /// <summary>
        /// The serial number sits in bytes 4 to 19 of that block.
        /// </summary>
        private const int BOOTLOADER_SN_ADDR = 4;
        private const int BOOTLOADER_SN_SIZE = 16;


        /// <summary>
        /// Single command bytes; START is both awaited from the device before the boot data and
        /// sent by the host after them.
        /// </summary>
        public struct Commands
        {
            public const byte ID_START = (byte)'$';
            public const byte SN_VERIFY_PASS = (byte)'*';
            public const byte START = (byte)'>';
            public const byte START_RESPONSE = (byte)'<';
            public const byte OK = (byte)'!';
            public const byte ERR = (byte)'@';
            public const byte EEPROM_START = (byte)'(';
            public const byte LOCK_START = (byte)'%';
        }

        /// <summary>
        /// Filled from the five boot-data bytes; codes the lookups below don't know decode to 0.
        /// </summary>
        public struct BootData
        {
            public int PageSize;
            public char DeviceID;
            public int FlashSize;
            public int BootSize;
            public int EEPromSize;
        }

        /// <summary>
        /// Bytes sent for the serial check, padded with zeros or cut to 16; null sends 16 zeros.
        /// </summary>
        public byte[] SerialNumberString;

        public enum ProtocolState
        {
            IDLE,
            GET_ID,
            GET_BOOTLOADER_DATA,

            DETECTED,
            TX_SERIAL_PORT_VERIFY,
            RX_BOOTDATA_PAGESIZE,
            RX_BOOTDATA_DEVICEID,
            RX_BOOTDATA_FLASHSIZE,
            RX_BOOTDATA_BOOTSIZE,
            RX_BOOTDATA_EEPROMSIZE,
            WAIT_FOR_PROGRAM_READY,
            PROGRAM_FLASH_OK,
            PROGRAM_FLASH_ERR,
            PROGRAM_FLASH_DONE,

            SERIAL_VERIFY_ERROR
        }

        private ProtocolState state = ProtocolState.IDLE;

        public BootData bootData;

        /// <summary>
        /// The receive buffer is sized for the longer greeting; the shorter "$ID:" match is tested
        /// once 4 bytes are in.
        /// </summary>
        private char[] BOOTLOADER_ID_ORIG = new char[] { '$', 'I', 'D', ':' };
        private char[] BOOTLOADER_ID = new char[] { '$', 'V', 'R', 'B', 'L', ':' };
        char[] BootLoader_ID;

        byte[] BootLoader_DATA;
        /// <summary>
        /// 0 after "$ID:" and 1 after "$VRBL:"; this decides whether the serial check runs.
        /// </summary>
        int BootLoader_ID_Version;
        int BootLoader_ID_Index;
        int BootLoader_DATA_Index;


        public static int PageSize( char code_pageSize )
        {
            switch (code_pageSize)
            {
                case 'Q': return BOOTLOADER_DATA_SIZE;    //dummy value for bootloader detector, not really 32 bytes.  Bootloader serial number access
                case 'R': return 64;
                case 'S': return 128;
                case 'T': return 256;
                case 'V': return 512;
            }

            return 0;
        }

        public static int FlashSize( char code_flashSize )
        {
            switch (code_flashSize)
            {
                case 'g': return 1024;
                case 'h': return 2048;
                case 'i': return 4096;
                case 'l': return 8192;
                case 'm': return 16384;
                case 'n': return 32768;
                case 'o': return 65536;
                case 'p': return 131072;
                case 'q': return 262144;
                case 'r': return 40960;
            }

            return 0;
        }

        public static int BootSize(char code_bootSize)
        {
            switch (code_bootSize)
            {
                case 'a': return 128;
                case 'b': return 256;
                case 'c': return 512;
                case 'd': return 1024;
                case 'e': return 2048;
                case 'f': return 4096;
            }
            return 0;
            
        }
        public static int EEPromSize(char code_eepromSize)
        {
            switch (code_eepromSize)
            {
                case '.': return 64;
                case '/': return 128;
                case '0': return 256;
                case '1': return 512;
                case '2': return 1024;
                case '3': return 2048;
                case '4': return 4096;
            }

            return 0;
        }
        /// <summary>
        /// 16 bytes, matching the serial-number size; the driver stores this very array for "ANY"
        /// and reports "ANY" back when every byte equals this value.
        /// </summary>
        public byte[] BROADCAST_SN_STR = new byte[] {0xAB, 0xAB, 0xAB, 0xAB,
                                                       0xAB, 0xAB, 0xAB, 0xAB,
                                                       0xAB, 0xAB, 0xAB, 0xAB,
                                                       0xAB, 0xAB, 0xAB, 0xAB};

        /// <summary>
        /// Leaves BootLoader_DATA and bootData untouched, so DetectedSerialNumber still reports the
        /// last device after a reset.
        /// </summary>
        public void Reset()
        {
            // IDLE waits for a fresh '$', so the whole handshake has to repeat.
            state = ProtocolState.IDLE;
            BootLoader_ID_Version = 0;  //1 after got VRBL
        }

        void SendSerialNumber(CommPort port)
        {
            byte[] buf = new byte[BOOTLOADER_SN_SIZE];

            if (SerialNumberString != null)
            {
                int sn_len = Math.Min(SerialNumberString.Length, BOOTLOADER_SN_SIZE);
                for (int i = 0; i < sn_len; i++)
                    buf[i] = SerialNumberString[i];
            }

            // Always exactly 16 bytes, written one at a time.
            for (int i = 0; i < BOOTLOADER_SN_SIZE; i++)
                port.Write(buf[i]);
        }

        public string DetectedSerialNumber
        {
            get
            {
                // Returns "N/A" before any greeting; after "$ID:" the block stays all zero and the
                // result is an empty string.
                if (BootLoader_DATA == null)
                    return "N/A";

                string tmp = Encoding.ASCII.GetString(BootLoader_DATA, BOOTLOADER_SN_ADDR, BOOTLOADER_SN_SIZE);
                // NULs are stripped at both ends of the 16 characters.
                return tmp.Trim(new char[]{'\0'});
            }
        }


        public ProtocolState parse(byte b, CommPort port)
        {
            // Debug trace of each byte with the state before and after parsing.
            System.Console.WriteLine("US: " + b.ToString("x") + "  " + state.ToString());
            // PROGRAM_FLASH_DONE has no case, so bytes after the done marker change nothing until
            // Reset.
            switch(state)
            {
                case (ProtocolState.IDLE):
                // The two error states behave like IDLE, so a new '$' can restart detection
                // without a Reset.
                case (ProtocolState.PROGRAM_FLASH_ERR):
                case (ProtocolState.SERIAL_VERIFY_ERROR):
                    {
                        if (b == Commands.ID_START)
                        {
                            state = ProtocolState.GET_ID;
                            BootLoader_ID_Index = 0;
                            BootLoader_ID = new char[BOOTLOADER_ID.Length];
                            BootLoader_ID[BootLoader_ID_Index++] = (char)b;
                        }
                    }
                    break;
                case (ProtocolState.GET_ID):
                    {
                        BootLoader_ID[BootLoader_ID_Index++] = (char)b;

                        // "$VRBL:" does not match "$ID:" at 4 bytes, so it falls through and is
                        // checked in full at 6 bytes; any other 6-byte start returns to IDLE.
                        if (BootLoader_ID_Index == BOOTLOADER_ID_ORIG.Count())
                        {
                            if (BootLoader_ID.Take(BOOTLOADER_ID_ORIG.Count()).SequenceEqual(BOOTLOADER_ID_ORIG))
                            {
                                state = ProtocolState.DETECTED;
                                BootLoader_ID_Version = 0;
                                BootLoader_DATA_Index = 0;
                                // A "$ID:" device sends no data block, so this buffer stays zero.
                                BootLoader_DATA = new byte[BOOTLOADER_DATA_SIZE];
                            }
                        }
                        else if (BootLoader_ID_Index == BOOTLOADER_ID.Count())
                        {
                            if (BootLoader_ID.SequenceEqual(BOOTLOADER_ID))
                            {
                                state = ProtocolState.GET_BOOTLOADER_DATA;
                                BootLoader_ID_Version = 1;
                                BootLoader_DATA_Index = 0;
                                BootLoader_DATA = new byte[BOOTLOADER_DATA_SIZE];
                            }
                            else
                            {
                                //not supported
                                state = ProtocolState.IDLE;
                            }
                        }
                    }
                    break;
                case (ProtocolState.GET_BOOTLOADER_DATA):
                    {
                        BootLoader_DATA[BootLoader_DATA_Index++] = b;
                        if (BootLoader_DATA_Index >= BOOTLOADER_DATA_SIZE)
                            state = ProtocolState.DETECTED;
                    }
                    break;
                case (ProtocolState.DETECTED):
                    {
                        // Other bytes are ignored while waiting for the device's '>'.
                        if (b == Commands.START)
                        {
                            port.Write(Commands.START_RESPONSE);

                            if (BootLoader_ID_Version >= 1)
                            {
                                state = ProtocolState.TX_SERIAL_PORT_VERIFY;
                                // The state is switched before the 16 bytes go out, so the next
                                // byte received is judged as the verify answer.
                                SendSerialNumber(port);
                            }
                            else
                            {
                                state = ProtocolState.RX_BOOTDATA_PAGESIZE;
                            }
                        }
                    }
                    break;
                case (ProtocolState.TX_SERIAL_PORT_VERIFY):
                    {
                        // Any byte other than '*' fails the check.
                        if (b == Commands.SN_VERIFY_PASS)
                            state = ProtocolState.RX_BOOTDATA_PAGESIZE;
                        else
                            state = ProtocolState.SERIAL_VERIFY_ERROR;
                    }
                    break;

                case (ProtocolState.RX_BOOTDATA_PAGESIZE):
                    {
                        bootData.PageSize = PageSize((char)b);
                        // state + 1 relies on the enum order PAGESIZE, DEVICEID, FLASHSIZE,
                        // BOOTSIZE, EEPROMSIZE, WAIT_FOR_PROGRAM_READY.
                        state = state + 1;
                    }
                    break;

                case (ProtocolState.RX_BOOTDATA_DEVICEID):
                    {
                        bootData.DeviceID = (char)b;
                        state = state + 1;
                    }
                    break;

                case (ProtocolState.RX_BOOTDATA_FLASHSIZE):
                    {
                        bootData.FlashSize = FlashSize((char)b);
                        state = state + 1;
                    }
                    break;

                case (ProtocolState.RX_BOOTDATA_BOOTSIZE):
                    {
                        bootData.BootSize = BootSize((char)b);
                        state = state + 1;
                    }
                    break;

                case (ProtocolState.RX_BOOTDATA_EEPROMSIZE):
                    {
                        bootData.EEPromSize = EEPromSize((char)b);
                        System.Console.WriteLine("Start");
                        // After the last boot-data byte the host sends '>', then waits in
                        // WAIT_FOR_PROGRAM_READY for the device's first '!'.
                        port.Write(Commands.START);
                        state = state + 1;
                    }
                    break;
                case (ProtocolState.WAIT_FOR_PROGRAM_READY):
                case (ProtocolState.PROGRAM_FLASH_OK):
                    {
                        // '!' asks for the next page; any other byte is treated as an error.
                        if (b == Commands.OK)
                            state = ProtocolState.PROGRAM_FLASH_OK;
                        else
                            state = ProtocolState.PROGRAM_FLASH_ERR;
                    }
                    break;
            }


            System.Console.WriteLine("UE: " + b.ToString("x") + "  " + state.ToString());
            return state;
        }

        /// <summary>
        /// Frame: page number high byte, page number low byte, PageSize data bytes, then an 8-bit
        /// sum of those bytes that wraps on overflow. fileMapBuffer holds the image from address
        /// fileMapStart on. Bytes past the end of the buffer are sent as
        /// 0. The remainder of address / PageSize is dropped, so address is expected to be
        /// page-aligned. Example: address 0x1000 with 128-byte pages is page 32, sent as 0x00,
        /// 0x20. Returns the number of bytes to advance.
        /// </summary>
        public int SendPage(int address, byte[] fileMapBuffer, int fileMapStart, CommPort port)
        {
            int pageNum = address/bootData.PageSize;
            port.Write((byte)((pageNum>>8)&0xFF));
            port.Write((byte)((pageNum>>0)&0xFF));

            byte checksum = 0;
            byte[] buf = new byte[bootData.PageSize];
            for (int i = 0; i < bootData.PageSize; i++)
            {
                byte tmp;
                if ((address-fileMapStart+i) >= fileMapBuffer.Length)
                    tmp = 0;
                else
                    tmp = fileMapBuffer[address - fileMapStart + i];

                checksum += tmp;
                buf[i] = tmp;
            }
            port.Write(buf);
            port.Write(checksum);

            // The full page size is returned even when the tail was zero-padded, so the caller's
            // address can pass the image end.
            return bootData.PageSize;
        }


        public void SendProgramFlashDone(CommPort port)
        {
            // Two 0xFF bytes go where a page frame's page number would be.
            port.Write((byte)0xFF);
            port.Write((byte)0xFF);
            state = ProtocolState.PROGRAM_FLASH_DONE;
        }

    }
}
