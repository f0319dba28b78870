/*
 * Emulates a KCF Smart Tether on a raw serial link. Incoming bytes are gathered into short
 * commands that start with 0xFF or 0x01. The second byte of a command selects its length and the
 * reply. Replies are built from the ROV's navigation yaw and depth, from geomagnetic reference
 * bytes that earlier 'u' and 'v' commands stored, or from a fixed ACK, and each reply goes to Rx.
 * Bytes that are not part of a command are passed on through Write. The nested command classes
 * build each reply frame: a 0x80 surface id, the command code, data bytes and a trailing checksum.
 */
using System;
using System.Xml.Serialization;

namespace SolviVia.Communication
{
    [XmlRoot("InterfaceAdapter_KCF_SmartTether")]
    [Serializable]
    public class InterfaceAdapter_KCF_SmartTether : Protocol_PRO4_InterfaceAdapter
    {
        [XmlIgnore]
        public ROV ROV { get; set; }

        /// <summary>
        /// Longest command accepted: two header bytes plus seven data bytes ('r', 'u' and 'v').
        /// InCommand is sized to it, and the reset test at the end of the receive loop keeps
        /// InCommandIndex below it.
        /// </summary>
        const int MAX_KCF_COMMAND_LEN = 9;
        int InCommandIndex = 0;
        byte[] InCommand = new byte[MAX_KCF_COMMAND_LEN];
        /// <summary>
        /// Expected length of the command being collected. It stays at 2 until the second byte
        /// arrives and picks the real length.
        /// </summary>
        int InCommandLen = 2;

        Protocol_KCF_SmartTether_Unified_Response _Response = new Protocol_KCF_SmartTether_Unified_Response();
        Protocol_KCF_SmartTether_Unified_Response Response
        {
            get { return _Response; }
        }

        Protocol_KCF_SmartTether_Geomag_Response GeoResponse = new Protocol_KCF_SmartTether_Geomag_Response();

        public InterfaceAdapter_KCF_SmartTether()
            : base()
        {
            // The DeviceName, ExpectedResponseLength, UsesRawComms and HostInitiatedComms
            // overrides below return constants and discard assigned values, so the matching
            // assignments here do not change what those getters report.
            CommsTimeout = 100;
            UsesRawComms = true;
            DeviceType = 0x00;
            NetworkID = 0x00;
            BaudRate = 115200;
            MaxLength_input = 1024;
            MaxLength_output = 1024;
            MaxTxCount = 127;
            ExpectedResponseLength = 13;
            MaxRxCount = 0;

            ImmediateOutput = true;
            HostInitiatedComms = true;
            PortName = new CommPortName();
            PortName.SimpleName = "COM15";
        }

        public override string DeviceName
        {
            get
            {
                return ("KCF Smart Tether");
            }
            set
            {

            }
        }

        public override uint ExpectedResponseLength
        {
            get 
            { 
                return 13; 
            }
            set
            { }
        }

        public override bool UsesRawComms
        {
            get { return true; }
            set { }
        }

        public override bool HostInitiatedComms
        {
            get { return true; }
            set { }
        }

