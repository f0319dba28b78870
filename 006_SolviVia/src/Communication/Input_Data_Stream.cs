using System;
using System.Collections.Generic;
using System.Net.Sockets;

using SolviVia.Mathematics.Geometry;
using SolviVia.Util;

namespace SolviVia.Communication
{
    /// <summary>
    /// List of streams that are used.
    /// </summary>
    public static class InputDataStreamTypes
    {
        /// <summary>
        /// The index of each entry matches StreamFunctions, so the two must be changed together.
        /// </summary>
        public static String[] functions = 
        {
            "ROV Position",
            "Other Platfrom Position",
            "Tether Payout"
        };

        /// <summary>
        /// If a change is made here in terms of function, one most also change the 
        /// streams definition.
        /// </summary>
        public static Type[] types =
        {
            typeof(Input_Data_Stream_Base),
            typeof(Input_Data_Stream_NMEA0183_Device),
            typeof(Input_Data_Stream_NMEA0183_Device_PayoutSheave),
            typeof(Input_Data_Stream_NMEA0183_Device_PositioningSystem),
            typeof(Input_Data_Stream_Base)
        };

        public enum StreamFunctions
        {
            ROV_Position = 0,
            Other_Platform_Position = 1,
            Tether_Payout = 2            
        }

    }

    /// <summary>
    /// Inherits from SerializableDictionary so that it can be taken into vrGui.
    /// </summary>
    public class InputDataStreamDictionary: SerializableDictionary<string, Input_Data_Stream_Base>
    {
        public InputDataStreamDictionary()
        {
            // This is set in the constructor so that both serializing and deserializing see the
            // derived stream types.
            AdditionalTypes = InputDataStreamTypes.types;
        }
    }
}
