using System;
using System.Xml.Serialization;
using SolviVia.Communication;

namespace SolviVia.Communication
{
    /// <summary>
    /// Capture GPS and other NMEA-0183 like devices. Note command interface is not handled.
    /// </summary>
    [Serializable()]
    [XmlRoot("Input_Data_Stream_NMEA0183_Device")]
    public class Input_Data_Stream_NMEA0183_Device : Input_Data_Stream_Base
    {
        /// <summary>
        /// Never set here; only parser.Str is passed on, to HandleSentence.
        /// </summary>
        [XmlIgnore]
        public string lastSentence;
        [XmlIgnore]
        NMEA0183_Protocol_Parser parser = new NMEA0183_Protocol_Parser();

        /// <summary>
        /// default constructor. Should never be called, but is needed for serializtion
        /// </summary>
        public Input_Data_Stream_NMEA0183_Device()
        {
            // NMEA-0183 devices default to 4800 baud; a loaded configuration replaces this and the
            // port name.
            BaudRate = 4800;
            PortName = new CommPortName();
            PortName.SimpleName ="COM15";       // This is just a random port.
        }       

        /// <summary>
        /// Called by CommPort when we get data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="dataArg"></param>
        public override void Port_ReceivedData(Object sender, SolviVia.Communication.CommPort.DataReceivedArgs dataArg)
        {
            // We should avoid allocations in receive functions:
            foreach (byte b in dataArg.buffer)
            {
                // Bytes are fed one at a time, so a sentence split across several receive buffers
                // is still assembled by the parser before it is reported.
                if (parser.Parse(b) == NMEA0183_Protocol_Parser.Status.SENTENCE_VALID)
                {
                    HandleSentence(parser.Str);
                }
            }
        }

        /// <summary>
        /// The base ignores every sentence; subclasses override this to pull out the fields they
        /// display.
        /// </summary>
        public virtual void HandleSentence(string sentence)
        {}
    }
}
