using System.IO.Ports;

namespace SolviVia.Communication
{
    /// <summary>
    /// Adds no members; CommPort holds its port as this type.
    /// </summary>
    public class SerialPort_SafeDispose : SerialPort
    {
    }
}
