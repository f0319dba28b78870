/*
 * Wraps a serial port for event-driven or polled byte I/O, lists the machine's COM ports, and
 * holds port names that are either COM names or colon-separated network addresses. Open sets up
 * one reused SerialPort_SafeDispose and, in event-driven mode, hooks port_SerialDataReceived,
 * which drains incoming bytes in chunks and raises ReceivedData for each chunk. In polled mode,
 * callers read RxCount and RxData instead. EnumeratePorts merges WMI device names with
 * SerialPort.GetPortNames into CommPortName entries, and can probe each port through Check.
 * CommPortNameComparer treats two names as equal when their SimpleName strings match.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;
using System.Diagnostics;

namespace SolviVia.Communication
{
    public class CommPort : IDisposable
    {
        /// <summary>
        /// Created once in the constructor and reused by every Open call; Open closes it before
        /// applying new settings, and Dispose releases it.
        /// </summary>
        public SerialPort_SafeDispose port;
        public const int DefaultBaudRate = 115200;
        /// <summary>
        /// Carries one chunk of received bytes, sized exactly to the bytes that were waiting when
        /// the chunk was read.
        /// </summary>
        public class DataReceivedArgs : EventArgs
        {
            public byte[] buffer;
            public DataReceivedArgs(byte[] _buffer)
            {
                buffer = _buffer;
            }
        }
        /// <summary>
        /// The bare "COMn" name taken from the last name given to Open; Dispose also uses it in its
        /// trace output.
        /// </summary>
        public string SimpleName
        {
            get; protected set;
        }

        public CommPort()
        {
            port = new SerialPort_SafeDispose();
        }

        /// <summary>
        /// Returns false when no COM name can be found, when any setup step throws, or when the
        /// port does not report as open afterwards. For example, "USB Serial (COM7)" reduces to
        /// "COM7". A name with no match gives Match.Empty (index 0, length 0), so SimpleName
        /// becomes empty and Open returns before touching the port.
        /// </summary>
        public bool Open(string portName, int baudRate, bool eventDriven)
        {
            try
            {
                Match m = Regex.Match(portName, "COM[0-9]*");
                SimpleName = portName.Substring(m.Index, m.Length);
                if (SimpleName.Length == 0)
                    return false;
                // Closing first lets a second Open switch name or baud rate, because SerialPort
                // rejects PortName changes while the port is open.
                port.Close();
                port.PortName = SimpleName;
                port.BaudRate = baudRate;
                port.DtrEnable = true;
                port.RtsEnable = true;
                port.Handshake = Handshake.None;
                port.WriteBufferSize = 4096;
                port.WriteTimeout = 200;
                port.ReadTimeout = 500;// better for a poller
                // Only event-driven opens attach the handler; polled callers read through RxData
                // instead, and Close detaches the handler.
                if (eventDriven)
                    port.DataReceived += new SerialDataReceivedEventHandler(port_SerialDataReceived);
                port.Open();
                return port.IsOpen;
            }
            catch
            {
                return false;
            }
        }
        public bool Open(string portname)
        {
            Trace.WriteLine("CommPort Open " + portname);
            return Open(portname, DefaultBaudRate, true);
        }
        public bool OpenPolled(string portname)
        {
            Trace.WriteLine("CommPort Open polled " + portname);
            return Open(portname, DefaultBaudRate, false);
        }
        public void Close()
        {
            port.DataReceived -= new SerialDataReceivedEventHandler(port_SerialDataReceived);
            port.Close();
        }
        /// <summary>
        /// Returns false when the write times out, hits an I/O error, finds the port closed, or is
        /// denied access; any other exception type still reaches the caller.
        /// </summary>
        public bool Write(byte[] buf)
        {
            try
            {
                port.Write(buf, 0, buf.Length);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
            catch (InvalidOperationException) //port not open
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Wraps the byte in a one-element array so it takes the same error handling as the array
        /// overload.
        /// </summary>
        public bool Write(byte b)
        {
            byte[] buf = new byte[1];
            buf[0] = b;
            return Write(buf);
        }

        /// <summary>
        /// Another thread can set this flag to make EnumeratePorts return early with whatever
        /// entries it has gathered so far; the flag is never reset here.
        /// </summary>
        public static bool ForceStopEnumerating { get; set; }
        /// <summary>
        /// Check currently open ports.  If a port is not currently open we may not be able to get
        /// the best name.
        /// </summary>
        public static List<CommPortName> EnumeratePorts(bool withOpenableCheck)
        {
            // The WMI names come first because they carry the readable device names. GetPortNames
            // then adds any remaining ports under their bare names, skipping names already
            // present, so those entries show their SimpleName as BestName.
            Trace.WriteLine("CommPort Enumerate ports");
            string[] allportnames = SerialPort.GetPortNames();
            List<CommPortName> availableNames = new List<CommPortName>();

            ManagementObjectCollection moc;
            ManagementObjectSearcher mos;
            // Selects the Name of every Plug and Play device whose ClassGUID equals the fixed GUID
            // in the query.
            string query = "SELECT Name FROM Win32_PnPEntity WHERE ClassGUID = '{4D36E978-E325-11CE-BFC1-08002BE10318}'";
            mos = new ManagementObjectSearcher(query);
            moc = mos.Get();
            foreach (ManagementObject mo in moc)
            {
                if (ForceStopEnumerating)
                    return availableNames;
                CommPortName cpn = new CommPortName();
                cpn.FriendlyName = mo["Name"].ToString();
                // A name containing "COM" is cut down to its first "COMn" match. A WMI entry whose
                // name has no "COM" is skipped, even when it has a port.
                if (cpn.FriendlyName.Contains("COM"))
                {
                    Match match = Regex.Match(cpn.FriendlyName, "COM[0-9]*");
                    cpn.SimpleName = cpn.FriendlyName.Substring(match.Index, match.Length);
                    Trace.WriteLine("CommPort Enumerate check " + cpn.SimpleName);
                    // When withOpenableCheck is false, every port is kept without being opened.
                    // When it is true, a port that is busy or missing is dropped.
                    if (Check(cpn.SimpleName) || !withOpenableCheck)
                    {
                        availableNames.Add(cpn);
                    }
                    Trace.WriteLine("CommPort Enumerate check ok");
                }
            }
                
            //Fill in add entries
            foreach (string portname in allportnames)
            {
                if (ForceStopEnumerating)
                    return availableNames;
                if (portname.Contains("COM"))
                {
                    bool present = false;
                    //Is it already there
                    foreach (CommPortName cpn in availableNames)
                    {
                        if (cpn.SimpleName == portname)
                            present = true;
                    }
                    if (!present)
                    {
                        //Passed all checks, add it
                        Trace.WriteLine("CommPort Enumerate check " + portname);
                        if (Check(portname) || !withOpenableCheck)
                        {
                           CommPortName cpn = new CommPortName();
                            cpn.SimpleName = portname;
                            availableNames.Add(cpn);
                        }
                        Trace.WriteLine("CommPort Enumerate check ok");
                        
                    }
                }
            }
            return availableNames;
        }

        /// <summary>
        /// Probes the port by opening it with DTR off and a 100 ms write timeout, then closing it.
        /// Only a failure to open returns false; an error during close is traced, and the method
        /// still returns true.
        /// </summary>
        public static bool Check(string portName)
        {
            Trace.WriteLine("CommPort Check " + portName);
            SerialPort sp = new SerialPort(portName);
            try
            {
                sp.WriteTimeout = 100;
                sp.DtrEnable = false;
                sp.Handshake = Handshake.None;
                Trace.WriteLine("CommPort Check Open");
                sp.Open();
                Trace.WriteLine("CommPort Check Ok");
            }
            catch
            {
                Trace.WriteLine("CommPort Check Could not open: " + portName);
                return false;
            }
            try
            {
                Trace.WriteLine("CommPort Check Close");
                sp.DiscardInBuffer();
                sp.Close();
                Trace.WriteLine("CommPort Check Done");
            }
            catch
            {
                Trace.WriteLine("Commport Check could not close");
            }
            return true;
        }

        /// <summary>
        /// Does nothing on a closed port, because the discard calls throw on a closed SerialPort.
        /// </summary>
        public void DiscardBuffers()
        {
            if (port.IsOpen)
            {
                port.DiscardInBuffer();
                port.DiscardOutBuffer();
            }
        }

        public int WriteTimeout
        {
            get { return port.WriteTimeout; }
            set { port.WriteTimeout = value; }
        }
        public int ReadTimeout
        {
            get { return port.ReadTimeout; }
            set { port.ReadTimeout = value; }
        }
        public bool IsOpen
        {
            get { return port.IsOpen;  }
        }
        /// <summary>
        /// Returns 0 instead of throwing when the port is closed or has been disposed.
        /// </summary>
        public int RxCount
        {
            get
            {
                try
                {
                    return port.BytesToRead;
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Takes everything waiting at that moment. Returns null when nothing is waiting or when
        /// the read throws, so callers must check for null before using the result.
        /// </summary>
        public byte[] RxData//poller reads from here
        {
            get
            {
                byte[] buf = null;
                if (port.BytesToRead > 0)
                {
                    int bytesToRead = port.BytesToRead;
                    buf = new byte[bytesToRead];
                    try
                    {
                        port.Read(buf, 0, bytesToRead);
                    }
                    catch
                    {
                        buf = null;
                    }
                }
                return buf;
            }
        }
        /// <summary>
        /// Set only by the event-driven handler, once per DataReceived event, so it stays at its
        /// default value while the port is polled.
        /// </summary>
        DateTime _LastRxTime;
        public DateTime LastRxTime
        {
              get{return _LastRxTime ;}
        }
        public delegate void ReceivedDataHandler(object sender, DataReceivedArgs dataArg);
        public event ReceivedDataHandler ReceivedData;
        /// <summary>
        /// SerialPort raises DataReceived on a worker thread, so ReceivedData subscribers run on
        /// that thread. The loop re-reads BytesToRead after each chunk, so bytes that arrive during
        /// delivery are handled in the same event.
        /// </summary>
        void port_SerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int bytesToRead;
            try
            {
                //serialport can get disposed by low level code
                bytesToRead = port.BytesToRead;
            }
            catch
            {
                return;
            }
            _LastRxTime = DateTime.Now;
            while (bytesToRead > 0)
            {
                byte[] buf = new byte[bytesToRead];
                try
                {
                    port.Read(buf, 0, bytesToRead);
                }
                catch
                {
                    buf = null;
                }
                // A chunk is dropped without notice when the read fails or when nobody is
                // subscribed; the loop still goes on to check for more bytes.
                if (buf != null && ReceivedData != null)
                {
                    try
                    {
                        DataReceivedArgs args = new DataReceivedArgs(buf);
                        ReceivedData(this, args);
                    }
                    catch
                    {
                        break; //if the object is disposed by the delegate break out of the loop
                    }
                }
                //finshed with block, check for more
                try
                {
                    bytesToRead = port.BytesToRead;
                }
                catch
                {
                    break; //got disposed
                }
            }
        }
        /// <summary>
        /// Thirteen common rates in descending order, from 921600 down to 300.
        /// </summary>
        public static int[] StandardBaudRate = new int[] {
        921600,
        460800,
        230400,
        115200,
        57600,
        28800,
        14400,
        9600,
        4800,
        2400,
        1200,
        600,
        300};
        /// <summary>
        /// Disposes the port and then suppresses the finalizer, so the port is not disposed a
        /// second time by ~CommPort.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLine("CommPort dispose: " + SimpleName);
            Dispose(true);

            // Suppress finalization of this disposed instance.
            Trace.WriteLine("CommPort supress finalize.");
            GC.SuppressFinalize(this);
            Trace.WriteLine("CommPort dispose done.");
        }

        //Finalizer
        ~CommPort()
        {
            Dispose(false);
            
        }

        /// <summary>
        /// Disposes the port whether it is called from Dispose or from the finalizer, since the
        /// disposing flag is not checked.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (port != null)
            {
                Trace.WriteLine("CommPort dispose port: " + SimpleName);
                port.Dispose();
                Trace.WriteLine("CommPort dispose port done.");
            }
        }
    }




    /// <summary>
    /// A simple name class to keep a com port interface available
    /// Handles COMxx and tcp addresses
    /// </summary>
    public class CommPortName
    {
            /// <summary>
            /// Falls back to simpleName when no friendly name was set. The literal "Not Available"
            /// is treated as unset too, because the FriendlyName getter returns that text for null.
            /// </summary>
            public string BestName
            {
                get
                {
                    if (friendlyName != null && friendlyName != "Not Available")
                    {
                        return friendlyName;
                    }
                    else
                        return simpleName;
                }
            }
            private string simpleName;
            private string friendlyName;

            /// <summary>
            /// For a COM name, the digits after the first three characters are parsed, so "COM12"
            /// gives 12. For a net address such as "address:4001:4002", the second field gives
            /// 4001. A net address with no colon falls through to the COM parse.
            /// </summary>
            public int PortNumber
            {
                get
                {
                    if (IsNetAddress)
                    {
                        string[] result = simpleName.Split(':');
                        if (result.Length >= 2)
                        {
                            return int.Parse(result[1]);
                        }
                        
                    }
                    return int.Parse(simpleName.Substring(3));
                }
            }
            /// <summary>
            /// Only the third colon-separated field of a net address counts, so "address:4001:4002"
            /// gives 4002. Every other case gives -1.
            /// </summary>
            public int PortNumberInput
            {
                get
                {
                    if (IsNetAddress)
                    {
                        string[] result = simpleName.Split(':');
                        if (result.Length >= 3)
                        {
                            return int.Parse(result[2]);
                        }
                        return -1;
                    }
                    return -1;
                }
            }
            /// <summary>
            /// Parses the text before the first colon. COM names give IPAddress.None instead of
            /// throwing.
            /// </summary>
            public System.Net.IPAddress IPAddress
            {
                get
                {
                    if (IsNetAddress)
                    {

                        string[] result = simpleName.Split(':');
                        return System.Net.IPAddress.Parse(result[0]);
                    }
                    return System.Net.IPAddress.None;
                }
            }
            public string SimpleName
            {
                get
                {
                    return simpleName;
                }
                set
                {
                    simpleName = value;
                }
            }
            /// <summary>
            /// Never returns null; an unset name reads as "Not Available".
            /// </summary>
            public string FriendlyName 
            { 
                get 
                {
                    if (friendlyName != null)
                    {
                        return friendlyName;
                    }
                    else
                    {
                        return "Not Available";
                    }
                }
                set 
                { 
                    friendlyName = value;
                } 
            }
        public override string ToString()
        {
            return BestName;
        }
        /// <summary>
        /// Any name whose BestName lacks "COM" counts as a network address, so a friendly name
        /// without "COM" makes a serial entry look like a network one.
        /// </summary>
        public bool IsNetAddress
        {
            get
            {
                return (!this.BestName.Contains("COM"));
            }
        }
    }
    public class CommPortNameComparer : IEqualityComparer<CommPortName>
    {
        #region IEqualityComparer<CommPortName> Members

        /// <summary>
        /// Compares SimpleName only, so the same port found through WMI and through GetPortNames
        /// counts as one, whatever its friendly name.
        /// </summary>
        public bool Equals(CommPortName x, CommPortName y)
        {
            return x.SimpleName == y.SimpleName;
        }

        /// <summary>
        /// Hashes the same field that Equals compares, which keeps hashing consistent with equality
        /// in hashed collections.
        /// </summary>
        public int GetHashCode(CommPortName obj)
        {
            return obj.SimpleName.GetHashCode();
        }

        #endregion
    }
}
