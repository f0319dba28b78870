/*
 * Holds user power limits, tuning values and tether and 12 V readings as plain properties with no
 * logic of their own.
 */
namespace SolviVia
{
    /// <summary>
    /// Power manager, loosely based on maestro.
    /// </summary>
    public class PowerManager
    {
        //=============
        // User preferences:
        //=============
        public double Absolute_Power_min { get; set; }
        /// <summary>
        /// The min and max are stored separately, and nothing here checks that min is not above
        /// max.
        /// </summary>
        public double Absolute_Power_max { get; set; }

        //=======================
        // Magic numbers, gettested to perfect this behavior.
        //=======================
        public double PowerAvailable { get; set; }
        /// <summary>
        /// These limits and step sizes are only stored here; this class never applies them to
        /// PowerAvailable.
        /// </summary>
        public double Current_LimitMax { get; set; }
        public double Voltage_LimitMin { get; set; }
        public double ThrustDelta_LimitMax { get; set; }
        public double PowerAvailable_Voltage_decrement { get; set; }
        public double PowerAvailable_Voltage_increment { get; set; }
        public double PowerAvailable_Current_decrement { get; set; }
        public double PowerAvailable_Current_increment { get; set; }
        public double PowerAvailable_MaxThrust_clamp { get; set; }
        public double PowerAvailable_MaxThrust_increment { get; set; }
        /// <summary>
        /// Readings are kept exactly as assigned, with no unit conversion or range check.
        /// </summary>
        public double Voltage_Tether { get; set; }       
        public double Voltage_12v { get; set; }
        public double Current_12v { get; set; }

        public double Tether_voltage_drop { get; set; }       
        /// <summary>
        /// The empty constructor leaves every property at 0 until a caller assigns it.
        /// </summary>
        public PowerManager()
        {
        }
    }    
}
