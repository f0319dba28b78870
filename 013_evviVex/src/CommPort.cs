/*
 * Wraps a SerialPort. Open configures and opens it, Write sends raw bytes, and incoming bytes are
 * passed on as byte-array chunks through the ReceivedData event, which is raised on the thread
 * where SerialPort reports DataReceived rather than on the UI thread. Dispose and the finalizer
 * release the port.
 */
using System;
using System.IO.Ports;

namespace evviVex
{
    class CommPort : IDisposable
    {
        public const int DefaultBaudRate = 115200;
        SerialPort port = null;

        public CommPort ()
        {
            port = new SerialPort();
        }

        /// <summary>
        /// Closes any earlier connection before setting the new name and rate, and reports every
        /// exception as false instead of throwing. With WriteTimeout at 500 ms, a write that cannot
        /// finish in that time throws a TimeoutException. DiscardInBuffer drops bytes that were
        /// already buffered, so only data that arrives after opening reaches ReceivedData.
        /// </summary>
        public bool Open(string portName, int baudRate)
        {
            try
            {
                port.Close();
                port.PortName = portName;
                port.BaudRate = baudRate;
                port.DtrEnable = true;
                port.WriteTimeout = 500;
                port.DataReceived += this.port_SerialDataReceived;
                port.Open();
                port.DiscardInBuffer();
                return port.IsOpen;
            }
            catch
            {
                return false;
            }
        }

        public bool Open(string portname)
        {
            return Open(portname, CommPort.DefaultBaudRate);
        }

        public void Close()
        {
            port.Close();
        }


        /// <summary>
        /// Sends the whole array. SerialPort throws if the port is not open or the write times out.
        /// </summary>
        public void Write(byte[] buf)
        {
            port.Write(buf, 0, buf.Length);
        }

        public void Write(byte b)
        {
            byte[] b2 = new byte[1];
            b2[0] = b;
            port.Write(b2, 0, 1);
        }

        public class DataReceivedArgs : EventArgs
        {
            public byte[] buffer;
            public DataReceivedArgs(byte[] _buffer)
            {
                buffer = _buffer;
            }
        }

        public delegate void ReceivedDataHandler(object sender, DataReceivedArgs dataArg);
        public event ReceivedDataHandler ReceivedData;

        /// <summary>
        /// Reads whatever is available, in chunks, until the buffer is empty. A single message can
        /// therefore arrive split across several events. A chunk whose read throws is dropped, and
        /// the loop ends early once the port has been closed.
        /// </summary>
        void port_SerialDataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            while (port.BytesToRead > 0)
            {
                int cnt = port.BytesToRead;

                byte[] data = new byte[cnt];
                try { port.Read(data, 0, cnt); }
                catch { data = null; }

                if (data != null && ReceivedData != null)
                {
                    DataReceivedArgs args = new DataReceivedArgs(data);
                    ReceivedData(this, args);
                }
                if (!port.IsOpen)
                    break;
            }
        }
        public void Dispose ()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the port whether it is reached from Dispose or from the finalizer.
        /// </summary>
        protected virtual void Dispose (bool disposing)
        {
            if (port != null)
                port.Dispose();
        }
        ~CommPort ()
        {
            Dispose(false);
        }
    }
}
