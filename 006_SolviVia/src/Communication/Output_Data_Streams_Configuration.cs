/*
 * Names the one supported output format and the output stream classes, and defines a string-keyed
 * dictionary of output streams that carries those classes as its AdditionalTypes from construction
 * on.
 */
using System;
using SolviVia.Util;

namespace SolviVia.Communication
{
    #region OutputDataStreamTypes
    public static class OutputDataStreamTypes
    {
        public static string[] format = { ("NMEA-0183") };
        #region CONVERTERS
        public static Type[] types = { 
                typeof(Output_Data_Stream_Base), 
                typeof(Output_Data_Stream_NMEA0183)
                    };
        #endregion
    }
    #endregion
    #region OutputDataStreamDictionary
    public class OutputDataStreamDictionary : SerializableDictionary<string, Output_Data_Stream_Base>
    {
        public OutputDataStreamDictionary()
            : base()
        {
            AdditionalTypes = OutputDataStreamTypes.types;
        }
    }
    #endregion
}
