/****************************************************************************
   FILENAME:    Protocol_VISCA.cs
   DESCRIPTION:
   This class supports the VISCA camera command protocol.
****************************************************************************/
using SolviVia;
using System;
using System.Text;
using System.Management;

namespace SolviVia
{
    /// <summary>
    /// Builds VISCA camera command and inquiry packets.
    /// </summary>
    public class Protocol_VISCA
    {
        public const byte CONTROL_ID = 0x00;
        public const byte DEFAULT_ID = 0x81; // Default ID
        public const byte BROADCAST_ID = 0x88; // Broadcast ID
        public const byte TERMINATOR = 0xFF; // Message Terminator

        public const byte ACK_ID = 0x90;     // first two nibbles of message for an ACK or Complete message

        // error messages returned via ACK message q socket number
        public const byte ACK = 0x41;
        public const byte COMPLETE = 0x51;
        public const byte ERR_MSG_LENGTH = 0x01;
        public const byte ERR_SYNTAX = 0x02;
        public const byte ERR_CMD_BUF_FULL = 0x03;
        public const byte ERR_CMD_CANCELLED = 0x04;
        public const byte ERR_NO_SOCKET = 0x05;
        public const byte ERR_CMD_NOT_EXECUTABLE = 0x41;
        public const int CAM_Memory_CUSTOM = 127;

        public class QQ
        {
            public const byte COMMAND = 0x01;
            public const byte INQUIRY = 0x09;
        }

        public class RR
        {
            public const byte INTERFACE = 0x00; // for command: address set, interface clear
            public const byte CAMERA_1 = 0x04;
            public const byte PAN_TILT = 0x00; // for command
            public const byte CAMERA_2 = 0x07;
        }



        /// <summary>
        /// build and return an 8 bit int of an ID
        /// </summary>
        /// <param name="sender">Who am I?</param>
        /// <param name="destination">Who am I talking to?</param>
        /// <returns>8 bit ID ready for serial message</returns>
        public byte Build_ID(Byte sender, Byte destination)
        {
            // The top bit is always set. Bits 4-5 carry sender & 3 and bits 0-1 carry (destination
            // + 1) & 3, so only two bits of each input survive. For sender 0 and destination 0 the
            // result is 0x81, which matches DEFAULT_ID. Destination 3 wraps to 0 because of the
            // mask.
            return (byte)(0x80 | ((sender & 0x3) << 4) | ((destination + 1) & 0x3));
        }

        /// <summary>
        /// Build the ack reply id
        /// </summary>
        /// <param name="camera_number"></param>
        /// <returns></returns>
        public byte Build_ACK_ID(byte camera_number)
        {
            // The reply header is the camera's address plus 8 in the high nibble: camera 1 gives 0x90.
            return (byte)((camera_number + 8) << 4);
        }

        /// <summary>
        /// acknowledge a new IF Clear message
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public byte Build_ACK(byte socket)
        {
            // The socket number goes in the low nibble of 0x40. For socket 1 the result is 0x41,
            // the ACK constant. A socket above 0x0F would spill into the high nibble.
            return (byte)(0x40 | socket);
        }

        /// <summary>
        /// When command has been completed. It is not yet fully certain what constitutes completed. This may be command dependent
        /// so don’t rely on completed messages.
        /// </summary>
        /// <param name="socket"></param>
        /// <returns></returns>
        public byte Build_COMPLETE(byte socket)
        {
            // Socket 1 gives 0x51, the COMPLETE constant. The socket must fit in the low nibble.
            return (byte)(0x50 | socket);
        }



        /// <summary>
        ///     Cancel the execution of a command. The cancel command may not always succeed; whether or not it succeeds is shown
        ///     in the command complete message.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="socket"></param>
        /// <returns></returns>
        public static byte[] CMD_CANCEL(byte camera_ID, byte socket)
        {
            // A cancel packet is the address, then 0x20 OR'd with the socket, then the terminator.
            // For socket 1 the middle byte is 0x21.
            return new byte[] { camera_ID, (byte)(0x20 | socket), TERMINATOR };
        }




        /// <summary>
        /// The Address field is a bit field with the positions of attached cameras (including Pan-Tilter ) filled
        /// in from the device closest to the host.
        /// 
        /// if the device is unaware of an network configuration it will respond with 
        /// CMD_Address = new byte[] { 08, 30, 02, 01, TERMINATOR };
        /// One camera on net: 8 30 2 3ff(ext 2) 3ff(ext 3) 3ff(ext 4) 3ff(ext 5) 3ff(ext 6) 3ff(ext 7) ff
        /// </summary>
        public static byte[] CMD_Address { get { return new byte[] { BROADCAST_ID, 0x30, 0x01, TERMINATOR }; } }
        
        /// <summary>
        /// Inquiry-only message sent by executive device, by which a locally attached device systematically will write its camera_ID which will have been loaded first from pin settings on the device.
        /// </summary>
        /// <param name="device_ID"></param>
        /// <returns></returns>
        public static byte[] CMD_NetworkChange(byte device_ID)
        {
            return new byte[] { device_ID, 0x38, TERMINATOR };
        }

        // clear command
        /// <summary>
        /// After power on, this must be sent to interface by executive device such as PC or Monitor.
        /// The buffered commands on all camera-side interfaces will then be cleared.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <returns></returns>
        public static byte[] CMD_IF_Clear(byte camera_ID)
        {
            return new byte[] { camera_ID, 0x01, 0, 1, TERMINATOR };
        }

        /// <summary>
        /// A message in response to inquiry CMD_VersionInq is returned from the all devices.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <returns></returns>
        public static byte[] CMD_VersionInq(byte camera_ID)
        {
            return new byte[] { camera_ID, 0x09, 0, 2, TERMINATOR };
        }




        /// <summary>
        /// Inquiry command
        /// </summary>
        /// <param name="camera_ID">Destination of command</param>
        /// <param name="cmd">Command byte</param>
        /// <returns>serial buffer with set command</returns>
        public static Byte[] INQ_build(Byte camera_ID, Byte cmd)
        {
            // Inquiries use category 0x09 in place of QQ.COMMAND, and they are always five bytes
            // long.
            return new byte[] { camera_ID, QQ.INQUIRY, 0x04, cmd, TERMINATOR };
        }

        /// <summary>
        /// Block Inquiry command
        /// </summary>
        /// <param name="camera_ID">Destination of command</param>
        /// <param name="cmd">Command byte</param>
        /// <returns>serial buffer with set command</returns>
        public static Byte[] INQ_Block_build(Byte camera_ID, Byte cmd)
        {
            // A block inquiry places 0x7E 0x7E in place of the 0x04 category, which makes the
            // packet six bytes long.
            return new byte[] { camera_ID, QQ.INQUIRY, 0x7E, 0x7E, cmd, TERMINATOR };
        }


        public enum BlockInquiryCommand
        {
            LensControl,
            CameraControl,
            Other,
            EnlargementFunction,
            EnlargementFunction2,
        };


