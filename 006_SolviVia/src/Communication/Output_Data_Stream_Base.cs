using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using SolviVia.Communication;

namespace SolviVia.Communication
{
    [Serializable()]
    [XmlRoot("Output_Data_Stream")]
    /// <summary>
    /// Defines generic input output stream that is Data stream, not command.
    /// </summary>
    public class Output_Data_Stream_Base : IOutputDataStream
    {
        /// <summary>
        /// Device talks to this.
        /// </summary>
        [XmlIgnore]
        public CommPort port;       // Holds port info.  Serializes PortName and BaudRate directly.

        /// <summary>
        /// Exposed for serialization, use Porname to access.
        /// </summary>
        public CommPortName PortName { get; set; }

        /// <summary>
        /// Exposed for serialization, use Baudrate to access.
        /// </summary>
        private int _BaudRate;

        private Thread OutputThread;
        private Boolean EndThread;

        /// <summary>
        /// Open a given port and set up comms.
        /// </summary>
        /// <param name="portName">Name in windows format, maybe should be more agile. e.g. COM44 </param>
        /// <param name="baudRate"> in standard baud format e.g. 4800 </param>
        /// <returns>Port is successfully opened</returns>
        public bool Open(string portName, int baudRate)
        {
            
            PortName = new CommPortName();
            PortName.SimpleName = portName;
            BaudRate = baudRate;
            // Stores the name and rate first so a later Open() with no arguments reuses them.
            return port.Open(portName, baudRate, true);
        }
        public bool Open()
        {            
            // With no stored port name there is nothing to open, so failure is reported instead of
            // throwing.
            if (PortName == null)
            {
                return false;
            }
            return port.Open(PortName.SimpleName, BaudRate, true);
        }

        public void Close()
        {
            port.Close();
        }

        public int BaudRate 
        {
            get
            {
                return _BaudRate;
            }

            set
            {
                // Changing the baud rate on an open port reopens it at once, so the new speed
                // takes effect without a manual close.
                _BaudRate = value;
                if (port.IsOpen)
                {
                    port.Close();
                    port.Open(PortName.SimpleName, _BaudRate, true);
                }
            }
        }

        /// <summary>
        /// XmlStream draws info from here.
        ///  S stream should change to reect new port/Type
        /// </summary>
        public virtual string Designation { get; set; }



        /// <summary>
        /// Minimum time a data stream must wait before sending new data - 
        /// this prevents overrunning the stream.  
        /// </summary>
        public virtual double MinDelay { get; set; }

        /// <summary>
        /// Determines format for output as defined by OutputDataStreamTypes.Quested
        /// Selectees include:
        /// "Solvivia Numbered" (Solvivia has field #s, see output generation code)
        /// "NMEA-0183"
        /// </summary>
        public virtual string Format { get; set; }

        /// <summary>
        /// Constructor.  Give everything "friendly" conditions
        /// </summary>
        public Output_Data_Stream_Base() 
        {
            // The port must exist before BaudRate is assigned, because the setter reads
            // port.IsOpen.
            port = new CommPort();
            Designation = "";
            Format = OutputDataStreamTypes.format[0];
            BaudRate = 4800;            // default
            MinDelay = 1000;            // default
        }

        /// <summary>
        /// Do output to stream.
        /// </summary>
        public virtual void DoOutput()
        {}


        /// <summary>
        /// Thread watchdog and delay.Possible race condition here with stream close.
        /// </summary>
        /// <param name="output_stream"></param>
        static private void OutputThreadLoop(Object output_stream)
        {            
            Output_Data_Stream_Base outputStream = (Output_Data_Stream_Base)output_stream;
            
            // EndThread is checked once per cycle, so stopping can take up to one MinDelay plus
            // one DoOutput to be noticed.
            while (!outputStream.EndThread)
            {                
                outputStream.DoOutput();
                // MinDelay is cast to whole milliseconds; e.g. 1000 gives a one-second pause
                // between outputs.
                TimeSpan t = new TimeSpan(0, 0, 0, 0, (int)outputStream.MinDelay);
                Thread.Sleep(t);
            }

            Trace.WriteLine("OutputStream Thread loop exit");
        }

        /// <summary>
        /// Start a separate thread for output.
        /// </summary>        
        public void Start()
        {
            OutputThread = new Thread(new ParameterizedThreadStart(OutputThreadLoop));
            OutputThread.Name = "OutputStream Thread:_" + Designation + "_" + port.SimpleName;
            Trace.WriteLine(OutputThread.Name);
            EndThread = false;
            OutputThread.Start(this);            // Pass this data_stream in as parameter
            Trace.WriteLine("StartOutputThread Done");
        }

        /// <summary>
        /// Stop the output thread and port.
        /// </summary>
        public void Stop()
        {
            Trace.WriteLine("OutputStream Stop");
            // Set before joining so the loop ends on its own; Abort is used only if it has not
            // exited within 5 seconds.
            EndThread = true;
            Trace.WriteLine("OutputStream Stopping Thread");

            // Any exception during stop is swallowed, so Stop never throws. A thread that was
            // never started is skipped and the port is still closed.
            try
            {
                // Wait for the thread to stop (5s):
                if (OutputThread != null && OutputThread.ThreadState != System.Threading.ThreadState.Stopped && !OutputThread.Join(5000))
                {
                    OutputThread.Abort();
                    Trace.WriteLine("OutputStream Thread had to be aborted");
                }

                Trace.WriteLine("OutputStream Thread stopped or aborted.");

                // The port is closed only after the thread is gone, so no write runs against a
                // closed port.
                port.Close();

                Trace.WriteLine("OutputStream Stop Done");
            }
            catch
            {}
        }

        ~Output_Data_Stream_Base()
        {
            // Asks a running loop to end when the object is finalized.
            EndThread = true;
        }
    }
}
