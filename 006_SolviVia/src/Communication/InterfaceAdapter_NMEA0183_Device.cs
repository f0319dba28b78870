using System;
using System.Xml.Serialization;

using SolviVia.Util;

namespace SolviVia.Communication
{
    /// <summary>
    /// This is our serial comm port based NMEA-0183 interface adapter
    /// </summary>
    [Serializable]
    [XmlRootAttribute("InterfaceAdapter_NMEA0183_Device")]
    public class InterfaceAdapter_NMEA0183_Device : Input_Data_Stream_Base
    {
        /// <summary>
        /// A string is enough to have, the protocol parser will look at the string and extract
        /// the pertinent information out who cares what its constructed from
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string lastSentence;

        /// <summary>
        /// A string accumulator object that will save off packets until a sentence is complete
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        private NMEA0183_Protocol_Parser parser = new NMEA0183_Protocol_Parser();

        /// <summary>
        /// No param constructor for XML use
        /// </summary>
        public InterfaceAdapter_NMEA0183_Device()
        {
            // Defaults that stay in place when the XML omits these settings.
            BaudRate = 9600;
            PortName = new CommPortName();
            PortName.SimpleName = "COM15";
        }

        /// <summary>
        /// Overloaded base class method, this is the tickler I use to get notified by the port
        /// thread when some data arrives
        /// </summary>
        /// <param name="sender">Who is firing (Serial_Comm_Port_Connection)</param>
        /// <param name="dataArg">A data buffer + size for the user</param>
        public override void Port_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg)
        {
            byte[] buffer = dataArg.buffer;
            // Bytes are fed one at a time; the parser keeps partial sentences between calls, so a
            // sentence split across two reads is still assembled.
            foreach (byte data in buffer)
            {
                NMEA0183_Protocol_Parser.Status state = parser.Parse(data);

                // Only complete sentences the parser reports as valid are passed on; the other
                // statuses are ignored here.
                if (state == NMEA0183_Protocol_Parser.Status.SENTENCE_VALID)
                {
                    // Str is read at once, before the next byte goes to the parser.
                    HandleSentence(parser.Str);
                }
            }
        }

        /// <summary>
        /// Virtual method the derived class uses to actually handle a given sentence
        /// </summary>
        /// <param name="sentence"></param>
        public virtual void HandleSentence(string sentence)
        {
        }

    }
}