        /// <summary>
        /// Generic command builder. Used internally for all command messages.
        /// </summary>
        /// <param name="camera_ID">Destination of command</param>
        /// <param name="payload">Local command specific to device. Incorporated into message.</param>
        /// <returns>serial buffer with command</returns>
        public static Byte[] CMD_build(byte camera_ID, Byte[] payload)
        {
            // The packet is address, category 0x01, 0x04, the payload, then the terminator, so it
            // is always four bytes longer than the payload. An empty payload yields the four-byte
            // packet id 01 04 FF. A null payload throws when its Length is read.
            Byte[] b = new byte[4 + payload.Length];
            b[0] = camera_ID;
            b[1] = QQ.COMMAND;
            b[2] = 0x04;
            int i = 3;
            foreach (Byte m in payload) b[i++] = m;
            // After the loop i equals 3 + payload.Length, which is the last slot, so the
            // terminator is always the final byte.
            b[i] = TERMINATOR;
            return b;
        }




        ///<summary>
        ///Builds an on/off command for the given command code.
        ///</summary>
        public static Byte[] CAM_CMD_ON_OFF(byte camera_ID, byte cmdcode, bool On)
        {
            // On sends 0x02 and off sends 0x03 after the command code, in the same way as
            // CONTROL_ACTION_ON_OFF.ON and OFF.
            if (On) return CMD_build(camera_ID, new Byte[] { cmdcode, 0x02 });
            else return CMD_build(camera_ID, new Byte[] { cmdcode, 0x03 });
        }

        ///<summary>
        ///This command will have the power on effect of turning On when the camera is in a power standby state and the power off effect of the camera standby mode when the camera is in a power on state.
        ///Alternatively, this command can be used to force the camera to terminate a Reset state, as a means to return to On state after holding PowerOff for more than 5s.
        ///</summary>
        public static Byte[] CAM_power(byte camera_ID, bool On) { return CAM_CMD_ON_OFF(camera_ID, 0x00, On); }



        /// <summary>
        /// Values above 0xFF hold the command byte in the high byte and the action in the low byte,
        /// so convertParam splits them into a two-byte payload. For Tele, 0x702 becomes 07 02.
        /// Direct is only the command byte, and its position is sent as four nibbles.
        /// </summary>
        public enum CAM_Zoom_type
        {
            Stop = 0x700 | 0x00, // STOP
            Tele = 0x700 | 0x02,// Tele (Standard)
            Wide = 0x700 | 0x03,// Wide (Standard)
            TeleVariable = 0x700 | 0x20,// Tele (Variable)
            WideVariable = 0x700 | 0x30,// Wide (Variable)
            Direct = 0x47,// Direct

        };

        /// <summary>
        /// Adjust the position of the zoom lens within the optical area.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="zoom_type"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public static byte[] CAM_Zoom(byte camera_ID, CAM_Zoom_type zoom_type, ushort variable = 0)
        {
            Byte[] item;

            // Direct needs a five-byte payload, the command byte plus four nibbles. Every other
            // type uses the two-byte split from the enum value.
            if (zoom_type != CAM_Zoom_type.Direct)
            {
                item = convertParam((ushort)zoom_type);
                if(zoom_type == CAM_Zoom_type.TeleVariable || zoom_type == CAM_Zoom_type.WideVariable)
                {
                    // The speed (0 to 7) is OR'd into the low nibble. For TeleVariable (0x20)
                    // with variable 5 the action byte becomes 0x25.
                    item[1] |= (byte)(variable & 7);
                }
            }
            else
            {
                // item[0] is the command byte 0x47. convertParam then fills item[1..4] with the
                // nibbles of variable, so 0x1234 becomes 47 01 02 03 04.
                item = new Byte[5]; // Listing 3.21
                item[0] = (byte)zoom_type;
                convertParam(item, variable);
            }

            return CMD_build(camera_ID, item);
        }



        /// <summary>
        /// Combine and Separate use 0x36 as their high byte, not 0x06, so they are sent as 36 00
        /// and 36 01.
        /// </summary>
        public enum CAM_DZoom_type
        {
            Stop = 0x600 | 0x00,// Stop
            On = 0x600 | 0x02,// On
            Off = 0x600 | 0x03,// Off
            Combine = 0x3600 | 0x00,// Combine
            Separate = 0x3600 | 0x01,// Separate
            TeleVariable = 0x600 | 0x20,// Tele (Variable)
            WideVariable = 0x600 | 0x30,// Wide (Variable)
            x1_Max = 0x600 | 0x10,//1x (Min Wide) ? Max
            Direct = 0x46,// Direct
        };

        /// <summary>
        /// Executes Digital Zoom function and its Standard and Variable settings.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="zoom_type"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public static byte[] CAM_DZoom(byte camera_ID, CAM_DZoom_type zoom_type, ushort variable = 0)
        {
            Byte[] item;

            // This branches the same way CAM_Zoom does, and Direct uses command byte 0x46.
            if (zoom_type != CAM_DZoom_type.Direct)
            {
                item = convertParam((ushort)zoom_type);
                if (zoom_type == CAM_DZoom_type.TeleVariable || zoom_type == CAM_DZoom_type.WideVariable)
                {
                    // The speed (0 to 7) goes in the low nibble.
                    item[1] |= (byte)(variable & 7);
                }
            }
            else
            {
                item = new Byte[5]; // Listing 3.21
                item[0] = (byte)zoom_type;
                convertParam(item, variable);
            }

            return CMD_build(camera_ID, item);
        }

        /// <summary>
        /// NearLimit (0x28) and Direct (0x48) both take a four-nibble value. Every other member is
        /// a two-byte code, and OnePushTrigger and Infinity use the high byte 0x18.
        /// </summary>
        public enum CAM_Focus_type
        {
            Stop = 0x800 | 0x00, // STOP
            Far = 0x800 | 0x02, // Far (Standard)
            Near = 0x800 | 0x03, // Near (Standard)
            FarVariable = 0x800 | 0x20, // Far (Variable)
            NearVariable = 0x800 | 0x30, // Near (Variable)
            Direct = 0x48,// Direct
            AutoOn = 0x3800 | 0x02, // Auto(ON)
            AutoOff = 0x3800 | 0x03,
            AutoManual = 0x3800 | 0x10, // Auto <-> Manual
            OnePushTrigger = 0x1801, // One-Push Trigger
            Infinity = 0x1802, // Infinity
            NearLimit = 0x28, // Near Limit
        };

