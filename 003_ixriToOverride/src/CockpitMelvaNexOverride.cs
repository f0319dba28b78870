/*
 * Bridges a cockpit and a copilot over UDP: it sends navigation and joystick sentences out, and
 * takes back $PVRMV override commands that it turns into three thruster values. The constructor
 * loads the configuration and hands it to the thrust converter. Start opens the sockets and arms
 * the asynchronous receive, and End saves the configuration and closes the receive client.
 * Rx_callback runs on a receive thread and writes overrideThruster and IsOn, while Control(ROV)
 * reads them on the caller's thread, with dataLock guarding the thruster array.
 */
using System;
using System.Text;
using SolviVia;
using System.Timers;
using System.Windows.Controls;
using SolviVia.UI;
using SolviVia.Util;
using System.Diagnostics;
using SolviVia.Communication;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ixriToOverride
{
    public class CockpitMelvaNexOverride : IOverride<ROV> , IOverride<Joystick>, IMessageDisplay
    {
        /// <summary>
        /// Rx_callback sets this true after a valid $PVRMV command whose on flag is "1", and false
        /// after any other datagram of 19 bytes or more; Control(ROV) writes thrusters only while
        /// it is true.
        /// </summary>
        private bool isOn;
        
        public bool IsOn
        {
            get { return isOn; }
            set { isOn = value; }
        }


        public bool RequestOff()
        {
            return false;
        }

        private string lastErrorMessage;
        
        public string LastErrorMessage
        {
            get { return lastErrorMessage; }
            set { lastErrorMessage = value; }
        }

        private object dataLock = new object();

        /// <summary>
        /// Thrust fractions for thrusters 0 to 2, written under dataLock by Rx_callback and copied
        /// to the ROV by Control(ROV).
        /// </summary>
        private double[] overrideThruster = new double[3];
        private double[] axisForce = new double[4];

        private string receivedString = "";

        private string[] parsedString;
        /// <summary>
        /// Splitting on '*' as well as ',' makes the checksum a field of its own, so the command
        /// fields keep fixed indexes.
        /// </summary>
        private char[] parseDelimiters = { ',', '*'};

        public CockpitMelvaNexOverride()
        {
            IsOn = false;
            // An unreadable file falls back to the default configuration, so the converter is
            // configured before any command arrives.
            ConfigurationFile<CockpitMelvaNexOverrideConfig> cockpitData = new ConfigurationFile<CockpitMelvaNexOverrideConfig>();
            if (cockpitData.Load(ConfigFilename))
            {
                config = cockpitData.Data;
            }
            else
            {
                Trace.WriteLine("Error Opening CockpitMelvaNexOverride.config");
                config = new CockpitMelvaNexOverrideConfig();
            }
            // convertThrust writes to the debug form, so the form must be set before the first
            // command.
            thrustConverter.updateConfiguration(config);
            thrustConverter.setForm(debugForm);
        }

        private const string ConfigFilename = "CockpitMelvaNexOverride.config";

        private UdpClient input;
        private System.Net.IPEndPoint in_endpoint;

        IPEndPoint output_ROV;
        private IPEndPoint output_Joystick;
        Socket outputROVSocket;
        Socket outputJoystickSocket;
        private CockpitMelvaNexOverrideConfig config;
        private ThrustConverter thrustConverter = new ThrustConverter();
        private Form1 debugForm = new Form1();

        private OverrideDisplay display = new OverrideDisplay();

        /// <summary>
        /// The receive client binds the copilot-to-override joystick port on all local addresses.
        /// Any exception, such as a port already in use or an address string that IPAddress.Parse
        /// rejects, goes to LastErrorMessage and makes Start return false.
        /// </summary>
        private bool SetupDataPipes()
        {
            try
            {
                 outputROVSocket = new Socket(AddressFamily.InterNetwork,
                        SocketType.Dgram, ProtocolType.Udp);
                 outputJoystickSocket = new Socket(AddressFamily.InterNetwork,
                     SocketType.Dgram, ProtocolType.Udp);

                 output_ROV = new IPEndPoint(config.CopilotIPAddress, config.UDP_port_ROV_data_override_to_copilot);
                 output_Joystick = new IPEndPoint(config.CopilotIPAddress, config.UDP_port_Joystick_data_override_to_copilot);

                input = new UdpClient(config.UDP_port_Joystick_data_copilot_to_override);
                in_endpoint = new System.Net.IPEndPoint(config.LocalIPAddress, config.UDP_port_Joystick_data_copilot_to_override);
                UdpState s = new UdpState();
                s.u = input;
                s.e = in_endpoint;
                input.BeginReceive(new AsyncCallback(Rx_callback), s);
                
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first line of each datagram is read. Datagrams under 19 bytes leave IsOn and
        /// the thrust values unchanged. Every path except disposal re-arms BeginReceive, so the
        /// loop runs until End closes the client.
        /// </summary>
        void Rx_callback(IAsyncResult ar)
        {
            UdpClient u = ((UdpState)(ar.AsyncState)).u;
            IPEndPoint e = ((UdpState)(ar.AsyncState)).e;

            Byte[] receiveBytes;
            try
            {
                receiveBytes = u.EndReceive(ar, ref e);
            }
            catch (ObjectDisposedException)
            {
                // End closed the client; the next Start opens and arms a new one
                return;
            }

            if (receiveBytes.Length >= 19)
            {
                MemoryStream ms = new MemoryStream(receiveBytes, 0, receiveBytes.Length);
                StreamReader stream = new StreamReader(ms);
                receivedString = stream.ReadLine();
                debugForm.setReceivedString(receivedString);

                parsedString = receivedString.Split(parseDelimiters);
                if (parsedString[0].Equals("$PVRMV") && parsedString.Length > 1)
                {
                    // 0 is joystick message        
                    // 1 is MelvaNex message on
                    double[] newAxisForce = new double[4];
                    // tryParseAxisForces runs before parsedString[2] is read and demands at least
                    // seven fields, so index 2 always exists here.
                    if (parsedString[1].Equals("1") && tryParseAxisForces(parsedString, newAxisForce))
                    {
                        lock (dataLock)
                        {
                            thrustConverter.BHeadingTweak = false;
                            if (parsedString[2].Equals("1"))
                            {
                                thrustConverter.BHeadingTweak = true;
                            }

                            for (int j = 0; j < 4; j++)
                            {
                                axisForce[j] = newAxisForce[j];
                            }

                            // Example: force fields 500,0,0,0 give axis forces 50,0,0,0. With the
                            // default calibration the converter returns 50.5, 50.5 and 0, which
                            // become 0.505, 0.505 and 0 below.
                            overrideThruster = thrustConverter.convertThrust(axisForce[0], axisForce[1], axisForce[2], axisForce[3]);

                            // Dividing by 100 turns the converter's ±100 range into ±1, and
                            // thruster 2 is also sign-flipped. This scales the converter's own
                            // buffer in place, but performCalculation rewrites every element on
                            // the next call.
                            overrideThruster[0] = (overrideThruster[0]/100);
                            overrideThruster[1] = (overrideThruster[1]/100);
                            overrideThruster[2] = (overrideThruster[2] / -100);
                        }

                        IsOn = true;
                    }
                    else
                    {
                        IsOn = false;
                    }
                }
                else
                {
                    IsOn = false;
                }

                stream.Close();                
            }

            UdpState newState = new UdpState();
            newState.u = input;
            newState.e = in_endpoint;
            u.BeginReceive(new AsyncCallback(Rx_callback), newState);
        }

        /// <summary>
        /// Fields 3 to 6 are the axis forces, each multiplied by 0.1, so "500" becomes 50. On
        /// failure the forces may be partly filled, but the caller discards them.
        /// </summary>
        private bool tryParseAxisForces(string[] fields, double[] forces)
        {
            if (fields.Length < forces.Length + 3)
                return false;

            for (int j = 0; j < forces.Length; j++)
            {
                double value;
                if (!double.TryParse(fields[j + 3], out value))
                    return false;
                forces[j] = 0.1 * value;
            }

            return true;
        }

        public bool Start()
        {
            return SetupDataPipes();
        }

        /// <summary>
        /// The navigation sentence is sent on every call, whether the override is on or not. Start
        /// must have succeeded first, since it creates the socket. _rov.Lock is taken before
        /// dataLock, and Rx_callback takes only dataLock.
        /// </summary>
        public bool Control(ROV _rov)
        {
            // PVRND,date,time,depth,yaw,pitch,roll
            byte[] output;


            lock (_rov.Lock)
            {
                output = NMEA0183_Protocl_Generator.PVRND(DateTime.UtcNow, _rov.navigation.Depth, _rov.navigation.Yaw, _rov.navigation.Pitch, _rov.navigation.Roll);

                if (IsOn == true)
                {
                    lock(dataLock)
                    {
                        _rov.thruster[0].Thrust = overrideThruster[0];
                        _rov.thruster[1].Thrust = overrideThruster[1];
                        _rov.thruster[2].Thrust = overrideThruster[2];
                    }
                }
            }

            outputROVSocket.SendTo(output, output_ROV);

            return true;
        }

       
        /// <summary>
        /// The four axes are picked through Joystick_Axis. Values inside their dead band become 0;
        /// others are multiplied by 1000 and cut toward zero, so 0.4567 gives 456. The trailing
        /// comma of the last axis separates the axes from the button digits.
        /// </summary>
        public bool Control(Joystick _joystick)
        {
            string tempAxisForce = "";

            for (int i = 0; i < 4; i++)
            {
                if (Math.Abs(_joystick.axis[config.Joystick_Axis[i]]) < config.Joystick_Deadband[i])
                {
                    tempAxisForce += "0,";
                }
                else
                {
                    tempAxisForce += (((int)(_joystick.axis[config.Joystick_Axis[i]] * 1000)).ToString()) + ',';
                }
            }

            string buttonStateString = "";

            // The joystick needs at least twelve buttons.
            for (int i = 0; i < 12; i++)
            {
                if( _joystick.button[i].Pressed )
                {
                    buttonStateString += '1';
                }
                else
                    buttonStateString += '0';
            }

            string message_sans_checksum = "PVRJS," + tempAxisForce + buttonStateString  ;

            // The checksum covers only the text between '$' and '*', so it is computed before
            // those characters are added.
            NMEA0183_Checksum checksum = new NMEA0183_Checksum(message_sans_checksum);

            string ascii_string = "$" + message_sans_checksum + "*" + checksum + "\r\n";

            byte[] output = System.Text.Encoding.ASCII.GetBytes(ascii_string);

            outputJoystickSocket.SendTo(output, output_Joystick);

            return true;
        }

        public bool End()
        {
            ConfigurationFile<CockpitMelvaNexOverrideConfig> c= new ConfigurationFile<CockpitMelvaNexOverrideConfig> ();
            c.SaveFile(ConfigFilename, config);
            // Frees the receive port, so a later Start can bind it again. The send sockets stay
            // open: the comms thread still calls Control(ROV) until the cockpit stops its comms.
            if (input != null)
                input.Close();
            return true;
        }

        public void ShowMessageDisplay(System.Windows.FrameworkElement parent)
        {
            display.Show();
        }

        public void HideMessageDisplay()
        {
            display.Hide();
        }

        /// <summary>
        /// Carries the client and endpoint from each BeginReceive to its Rx_callback.
        /// </summary>
        private class UdpState
        {
            public System.Net.IPEndPoint e;
            public System.Net.Sockets.UdpClient u;
        }
    }
}
