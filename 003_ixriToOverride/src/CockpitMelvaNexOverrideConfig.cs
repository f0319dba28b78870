using System;
using System.Xml.Serialization;
using System.Net;

namespace ixriToOverride
{
    [XmlRoot("Cockpit_MelvaNex_Override_Config")]
    [Serializable()]
    public class CockpitMelvaNexOverrideConfig
    {
        // pitch roll yaw forward lateral vertical installed on cockpit and, 
        //                                  joystick transmitted output
        //          -   -1  0   +3  -5  +1  
        //          -   speed   left    depth
        //                  Move        Dive
        //          -   -   speedTurn   -


        // order of joystick axis = forward, lateral, vertical, yaw

        
        // For the cockpit, we are using some non zero defaults
        public int[] Joystick_Axis = new int[] { 1, 3, 5, 0 } ;
        /// <summary>
        /// Per logical axis, in Joystick_Axis order. An axis whose absolute value is below this is
        /// sent as zero.
        /// </summary>
        public double[] Joystick_Deadband = new double[]{ 0.1,0.1,0.1,0.1} ;

        public string CopilotIPAddressString = IPAddress.Loopback.ToString();
        public string LocalIPAddressString = IPAddress.Loopback.ToString();

        // Port Numbers
        public int UDP_port_ROV_data_override_to_copilot = 11000;
        public int UDP_port_ROV_data_copilot_to_override = 11001;
        public int UDP_port_Joystick_data_override_to_copilot = 11002;
        public int UDP_port_Joystick_data_copilot_to_override = 11003;

        // Force control for axis forces
        public double[] AxisForceLimits = new double[] { 100,100,100,100 };

        // Deadband calibration settings
        public double[] thruster0Cal = new double[] { 1, -1 };
        public double[] thruster1Cal = new double[] { 1, -1 };
        public double[] thruster2Cal = new double[] { 1, -1 };

        /// <summary>
        /// performCalculation bounds thrusters 0 and 1 by index 0 and thruster 2 by index 2.
        /// </summary>
        public double[] ThrustForceLimits = new double[] { 100, 100, 100, 100 };

        /// <summary>
        /// Parsed on every read. An invalid string throws FormatException, which SetupDataPipes
        /// turns into a failed Start.
        /// </summary>
        [XmlIgnore]
        public IPAddress CopilotIPAddress
        {
            get { return IPAddress.Parse(CopilotIPAddressString); }
        }

        [XmlIgnore]
        public IPAddress LocalIPAddress
        {
            get { return IPAddress.Parse(LocalIPAddressString); }
        }
        
    }
}