        /// <summary>
        /// Executes Focus function Standard
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="focus_type"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public static byte[] CAM_Focus(byte camera_ID, CAM_Focus_type focus_type, ushort variable = 0)
        {
            Byte[] item;

            // NearLimit must take the five-byte path as well. If it went through
            // convertParam(ushort) it would go out as 00 28 and carry no value.
            if ((focus_type != CAM_Focus_type.Direct) && (focus_type != CAM_Focus_type.NearLimit))
            {
                item = convertParam((ushort)focus_type);
                if (focus_type == CAM_Focus_type.FarVariable || focus_type == CAM_Focus_type.NearVariable)
                {
                    // As with zoom, the speed (0 to 7) goes in the low nibble.
                    item[1] |= (byte)(variable & 7);
                }
            }
            else
            {
                item = new Byte[5]; // Listing 3.24
                item[0] = (byte)focus_type;
                convertParam(item, variable);
            }

            return CMD_build(camera_ID, item);
        }




        /// <summary>
        /// Sets the AF sensitivity.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="Low"></param>
        /// <returns></returns>
        public static byte[] AF_Sensitivity(byte camera_ID, bool Low)
        {
            // Low sends 58 03 and normal sends 58 02. This follows the on/off pattern where 0x03
            // is the second state.
            if (Low) return CMD_build(camera_ID, convertParam(0x5803));
            else return CMD_build(camera_ID, convertParam(0x5802));
        }





        /// <summary>
        /// IntervalTime is a single command byte followed by a four-nibble value. The other members
        /// are two-byte codes with 0x57 as their high byte.
        /// </summary>
        public enum CAM_AFMode_type
        {
            Normal = 0x5700, 
            Interval = 0x5701, 
            ZoomTrigger = 0x5702, 
            IntervalTime = 0x27, 
        };

        /// <summary>
        /// Sets the focus operating mode.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="type"></param>
        /// <param name="variable"></param>
        /// <returns></returns>
        public static byte[] CAM_AFMode(byte camera_ID, CAM_AFMode_type type, ushort variable = 0)
        {
            Byte[] item;

            // Only IntervalTime carries a value. For the other modes the variable argument is
            // ignored.
            if (type != CAM_AFMode_type.IntervalTime)
            {
                item = convertParam((ushort)type);
            }
            else
            {
                item = new Byte[5]; 
                item[0] = (byte)type;
                convertParam(item, variable);
            }

            return CMD_build(camera_ID, item);
        }



        /// <summary>
        /// Sets IR lights in the camera’s lens (you can only turn them on or off no need for levels).
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="IR"></param>
        /// <returns></returns>
        public static Byte[] CAM_IRCorrection(byte camera_ID, bool IR)
        {
            // True sends 11 01 and false sends 11 00.
            if (IR) return CMD_build(camera_ID, convertParam(0x1101));
            else return CMD_build(camera_ID, convertParam(0x1100));
        }




        /// <summary>
        /// Sets zoom and focus simultaneously.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="zoom"></param>
        /// <param name="focus"></param>
        /// <returns></returns>
        public static byte[] CAM_ZoomFocus(byte camera_ID, UInt32 zoom, UInt32 focus)
        {
            // The payload is the 0x47 command byte followed by four nibbles of zoom and four of
            // focus, high nibble first, so zoom 0x1234 is emitted as 01 02 03 04.
            Byte[] item = new Byte[9];
            item[0] = 0x47;
            convertParam(item, (ushort)zoom);
            Byte[] focusbytes = new Byte[5];
            convertParam(focusbytes, (ushort)focus);
            Array.Copy(focusbytes, 1, item, 5, 4);

            return CMD_build(camera_ID, item);
        }



        /// <summary>
        /// Initiates the setting registers to their default values.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <returns></returns>
        public static byte[] CAM_Initialize(byte camera_ID)
        {
            // The fixed payload is 19 01.
            return CMD_build(camera_ID, new byte[] { 0x19, 0x01 });
        }



        /// <summary>
        /// Every member except OnePushTrigger has 0x35 as its high byte. OnePushTrigger is sent as
        /// 10 05.
        /// </summary>
        public enum CAM_WB_type
        {
            AUTO = 0x3500,          // AUTO	0x3500	Min 2300K <=> Max 9900K
            Indoor = 0x3501,        // Indoor	0x3501	2300K <=> 4000K
            Outdoor = 0x3502,       // Outdoor	0x3502	4200K <=> 6300K
            OnePush = 0x3503,       // One push WB	0x3503	2300K <=> 9900K
            ATW = 0x3504,           // ATW	0x3504	2300K <=> 9900K
            Manual = 0x3505,        // Manual	0x3505	2300K <=> 9900K
            OnePushTrigger = 0x1005,// One push Trigger	0x1005	-
            OutdoorAuto = 0x3506,   // Outdoor-Auto	0x3506	4200K <=> 600K
            SodiumLampAuto = 0x3507,// Sodium Lamp-Auto	0x3507	1800K <=> 3300K
            SodiumLamp = 0x3508,    // Sodium Lamp	0x3508	1800K (fix)
        };

        /// <summary>
        /// Sets the white balance operating mode
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static byte[] CAM_WB(byte camera_ID, CAM_WB_type type)
        {
            return CMD_build(camera_ID, convertParam((ushort)type));
        }



        /// <summary>
        /// Only DIRECT carries a value. RESET, UP and DOWN are sent as the function byte followed
        /// by the action byte.
        /// </summary>
        public enum CONTROL_ACTION
        {
            RESET = 0x00,
            UP = 0x02,
            DOWN = 0x03,
            DIRECT = 0x40,
        };

        /// <summary>
        /// The ON and OFF names share their values with UP and DOWN, so both pairs encode to the
        /// same bytes when cast to CONTROL_ACTION.
        /// </summary>
        public enum CONTROL_ACTION_ON_OFF
        {
            RESET = 0x00,
            ON = 0x02,
            OFF = 0x03,
            UP = 0x02,
            DOWN = 0x03,
            DIRECT = 0x40,
        };

        /// <summary>
        /// These are ordinal codes and not dB numbers. Each step of 1 raises the gain by 2 dB,
        /// starting at -3 dB for 0 and then 0 dB for 1.
        /// </summary>
        public enum Gain
        {
            gain_neg3dB = 0x0,
            gain_0dB = 0x1,
            gain_2dB = 0x2,
            gain_4dB = 0x3,
            gain_6dB = 0x4,
            gain_8dB = 0x5,
            gain_10dB = 0x6,
            gain_12dB = 0x7,
            gain_14dB = 0x8,
            gain_16dB = 0x9,
            gain_18dB = 0xa,
            gain_20dB = 0xb,
            gain_22dB = 0xc,
            gain_24dB = 0xd,
            gain_26dB = 0xe,
            gain_28dB = 0xf,
        };

        public enum GainLimit
        {
            gain_6dB = 0x4,
            gain_8dB = 0x5,
            gain_10dB = 0x6,
            gain_12dB = 0x7,
            gain_14dB = 0x8,
            gain_16dB = 0x9,
            gain_18dB = 0xa,
            gain_20dB = 0xb,
            gain_22dB = 0xc,
            gain_24dB = 0xd,
            gain_26dB = 0xe,
            gain_28dB = 0xf,
        };

