/*
 * Holds a flat set of tuning numbers as public double fields, each with a default, in a class that
 * XmlSerializer can write out and read back as one XML document.
 */
using System;
using System.Xml.Serialization;

namespace ixriTo {
    /// <summary>
    /// The XML root element must have this exact name for XmlSerializer to deserialize it into this
    /// class.
    /// </summary>
    [XmlRoot("Cockpit_EngineRoomDefault_Data")]
    [Serializable]
    public class Cockpit_EngineRoomDefault_Data {
        /// <summary>
        /// This field has no initializer, so it starts at 0 unless the XML supplies a value. The
        /// same holds for Absolute_Power_min.
        /// </summary>
        public double AutoDepth_D;
        public double Absolute_Power_min;
        public double PortStarboard_Slew = .05;
        public double PortStarboard_DeadBand = .35;
        public double PortStarboard_MaxLimit = .95;
        public double Vertical_Slew = .0031;
        public double Vertical_DeadBand = .4;
        public double Vertical_MaxLimit = 1;
        public double AutoDepth_P = -0.02;
        public double AutoDepth_I = -0.0004;
        public double AutoDepth_Limit= 1;
        public double AutoHeading_P= .03;
        public double AutoHeading_I = .001;
        public double AutoHeading_D = .6;
        public double AutoHeading_Limit = .1;
        public double Power_Trigger_Voltage = 53;
        public double Power_Trigger_Current = 16;
        public double Power_Limit_Voltage = 1e-3;
        public double Power_Recover_Voltage = 1e-3;
        public double Power_Limit_Current = 1.5e-2;
        public double Power_Recover_Current = 1e-2;
        public double Power_Trigger_Thrust = 1e-1;
        public double PowerAvailable_MaxThrust_clamp = .7;
        public double PowerAvailable_MaxThrust_increment = 0.011;
        /// <summary>
        /// When an XML file lacks some of these fields, they keep the initializer values shown
        /// here, because XmlSerializer calls the parameterless constructor before it fills fields.
        /// </summary>
        public double Absolute_Power_max = 1;

    }
}
