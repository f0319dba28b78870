/*
 * Disposes a serial port while tolerating exceptions thrown when its underlying stream is
 * released. It reads the base class's non-public internalSerialStream field by reflection and
 * disposes that stream inside a catch-all that only traces. It then always runs the base disposal.
 */
using System.IO.Ports;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace SolviVia.Communication
{
    /// <summary>
    /// CommPort holds its port as this type.
    /// </summary>
    public class SerialPort_SafeDispose : SerialPort
    {
        public  SerialPort_SafeDispose(string name) : base(name) { }
        public SerialPort_SafeDispose() : base() { }

        protected override void Dispose(bool disposing)
        {
            FieldInfo fi = typeof(SerialPort).GetField("internalSerialStream", BindingFlags.NonPublic | BindingFlags.Instance);
            // If reflection finds no such field, stream stays null and only the base disposal
            // runs.
            Stream stream = fi == null ? null : (Stream)fi.GetValue(this);
            if (stream != null)
            {
                try
                {
                    stream.Dispose();
                }
                catch
                {
                    Trace.WriteLine("Commport Caught Access Violation, most likely USB disconnect");
                }
            }
            base.Dispose(disposing);
        }

    }
}