        public enum Iris
        {
            CLOSE = 0x00,
            F14 = 0x05,
            F11 = 0x06,
            F9_6 = 0x07,
            F8 = 0x08,
            F6_8 = 0x09,
            F5_6 = 0x0a,
            F4_8 = 0x0b,
            F4 = 0x0c,
            F3_4 = 0x0d,
            F2_8 = 0x0e,
            F2_4 = 0x0f,
            F2 = 0x10,
            F1_6 = 0x11,
        };

        public enum Brightness
        {
            bright_Close_0dB = 0x00,
            bright_f14_0dB = 0x05,
            bright_f11_0dB = 0x06,
            bright_f9_6_0dB = 0x07,
            bright_f8_0dB = 0x08,
            bright_f6_8_0dB = 0x09,
            bright_f5_6_0dB = 0x0a,
            bright_f4_8_0dB = 0x0b,
            bright_f4_0dB = 0x0c,
            bright_f3_4_0dB = 0x0d,
            bright_f2_8_0dB = 0x0e,
            bright_f2_4_0dB = 0x0f,
            bright_f2_0dB = 0x10,
            bright_f1_6_0dB = 0x11,
            bright_f1_6_2dB = 0x12,
            bright_f1_6_4dB = 0x13,
            bright_f1_6_6dB = 0x14,
            bright_f1_6_8dB = 0x15,
            bright_f1_6_10dB = 0x16,
            bright_f1_6_12dB = 0x17,
            bright_f1_6_14dB = 0x18,
            /// <summary>
            /// The names for 0x19 and 0x1a are in the reverse of the dB order that the neighbouring
            /// entries follow. Only the numeric code is sent.
            /// </summary>
            bright_f1_6_18dB = 0x19,
            bright_f1_6_16dB = 0x1a,
            bright_f1_6_20dB = 0x1b,
            bright_f1_6_22dB = 0x1c,
            bright_f1_6_24dB = 0x1d,
            bright_f1_6_26dB = 0x1e,
            bright_f1_6_28dB = 0x1f,
        };

        /// <summary>
        /// There is one table for 60/30 frame timing and one for 50/25. The same code stands for a
        /// different speed in each table, so choose the table that matches the camera's mode.
        /// </summary>
        public enum ShutterSpeed_60_30
        {
            spd_1_1 = 0x00,
            spd_1_2 = 0x01,
            spd_1_4 = 0x02,
            spd_1_8 = 0x03,
            spd_1_15 = 0x04,
            spd_1_30 = 0x05,
            spd_1_60 = 0x06,
            spd_1_90 = 0x07,
            spd_1_100 = 0x08,
            spd_1_125 = 0x09,
            spd_1_180 = 0x0a,
            spd_1_250 = 0x0b,
            spd_1_350 = 0x0c,
            spd_1_500 = 0x0d,
            spd_1_725 = 0x0e,
            spd_1_1000 = 0x0f,
            spd_1_1500 = 0x10,
            spd_1_2000 = 0x11,
            spd_1_3000 = 0x12,
            spd_1_4000 = 0x13,
            spd_1_6000 = 0x14,
            spd_1_10000 = 0x15,
        };

        public enum ShutterSpeed_50_25
        {
            spd_1_1 = 0x00,
            spd_1_2 = 0x01,
            spd_1_3 = 0x02,
            spd_1_6 = 0x03,
            spd_1_12 = 0x04,
            spd_1_25 = 0x05,
            spd_1_50 = 0x06,
            spd_1_75 = 0x07,
            spd_1_100 = 0x08,
            spd_1_120 = 0x09,
            spd_1_150 = 0x0a,
            spd_1_215 = 0x0b,
            spd_1_300 = 0x0c,
            spd_1_425 = 0x0d,
            spd_1_600 = 0x0e,
            spd_1_1000 = 0x0f,
            spd_1_1250 = 0x10,
            spd_1_1750 = 0x11,
            spd_1_2500 = 0x12,
            spd_1_3500 = 0x13,
            spd_1_6000 = 0x14,
            spd_1_10000 = 0x15,
        };



        /// <summary>
        /// This command is used to control hardware related to the camera, such as Red Gain, which can not be adjusted 
        /// at an individual level in Manual Mode of White Balance. Red Gain can be adjusted in steps of 1 from 148 to 255.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="function"></param>
        /// <param name="control"></param>
        /// <param name="DirectValue"></param>
        /// <returns></returns>
        public static Byte[] CAM_CONTROL_CMD(byte camera_ID, Byte function, CONTROL_ACTION control, ushort DirectValue = 0)
        {
            Byte[] item;
            // Any action other than DIRECT returns early with a two-byte payload, and DirectValue
            // is ignored.
            if (control != CONTROL_ACTION.DIRECT)
            {
                return CMD_build(camera_ID, new byte[] { function, (byte)control });
            }

            item = new Byte[5];
            // 0x40 is OR'd with the function code to form the direct-set command byte. For
            // Shutter, 0x0A gives 0x4A.
            item[0] = (byte)(0x40 | function);
            ushort payload = 0;
            // Only the low byte is kept, so convertParam writes 00 00 0p 0q. For DirectValue 0x35
            // the payload is 0x0035, which is sent as 00 00 03 05. Bits above 0xFF are dropped.
            payload |= (ushort)(DirectValue & 0xF0);
            payload |= (ushort)(DirectValue & 0xF);
            convertParam(item, payload);

            return CMD_build(camera_ID, item);
        }

        /// <summary>
        /// RED Gain.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="gain"></param>
        /// <returns></returns>
        public static byte[] CAM_RGain(byte camera_ID, CONTROL_ACTION control, Gain gain = Gain.gain_neg3dB)
        {
            // The enum ordinal is the value sent, for example gain_0dB sends 1.
            return CAM_CONTROL_CMD(camera_ID, 0x03,control, (byte)gain );
        }

        /// <summary>
        /// Blue Gain
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="gain"></param>
        /// <returns></returns>
        public static byte[] CAM_BGain(byte camera_ID, CONTROL_ACTION control, Gain gain = Gain.gain_neg3dB)
        {
            return CAM_CONTROL_CMD(camera_ID, 0x04, control, (byte)gain);
        }


        public enum CAM_AE_type
        {
            AUTO = 0x3900, // Full Auto	0x3900	Mode A	AUTO	OFF	OFF	OFF
            Manual = 0x3903, // Manual	    0x3903	0x3A0B to 0x3A15 to 0x3A17	Manual	Manual	Manual
            ShutterPriority = 0x390A, // Shutter Priority Automatic Exposure	0x390A	0x3A0A	Manual	Auto	Manual
            IrisPriority = 0x390B, // Iris Priority Automatic Exposure	0x390B	0x3A16	Auto	Manual	Manual
            Bright = 0x390F, // Bright	0x390F	0x3A19 to 0x3A1B	Manual	Auto	Auto
        };

