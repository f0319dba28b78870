using System.Xml.Serialization;

namespace SolviVia
{
    /// <summary>
    /// Thruster driven through the accessory module. Deadband, limit, slew and inversion map onto
    /// the servo settings, so the servo logic shapes the thrust.
    /// </summary>
    public class ExternalThruster : PAM_AccessoryModule, IThruster
    {
        #region IThruster

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        [XmlIgnore]
        public int Target { get; set; }

        /// <summary>
        /// Gets or sets the actual.
        /// </summary>
        /// <value>The actual.</value>
        [XmlIgnore]
        public int Actual { get; set; }

        /// <summary>
        /// Gets or sets the deadband.
        /// </summary>
        /// <value>The deadband.</value>
        public double Deadband { get { return ServoDeadBand; } set { ServoDeadBand = value; } }

        /// <summary>
        /// Gets or sets the maxlimit.
        /// </summary>
        /// <value>The maxlimt.</value>
        public double Max_limit_set { get { return ServoMaxLimit; } set { ServoMaxLimit = value; } }
        
        /// <summary>
        /// Gets or sets the maxlimit.
        /// </summary>
        /// <value>The maxlimt.</value>
        [XmlIgnore]
        public double Max_limit_actual { get; set; }

        /// <summary>
        /// Gets or sets the slew.
        /// </summary>
        /// <value>The slew.</value>
        public double Slew_rate { get { return Slew; } set { Slew = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether [invert thruster rotation].
        /// </summary>
        /// <value><c>true</c> if [invert thruster rotation]; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool InvertThrusterRotation { get { return InvertServo; } set { InvertServo = value; } }

        #endregion
    }
}
