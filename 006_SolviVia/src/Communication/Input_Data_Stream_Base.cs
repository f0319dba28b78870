/*
 * Wraps a CommPort as a serializable input stream. Callers open and close the port by name and
 * baud rate and can read the port's last receive time. The constructor wires Port_ReceivedData to
 * the port's ReceivedData event, and subclasses override that method to consume incoming bytes.
 * Setting BaudRate while the port is open closes the port and reopens it at the new rate.
 */
using System;

namespace SolviVia.Communication
{
    [Serializable]
    [System.Xml.Serialization.XmlRoot("Input_Data_Stream")]
    public class Input_Data_Stream_Base : IInputDataStream
    {
        [System.Xml.Serialization.XmlIgnore]
        public CommPort port;

        int _BaudRate;

        public CommPortName PortName { get; set; }
        public int BaudRate
        {
            get
            { return _BaudRate; }
            set
            {
                _BaudRate = value;
                // Only an open port is restarted. On a closed port the new rate is just stored,
                // and the next Open() call uses it.
                if (port.IsOpen)
                {
                    port.Close();
                    port.Open(PortName.SimpleName, _BaudRate, true);
                }
            }
        }

        public bool Open(string portName, int baudRate)
        {
            PortName = new CommPortName();
            PortName.SimpleName = portName;
            BaudRate = baudRate;
            return port.Open(portName, baudRate, true);
        }

        public bool Open()
        {
            // With no port name set, there is nothing to open, so this reports failure without
            // calling the port.
            if (PortName == null)
                return false;
            return port.Open(PortName.SimpleName, BaudRate, true);
        }

        public void Close()
        {
            port.Close();
        }

        public DateTime LastRxTime { get { return port.LastRxTime; } }


        public virtual string Designation { get; set; }
        public virtual string Function { get; set; }
        public virtual string Type { get; set; }

        public Input_Data_Stream_Base()
        {
            // The port must exist before BaudRate is assigned below, because the BaudRate setter
            // reads port.IsOpen.
            port = new CommPort();
            port.ReceivedData += new CommPort.ReceivedDataHandler(Port_ReceivedData);

            Designation = "";
            Function = "Unused";
            Type = "N/A";
            BaudRate = 4800;
        }

        public virtual void Port_ReceivedData(object sender, SolviVia.Communication.CommPort.DataReceivedArgs dataArg) { }
    }
}