        public static Byte[] CAM_AE(byte camera_ID, CAM_AE_type type)
        {
            return CMD_build(camera_ID, convertParam((ushort)type) );
        }


        /// <summary>
        /// This command turns Slow Shutter On or Off.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_SlowShutter(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x5A, On);
        }


        /// <summary>
        /// Shutter
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="Speed"></param>
        /// <returns></returns>
        public static byte[] CAM_Shutter(byte camera_ID, CONTROL_ACTION control, ShutterSpeed_60_30 Speed = ShutterSpeed_60_30.spd_1_125)
        {
            // Both Shutter overloads send function 0x0A, and only the speed table differs. Because
            // both have a default speed, a call without one is ambiguous between the overloads.
            return CAM_CONTROL_CMD(camera_ID, 0x0A, control, (byte)Speed);
        }

        /// <summary>
        /// Shutter
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="Speed"></param>
        /// <returns></returns>
        public static byte[] CAM_Shutter(byte camera_ID, CONTROL_ACTION control, ShutterSpeed_50_25 Speed = ShutterSpeed_50_25.spd_1_120)
        {
            return CAM_CONTROL_CMD(camera_ID, 0x0A, control, (byte)Speed);
        }

        /// <summary>
        /// Sets the Iris (aperture) limit.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="iris"></param>
        /// <returns></returns>
        public static Byte[] CAM_Iris(byte camera_ID, CONTROL_ACTION control, Iris iris = Iris.F1_6)
        {
            return CAM_CONTROL_CMD(camera_ID, 0x0B, control, (byte)iris);
        }


        /// <summary>
        /// This controls the camera Gain.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="DirectValue"></param>
        /// <returns></returns>
        public static byte[] CAM_Gain(byte camera_ID, CONTROL_ACTION control, ushort DirectValue = 0)
        {
            return CAM_CONTROL_CMD(camera_ID, 0x0C, control, DirectValue);
        }

        /// <summary>
        /// This command limits the gain (uses a subset of the allowed gain values).
        /// Local values are not retained after loss of power, so on powerup, the camera is in Gain Limit Off state.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public static byte[] CAM_GainLimit(byte camera_ID, GainLimit limit)
        {
            // CMD_build adds the 0x04 category in front of it, so the packet reads 01 04 2C limit.
            return CMD_build(camera_ID, new byte[] { 0x2C, (byte)limit });
        }

        /// <summary>
        /// Sets the "Bright" value.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="bright"></param>
        /// <returns></returns>
        public static Byte[] CAM_Bright(byte camera_ID, CONTROL_ACTION control, Brightness bright = Brightness.bright_f1_6_0dB)
        {
            return CAM_CONTROL_CMD(camera_ID, 0x0D, control, (byte)bright);
        }

        public enum ExposureComp
        {
            ec_neg_7 = 0x0,
            ec_neg_6 = 0x1,
            ec_neg_5 = 0x2,
            ec_neg_4 = 0x3,
            ec_neg_3 = 0x4,
            ec_neg_2 = 0x5,
            ec_neg_1 = 0x6,
            ec_0 = 0x7,
            ec_1 = 0x8,
            ec_2 = 0x9,
            ec_3 = 0xa,
            ec_4 = 0xb,
            ec_5 = 0xc,
            ec_6 = 0xd,
            ec_7= 0xe,
        };

        /// <summary>
        /// Sets the exposure compensation.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="ec"></param>
        /// <returns></returns>
        public static Byte[] CAM_ExposureComp(byte camera_ID, CONTROL_ACTION_ON_OFF control,  ExposureComp ec = ExposureComp.ec_0)
        {
            // The ON_OFF action is cast across by its numeric value, so ON behaves as UP and OFF
            // behaves as DOWN.
            return CAM_CONTROL_CMD(camera_ID, 0x0E, (CONTROL_ACTION)control, (byte)ec);
        }