        /// <summary>
        /// Handles each received byte separately, so a command split across several reads is
        /// rebuilt from the index and length kept in fields between calls.
        /// </summary>
        public override void Port_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg)
        {
            foreach (var b in dataArg.buffer)
            {

                // InCommandIndex is always reset by the time it reaches MAX_KCF_COMMAND_LEN, so
                // this write stays inside the 9-byte buffer.
                InCommand[InCommandIndex++] = b;
                if (InCommandIndex == 2)
                {
                    // The command code is the second byte. 'r', 'u' and 'v' carry seven data bytes
                    // (9 in total), and every other code is 2 bytes long.
                    switch ((char)InCommand[1])
                    {
                        case 'I':
                            InCommandLen = 2;
                            break;
                        case 'E':
                            InCommandLen = 2;
                            break;
                        case 'N':
                            InCommandLen = 2;
                            break;
                        case 'r':
                            InCommandLen = 9;
                            break;
                        case 'u':
                            InCommandLen = 9;
                            break;
                        case 'v':
                            InCommandLen = 9;
                            break;
                        case 'z':
                            InCommandLen = 2;
                            break;
                        default:
                            InCommandLen = 2;
                            break;
                    }
                }
                // Only a first byte of 0xFF or 0x01 marks a tether command. Any other byte is
                // forwarded through Write in the else branch.
                if ((InCommand[0] == 0xFF) || (InCommand[0] == 1))
                {
                    if (InCommandIndex == InCommandLen)
                    {
                        switch ((char)InCommand[1])
                        {
                            case 'I':
                                // Copies the current yaw and depth into the shared response object
                                // just before it is serialised, so each 'I' reply carries fresh
                                // values.
                                Response.heading = ROV.navigation.Yaw;
                                Response.depth = ROV.navigation.Depth;
                                Rx(Response.Command);
                                break;
                            case 'N':
                                Rx(new Protocol_KCF_SmartTether_MaskedPressure_Response().Command);
                                break;
                            case 'E':
                                Rx(GeoResponse.Command);
                                // The 'E' reply sends the stored reference once and then swaps in
                                // a new zeroed array, so a second 'E' with no new 'u'/'v' data
                                // sends nine zero bytes.
                                GeoResponse.ClearRef();
                                break;
                            case 'u':
                                // 'u' fills the first six reference bytes from data bytes 2..7,
                                // and 'v' fills the last three from bytes 2..4. Together they make
                                // up the nine bytes the 'E' reply sends.
                                for (int i = 0; i < 6; i++)
                                    GeoResponse.ref_vec[i] = InCommand[2 + i];
                                Rx(Protocol_KCF_SmartTether_Command.Reply_ACK);
                                break;
                            case 'v':
                                for (int i = 0; i < 3; i++)
                                    GeoResponse.ref_vec[6 + i] = InCommand[2 + i];
                                Rx(Protocol_KCF_SmartTether_Command.Reply_ACK);
                                break;
                            case 'r':
                                Rx(Protocol_KCF_SmartTether_Command.Reply_ACK);
                                break;
                            case 'z':
                                Rx(Protocol_KCF_SmartTether_Command.Reply_ACK);
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // A byte that does not start a command (first byte neither 0xFF nor 0x01) is
                    // forwarded unchanged.
                    Write(b);
                }
                // Restarts collection when the first byte is printable (above 32, not 0xFF) or the
                // command is complete or at its maximum. For example, a stray 'A' resets after
                // every byte, so each one is forwarded at once. After the 9 bytes of a 'u'
                // command, index 9 equals InCommandLen and collection resets.
                if ((InCommand[0] > 32 && InCommand[0] != 255) || ((InCommandIndex == InCommandLen) || (InCommandIndex == MAX_KCF_COMMAND_LEN)))
                {
                    InCommandIndex = 0;
                    InCommandLen = 2;
                }
            }

        }

        class Protocol_KCF_SmartTether_Command
        {
            /// <summary>
            /// Two-byte acknowledgement: the surface id followed by 0x01, sent unchanged with no
            /// checksum.
            /// </summary>
            public static byte[] Reply_ACK = new byte[] 
            {
                 SurfaceId, 
                 (byte)0x01
            };
            public static byte[] Reply_FAIL = new byte[] 
            { 
                SurfaceId, 
                (byte)0x00 
            };

            public virtual byte[] Command { get { return null; } }
            public virtual int Length { get { return 0; } }
            public virtual byte CommandCode { get { return 0; } }
            public static byte SurfaceId { get { return (byte)0x80; } }
            /// <summary>
            /// Stores in the last byte the two's complement of the sum of all other bytes, so the
            /// whole frame sums to 0 modulo 256. Example: 0x80, 0x4E, 0x01, 0x01 sum to 0xD0, so
            /// the checksum is 0x30 and 0xD0 + 0x30 = 0x100.
            /// </summary>
            public void CalcChecksum(byte[] buf)
            {
                byte Checksum = 0;
                for (int i = 0; i < (buf.Length - 1); i++)
                {
                    // Negating and adding each byte is the same as subtracting it. The byte
                    // arithmetic wraps modulo 256.
                    Checksum += (byte)(-(buf[i]));
                }
                buf[buf.Length - 1] = Checksum;
            }
        }
        /// <summary>
        /// The 13-byte 'I' reply: heading as two signed 16-bit big-endian words (bytes 2–5), two
        /// zero bytes, depth in tenths as a 16-bit big-endian word (bytes 8–9), two zero bytes,
        /// then the checksum.
        /// </summary>
        class Protocol_KCF_SmartTether_Unified_Response : Protocol_KCF_SmartTether_Command
        {
            public override byte CommandCode { get { return (byte)'I'; } }
            public override int Length { get { return 13; } }
            public override byte[] Command
            {
                get
                {
                    byte[] buf = new byte[Length];
                    int val;

                    buf[0] = Protocol_KCF_SmartTether_Command.SurfaceId;
                    buf[1] = CommandCode;

                    double DEG2RAD = (2.0 * System.Math.PI / 360.0);
                    double UNIT = 32767.0;
                    double heading1 = heading;
                    // Shifts the heading by -90 degrees before the trigonometry. Example: heading
                    // 90 gives 0 degrees, so angSin = 32767 (0x7FFF) and angCos = 0.
                    heading1 -= 90;
                    // angSin receives the scaled cosine and angCos the scaled sine. Both range
                    // over ±32767.
                    short angSin = (short)(UNIT * System.Math.Cos(DEG2RAD * heading1));
                    short angCos = (short)(UNIT * System.Math.Sin(DEG2RAD * heading1));
                    // A zero cosine word is sent as 1. Example: heading 0 gives -90 degrees, where
                    // the cosine truncates to 0, so 1 is sent, while angCos = -32767 (0x8001).
                    if (angSin == 0)
                        angSin = 1;

                    // vehicle to surface
                    buf[2] = (byte)((angCos >> 8) & (0xFF));
                    buf[3] = (byte)((angCos >> 0) & (0xFF));
                    // surface to vehicle
                    buf[4] = (byte)((angSin >> 8) & (0xFF));
                    buf[5] = (byte)((angSin >> 0) & (0xFF));

                    // to vehicle
                    buf[6] = 0;
                    buf[7] = 0;

                    // to surface
                    val = (int)(depth * 10.0);
                    buf[8] = (byte)((val >> 8) & (0xFF));
                    buf[9] = (byte)((val >> 0) & (0xFF));

                    // to vehicle
                    val = (0);
                    buf[10] = (byte)((val >> 8) & (0xFF));
                    buf[11] = (byte)((val >> 0) & (0xFF));

                    CalcChecksum(buf);
                    return buf;
                }
            }
            public double heading;
            public double depth;
        }
        class Protocol_KCF_SmartTether_Geomag_Response : Protocol_KCF_SmartTether_Command
        {
            /// <summary>
            /// Replaces the array instead of zeroing it in place. The new array is the same
            /// nine-byte size.
            /// </summary>
            public void ClearRef()
            {
                ref_vec = new byte[9];
            }
            public byte[] ref_vec = new byte[9];
            public override byte CommandCode { get { return (byte)'E'; } }
            /// <summary>
            /// 2 header bytes + 9 reference bytes + 1 checksum.
            /// </summary>
            public override int Length { get { return 12; } }
            public override byte[] Command
            {
                get
                {
                    var rc = new byte[Length];
                    rc[0] = Protocol_KCF_SmartTether_Command.SurfaceId;
                    rc[1] = CommandCode;
                    rc[2] = ref_vec[0];
                    rc[3] = ref_vec[1];
                    rc[4] = ref_vec[2];
                    rc[5] = ref_vec[3];
                    rc[6] = ref_vec[4];
                    rc[7] = ref_vec[5];
                    rc[8] = ref_vec[6];
                    rc[9] = ref_vec[7];
                    rc[10] = ref_vec[8];
                    CalcChecksum(rc);
                    return rc;
                }
            }
        }
        class Protocol_KCF_SmartTether_MaskedPressure_Response : Protocol_KCF_SmartTether_Command
        {
            public override byte CommandCode { get { return (byte)'N'; } }
            public override int Length { get { return 5; } }
            /// <summary>
            /// Fixed 5-byte reply: 0x80, 'N', 0x01, 0x01, and the checksum 0x30 from the worked
            /// example above.
            /// </summary>
            public override byte[] Command
            {
                get
                {
                    var buf = new byte[Length];
                    buf[0] = Protocol_KCF_SmartTether_Command.SurfaceId;
                    buf[1] = CommandCode;
                    buf[2] = (byte)1;
                    buf[3] = (byte)1;
                    CalcChecksum(buf);
                    return buf;
                }
            }
        }
    }
}