        /// <summary>
        /// Sets the Backlight compensation operating mode 
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_Backlight(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x33, On);
        }


        /// <summary>
        /// Enable/Disable SpotAE Mode
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_SpotAE(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x59,  On);
        }


        /// <summary>
        /// Sets the SpotAE position
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Byte[] CAM_SpotAEPosition(byte camera_ID, UInt16 position)
        {
            // This writes command 0x29 followed by the four nibbles of position.
            Byte[] item = new Byte[5];
            item[0] = 0x29;
            convertParam(item, position);
            return CMD_build(camera_ID, item);
        }


        /// <summary>
        /// Sets convergence time.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Byte[] CAM_AEResponse(byte camera_ID, UInt16 position)
        {
            // This builds the 0x5D command, laid out as CAM_SpotAEPosition lays out 0x29.
            Byte[] item = new Byte[5];
            item[0] = 0x5D;
            convertParam(item, position);
            return CMD_build(camera_ID, item);
        }


        /// <summary>
        /// Each member is a two-byte code with 0x3D as its high byte, so the result is 3D 00
        /// through 3D 04.
        /// </summary>
        public enum CAM_WD_type
        {
            ON = 0x3D02, // Camera-synchronized WD ON	0x3D02	-Determined by Pan/Tilt expression ON conditions
            OFF = 0x3D03, // Determined by Pan/Tilt expression OFF conditions
            AutoOnOff = 0x3D00, // Auto ON/OFF OFF	0x3D00	-Camera-synchronized operation is not executed
            ON_Fixed = 0x3D01, // Camera-synchronized WD ON	0x3D01	-Determined by Pan/Tilt expression enable conditions
            ON_DVer = 0x3D04, // D-version WD ON	0x3D04	-Determined internally by the camera, irrespective of Pan/Tilt
        };

        /// <summary>
        /// Puts the camera into different states of Wide Dynamic Range operation
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Byte[] CAM_WD(byte camera_ID, CAM_WD_type type )
        {
            return CMD_build(camera_ID, convertParam((ushort)type));
        }



        public enum CAM_WD_PARAM_SCREEN_DISPLAY_type
        {
            Short = 0x02,// 0.3±1/10000 to ±30/10000sec
            Long = 0x03,// 1/10000 to 1/10sec
        };

        public enum CAM_WD_PARAM_DETECTION_SENSITIVITY_type
        {
            Low = 0x00,// Low
            Medium = 0x01,// Medium
            High = 0x02,// High
        };

        public enum CAM_WD_PARAM_SHADOW_CORRECTION_LEVEL_type
        {
            Low = 0x00,// Low
            Medium = 0x01,// Medium
            High = 0x02,// High
            S = 0x03,// Maximum
        };

        public enum CAM_WD_PARAM_HIGHLIGHT_CORRECTION_LEVEL_type
        {
            Low = 0x00,// Low
            Medium = 0x01,// Medium
            High = 0x02,// High
        };

        /// <summary>
        /// Camera WD parameters
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <returns></returns>
        public static Byte[] CAM_WD_PARM(byte camera_ID, 
                        CAM_WD_PARAM_SCREEN_DISPLAY_type screenDisplay,
                        CAM_WD_PARAM_DETECTION_SENSITIVITY_type detectionSensitivity,
                        CAM_WD_PARAM_SHADOW_CORRECTION_LEVEL_type shadowCorrection,
                        CAM_WD_PARAM_HIGHLIGHT_CORRECTION_LEVEL_type highlightCorrection,
                        Byte exposureRatioOfShortExposure,
                        Byte longExposureRatio,
                        Byte shortExposureRatio
                        )
        {
            // The ratio is clamped to 0x01..0x96 and then split across two nibble bytes. For 0x96
            // that gives 09 06, and a value of 0 becomes 1.
            exposureRatioOfShortExposure = Math.Min(exposureRatioOfShortExposure, (byte)0x96);
            exposureRatioOfShortExposure = Math.Max(exposureRatioOfShortExposure, (byte)0x01);
            longExposureRatio = Math.Min(longExposureRatio, (byte)0x64);
            // A byte is never below zero, so the Max with 0 changes nothing. Only the upper limit
            // of 0x64 has any effect.
            longExposureRatio = Math.Max(longExposureRatio, (byte)0x00);
            shortExposureRatio = Math.Min(shortExposureRatio, (byte)0x64);
            shortExposureRatio = Math.Max(shortExposureRatio, (byte)0x00);

            // The payload is the command byte, four mode bytes and four ratio bytes. Together with
            // the framing the packet is 13 bytes long.
            Byte[] item = new Byte[9];
            item[0] = 0x2D;
            item[1] = (byte)screenDisplay;
            item[2] = (byte)detectionSensitivity;
            item[3] = (byte)shadowCorrection;
            item[4] = (byte)highlightCorrection;
            item[5] = (byte)((exposureRatioOfShortExposure & 0xF0) >> 4);
            item[6] = (byte)(exposureRatioOfShortExposure & 0xF);
            item[7] = longExposureRatio;
            item[8] = shortExposureRatio;

            return CMD_build(camera_ID, item);
        }

        /// <summary>
        /// Alarm Reply.
        /// Sets WD Alarm Reply.Alarm message is sent to the outside after a WD detection.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_WDAlarmReply(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x3B, On);
        }



        // Aperature Gain commands are sent individually via CAM_CONTROL_CMD
        // The behavior is the same as the backlight, brightness, and color gain
        // functions. Call this function with 
        //   CAM_Aperature(camera_ID, CONTROL_ACTION_ON_OFF.DIRECT, aperature_gain) 
        // to set the aperature gain



        /// <summary>
        /// This function sets Aperture Gain operation by direct (16-stage) setting
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="control"></param>
        /// <param name="DirectValue"></param>
        /// <returns></returns>
        public static Byte[] CAM_Aperature(byte camera_ID, CONTROL_ACTION_ON_OFF control, ushort DirectValue = 0)
        {
            // This builds function 0x02. DIRECT sends the split DirectValue as described in
            // CAM_CONTROL_CMD.
            return CAM_CONTROL_CMD(camera_ID, 0x02, (CONTROL_ACTION)control, DirectValue);
        }

        /// <summary>
        /// This command turns high resolution mode On or Off.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_HighRes(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x52, On);
        }

        /// <summary>
        /// Sets NR (noise reduction) Mode
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static Byte[] CAM_NoiseReduction(byte camera_ID, UInt32 val)
        {
            // The value is clamped to 0..5, and 0 turns noise reduction off.
            val = Math.Min(val, 5);
            val = Math.Max(val, 0);
            return CMD_build(camera_ID, new byte[] { 0x53, (byte)val });
        }


        /// <summary>
        /// This command controls the gamma function.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static Byte[] CAM_Gamma(byte camera_ID, UInt32 val)
        {
            // The value is clamped to 0..4. The Max with 0 has no effect on an unsigned value.
            val = Math.Min(val, 4);
            val = Math.Max(val, 0);
            return CMD_build(camera_ID, new byte[] { 0x5B, (byte)val });
        }

        /// <summary>
        /// High Sensitivity mode
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_HighSensitivity(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x5E, On);
        }

        /// <summary>
        /// Sets L/R Reverse operating mode
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_LR_Reverse(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x61, On);
        }


        /// <summary>
        /// This command sets freeze mode to On or Off.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_Freeze(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x62, On);
        }



        public enum CAM_PictureEffect_type
        {
            OFF = 0x6300, // Picture Effect OFF	0x6300
            NegArt = 0x6302, // 	Negative Art	0x6302
            BW = 0x6304, // Black and White	0x6304
        }


        /// <summary>
        /// Executes Picture Effect function
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Byte[] CAM_PictureEffect(byte camera_ID, CAM_PictureEffect_type type)
        {
            return CMD_build(camera_ID, convertParam((ushort)type));
        }


        /// <summary>
        /// IR light compensation. Just means turn the infrared lighting on or off.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_IR_Compensation(byte camera_ID, bool On)
        {
            // This uses command code 0x01, which sends 01 02 for on and 01 03 for off.
            return CAM_CMD_ON_OFF(camera_ID, 1, On);
        }

        /// <summary>
        /// Sets the infrared lighting auto mode on the camera. When in auto mode the lights will be on or off depending on the lighting conditions.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_AutoICR(byte camera_ID, bool On)
        {
            // This uses code 0x51; CAM_AutoICRAlarmReply uses 0x31.
            return CAM_CMD_ON_OFF(camera_ID, 0x51, On);
        }

        /// <summary>
        /// Sets the alarm to reply with infrared lighting.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_AutoICRAlarmReply(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x31, On);
        }


        public enum CAM_Memory_type
        {
            Reset = 0x3F00,
            Set = 0x3F01,
            Recall = 0x3F02
        };


        /// <summary>
        /// Resets, sets or recalls a camera memory preset.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="number"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Byte[] CAM_Memory(byte camera_ID, UInt32 number, CAM_Memory_type type)
        {
            // CAM_Memory_CUSTOM (127) is passed through unchanged. Every other number is clamped
            // to 0..5, so 6 is sent as 5.
            if(number != (UInt32)CAM_Memory_CUSTOM)
            {
                number = Math.Min(number, 5);
                number = Math.Max(number, 0);
            }
                
            Byte[] item = new Byte[3];
            // The enum code is split into the command byte 0x3F and the action byte, then the
            // preset number is appended. For example, Recall 2 sends 3F 02 02.
            item[0] = (Byte)(((UInt16)type & 0xFF00) >> 8);
            item[1] = (Byte)((UInt16)type & 0x00FF);
            item[2] = (Byte)number;

            return CMD_build(camera_ID, item);
        }

        /// <summary>
        /// Set a memory to a six digit value.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="number"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Byte[] CAM_MemorySave(byte camera_ID, Int32 number, UInt16 value)
        {
            // The slot is clamped to 0..7 before it is cast to a byte, so a negative number is
            // sent as 0.
            number = Math.Min(number, 7);
            number = Math.Max(number, 0);

            Byte[] item = new Byte[6];
            item[0] = 0x23;
            item[1] = (Byte)number;
            // The value is sent as four nibbles, high nibble first. 0x1234 becomes 01 02 03 04.
            item[2] = (Byte)((value & 0xF000) >> 12);
            item[3] = (Byte)((value & 0x0F00) >> 8);
            item[4] = (Byte)((value & 0x00F0) >> 4);
            item[5] = (Byte)(value & 0x000F);

            return CMD_build(camera_ID, item);
        }




        public static byte[] CAM_Display(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x15, On);
        }



        /// <summary>
        /// Sets the mute mode.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static byte[] CAM_Mute(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x75, On);
        }



        public static byte[] CAM_IDWrite(byte camera_ID, UInt16 value)
        {
            Byte[] item = new Byte[5];
            // The 0x22 command byte is followed directly by the four nibbles.
            item[0] = 0x22;
            convertParam(item, value);
            return CMD_build(camera_ID, item);
        }



        /// <summary>
        /// ON and OFF are two-byte codes with 0x6B as their high byte. SET and SETDayNightLevel are
        /// single command bytes that carry their own parameters.
        /// </summary>
        public enum CONTROL_ALARM_type
        {
            ON = 0x6B02,
            OFF = 0x6B03,
            SET = 0x6C,
            SETDayNightLevel = 0x6D,
        }


        public enum CONTROL_ALARM_mode
        {
            Focus_Change_ref_not_updated = 0x0,
            Focus_Change_ref_updated = 0x1,
            AE_Change_ref_not_updated = 0x2,
            AE_Change_ref_updated = 0x3,
    };

        /// <summary>
        /// This command is used to control the alarm when the brightness changes. Selection includes the type of lighting to control.
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="type"></param>
        /// <param name="Mode"></param>
        /// <param name="Day"></param>
        /// <param name="Night"></param>
        /// <returns></returns>
        public static byte[] CAM_Alarm(byte camera_ID, CONTROL_ALARM_type type, CONTROL_ALARM_mode Mode = CONTROL_ALARM_mode.AE_Change_ref_not_updated,  ushort Day = 0, ushort Night = 0)
        {
            Byte[] item;
            // set alarm mode
            if (type == CONTROL_ALARM_type.SET)
            {
                // SET sends 6C followed by the mode. Day and Night are ignored.
                return CMD_build(camera_ID, new byte[] { (byte)type, (byte)Mode });
            }

            // set day night levels.
            if (type == CONTROL_ALARM_type.SETDayNightLevel)
            {
                item = new Byte[7];
                item[0] = (byte)type;
                // Each level is sent as three nibbles, so only the low 12 bits are kept. For Day
                // 0x123 the bytes are 01 02 03.
                item[1] = (byte)((Day & 0xF00) >> 8);
                item[2] = (byte)((Day & 0x0F0) >> 4);
                item[3] = (byte)(Day & 0x00F);
                item[4] = (byte)((Night & 0xF00) >> 8);
                item[5] = (byte)((Night & 0x0F0) >> 4);
                item[6] = (byte)(Night & 0x00F);
                return CMD_build(camera_ID, item);
            }

            // ON and OFF reach this point and are sent as 6B 02 and 6B 03.
            return CMD_build(camera_ID, convertParam((ushort)type));
        }










        /// <summary>
        /// Set motion Detect mode
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_MD(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x1B, On);
        }


        public enum CONTROL_MD_type
        {
            ON = 0x1B00 | 0x02,
            OFF = 0x1B00 | 0x03,
            FunctionSet = 0x1C,
            WindowSet = 0x1D,
        }

        /// <summary>
        /// Threshold and interval are each split into a high nibble and a low nibble. A threshold
        /// of 0x2A becomes 02 0A. DisplayMode and DetectionFrame keep only their low nibble.
        /// </summary>
        public static byte[] CAM_MD_FunctionSet(byte camera_ID,  byte DisplayMode, byte DetectionFrame, byte Threshold, byte interval)
        {
            Byte[] item = new Byte[7];
            item[0] = 0x1C;
            item[1] = (byte)(DisplayMode & 0xF);
            item[2] = (byte)(DetectionFrame & 0xF);
            item[3] = (byte)((Threshold & 0xF0) >> 4);
            item[4] = (byte)(Threshold & 0xF);
            item[5] = (byte)((interval & 0xF0) >> 4);
            item[6] = (byte)(interval & 0xF);
            return CMD_build(camera_ID, item);
        }

        public static byte[] CAM_MD_WindowSet(byte camera_ID, byte DetectionFrame, byte HorizontalPos_Start, byte VerticalPos_Start, byte HorizontalPos_Stop, byte VerticalPos_Stop)
        {
            Byte[] item = new Byte[6];
            item[0] = 0x1D;
            item[1] = (byte)(DetectionFrame & 0xF);
            item[2] = (byte)(HorizontalPos_Start & 0xF);
            item[3] = (byte)(VerticalPos_Start & 0xF);
            // This field is masked with 0xFF where its neighbours use 0xF, so a value above 0x0F
            // passes through unchanged here.
            item[4] = (byte)(HorizontalPos_Stop & 0xFF);
            item[5] = (byte)(VerticalPos_Stop & 0xF);
            return CMD_build(camera_ID, item);
        }

        /// <summary>
        /// The command sets the continuous operation mode of the Zoom. If end is set to 0, and then start is set to 1, 
        /// Zoom will continuously operate until additional command is sent. 
        /// The speed will be the speed were zoom just before end was set to 0. 
        /// </summary>
        /// <param name="camera_ID"></param>
        /// <param name="On"></param>
        /// <returns></returns>
        public static Byte[] CAM_Continuous(byte camera_ID, bool On)
        {
            return CAM_CMD_ON_OFF(camera_ID, 0x69, On);
        }


        public static Byte[] CAM_ReplyIntervalTimerSet(byte camera_ID, UInt16 interval)
        {
            Byte[] item = new Byte[5];
            item[0] = 0x6A;
            item[1] = 0;
            item[2] = 0;
            // Only the low byte of interval is sent, as two nibbles. The two nibbles before it are
            // fixed at 0, so 0x134 is sent as 00 00 03 04.
            item[3] = (byte)((interval & 0xF0) >> 4);
            item[4] = (byte)(interval & 0xF);
            return CMD_build(camera_ID, item);
        }


        public static Byte[] CAM_RegisterValue(byte camera_ID, Byte Register, Byte value)
        {
            Byte[] item = new Byte[4];
            item[0] = 0x24;
            item[1] = Register;
            // The register value fills item[2] and item[3] as a high nibble and a low nibble.
            item[2] = (byte)((value & 0xF0) >> 4);
            item[3] = (byte)(value & 0xF);
            return CMD_build(camera_ID, item);
        }





        public enum CONTROL_ColorEnhance_type
        {
            /// <summary>
            /// ON and OFF are two-byte codes with 0x50 as their high byte. Set is the 0x20 command
            /// byte, which is followed by its parameters.
            /// </summary>
            ON = 0x5002,
            OFF = 0x5003,
            Set = 0x20,
        }

        public enum CONTROL_ColorEnhance_color
        {
            Yellow = 0,
            Cyan = 1,
            Green = 2,
            White = 3,
            Magenta = 4,
            Red = 5,
            Blue = 6,
            Black = 7,
            Gray = 8,
        }


        public static Byte[] CAM_ColorEnhance(byte camera_ID, CONTROL_ColorEnhance_type type,
            UInt32 topThreshold = 0,
            CONTROL_ColorEnhance_color colorspec_high = CONTROL_ColorEnhance_color.Red,
            CONTROL_ColorEnhance_color colorspec_low = CONTROL_ColorEnhance_color.Red)
        {
            if (type == CONTROL_ColorEnhance_type.Set)
            {
                Byte[] item = new Byte[6];
                item[0] = (byte)type;
                // The three low bytes of topThreshold, high byte first, then the high and the
                // low color.
                item[1] = (byte)((topThreshold & 0xFF0000) >> 16);
                item[2] = (byte)((topThreshold & 0x00FF00) >> 8);
                item[3] = (byte)(topThreshold & 0x00FF);
                item[4] = (byte)colorspec_high;
                item[5] = (byte)colorspec_low;

                return CMD_build(camera_ID, item);
            }

            return CMD_build(camera_ID, convertParam((ushort)type));
        }


        public static Byte[] CAM_ChromaSuppress(byte camera_ID, byte level )
        {
            // The level is capped at 3. A byte cannot be negative, so no lower bound is needed.
            level = Math.Min(level, (byte)0x3);
            return CMD_build(camera_ID, new byte[] { 0x5F, level });
        }


        /// <summary>
        /// The values are the command bytes that INQ_build expects. Only the low byte is
        /// meaningful.
        /// </summary>
        private enum InquiryCommand
        {
            CAM_PowerInq = 0x000000,
            CAM_ZoomPosInq = 0x000047,
            CAM_DZoomModeInq = 0x000006,

            CAM_DZoomC_SModeInq = 0x000036,

            CAM_DZoomPosInq = 0x000046,

            CAM_FocusModeInq = 0x000038,
            CAM_FocusPosInq = 0x000048,
            CAM_FocusNearLimitInq = 0x000028,



            CAM_AFSensitivityInq = 0x000058,
            CAM_AFModeInq = 0x000057,
            CAM_AFTimeSettingInq = 0x000027,
            CAM_IRCorrectionInq = 0x000011,
            CAM_WBModeInq = 0x000035,
            CAM_RGainInq = 0x000043,
            CAM_BGainInq = 0x000044,
            CAM_AEModeInq = 0x000039,
            CAM_SlowShutterModeInq = 0x00005A,
            CAM_ShutterPosInq = 0x00004A,
            CAM_IrisPosInq = 0x00004B,
            CAM_GainPosInq = 0x00004C,
            CAM_GainLimitInq = 0x00002C,
            CAM_BrightPosInq = 0x00004D,
            CAM_ExpCompModeInq = 0x00003E,
            CAM_ExpCompPosInq = 0x00004E,
            CAM_BacklightModeInq = 0x000033,
            CAM_SpotAEModeInq = 0x000059,
            CAM_SpotAEPosInq = 0x000029,
            CAM_AE_ResponseInq = 0x00005D,
            CAM_WDModeInq = 0x00003D,
            CAM_WDParameterInq = 0x00002D,
            CAM_WDAlarmReplyInq = 0x00003B,
            CAM_ApertureInq = 0x000042,
            CAM_HRModeInq = 0x000052,
            CAM_NRModeInq = 0x000053,
            CAM_GammaInq = 0x00005B,
            CAM_HighSensitivityInq = 0x00005E,
            CAM_LR_ReverseModeInq = 0x000061,
            CAM_FreezeModeInq = 0x000062,
            CAM_PictureEffectModeInq = 0x000063,
            CAM_PictureFlipModeInq = 0x000066,
            CAM_ICRModeInq = 0x000001,
            CAM_AutoICRModeInq = 0x000051,
            CAM_AutoICRThresholdInq = 0x000021,
            CAM_AutoICRAlarmReplyInq = 0x000031,
            CAM_MemoryInq = 0x00003F,
            CAM_MemSaveInq = 0x000023,
            CAM_DisplayModeInq = 0x000015,
            CAM_TitleDisplayModeInq = 0x000074,
            CAM_MuteModeInq = 0x000075,
            CAM_PrivacyDisplayInq = 0x000077,
            CAM_PrivacyPanTiltInq = 0x000079,
            CAM_PrivacyPTZInq = 0x00007B,
            CAM_PrivacyMonitorInq = 0x00006F,
            CAM_KeyLockInq = 0x000017,
            CAM_IDInq = 0x000022,
            CAM_VersionInq = 0x000002,
            CAM_AlarmInq = 0x00006B,
            CAM_AlarmModeInq = 0x00006C,
            CAM_AlarmDayNightLevelInq = 0x00006D,
            CAM_AlarmDetectLevelInq = 0x00006E,
            CAM_MDModeInq = 0x00001B,
            CAM_MDFunctionInq = 0x00001C,
            CAM_MDWindowInq = 0x00001D,
            CAM_ContinuousZoomPos = 0x000069,
            CAM_ReplyIntervalTimeInq = 0x00006A,
            CAM_RegisterValueInq = 0x000024,
            CAM_ColorEnhanceInq = 0x000020,
            CAM_ChromaSuppressInq = 0x00005F,
        };


        #region misc utilities

        /// <summary>
        /// Writes a 16-bit value as four nibbles into buf[1..4], high nibble first, leaving buf[0]
        /// for the command byte. buf must hold at least five bytes. For 0x1234 the bytes are 01 02
        /// 03 04, so every parameter byte stays at or below 0x0F.
        /// </summary>
        private static void convertParam(byte[] buf, ushort payload)
        {
            // Listing 3.21, 3.28
            buf[1] = (byte)((payload & 0xF000) >> 12);
            buf[2] = (byte)((payload & 0x0F00) >> 8);
            buf[3] = (byte)((payload & 0x00F0) >> 4);
            buf[4] = (byte)((payload & 0x000F));
        }

        /// <summary>
        /// Splits a 16-bit enum code into its high and low bytes, giving a two-byte payload. For
        /// 0x3800 | 0x02 (0x3802) it returns { 0x38, 0x02 }. Codes below 0x100 come out with a
        /// leading zero byte.
        /// </summary>
        private static byte[] convertParam(ushort payload)
        {
            return new byte[] { (byte)((payload & 0xFF00) >> 8), (byte)(payload & 0x00FF) };
        }

        #endregion
    }
}
