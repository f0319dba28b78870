using System;

namespace SolviVia.Communication
{
    /// <summary>
    /// This class provides a central location for logging communication statistics.
    /// </summary>
    public class CommStats
    {
        /// <summary>
        /// The last time we recived a frame.
        /// </summary>
        public DateTime LastReceptionTime {get; set;}

        /// <summary>
        /// The last time we transmittd a frame.
        /// </summary>
        public DateTime LastTransmissionTime
        {
            get { return _LastTransmissionTime;}
            // The assigned value is ignored and the current time is stored instead. Each set also
            // records the gap in milliseconds since the previous set.
            set
            {
                TimeBetweenTransmissions = (DateTime.Now - _LastTransmissionTime).TotalMilliseconds;
                _LastTransmissionTime = DateTime.Now;
            }
        }
        public double TimeBetweenTransmissions {get; set;}

        public CommStats()
        {
            LastReceptionTime = DateTime.Now;
            // The backing field is seeded first so the setter below measures against now. The next
            // line then resets the gap to 0.
            _LastTransmissionTime = DateTime.Now;
            LastTransmissionTime = DateTime.Now;
            TimeBetweenTransmissions = 0; //in milliseconds
        }

        /// <summary>
        /// The turn around time since we received the last frame.
        /// </summary>
        public double CurrentTurnAroundTime {get; set;}

        /// <summary>
        /// The number of consecutive responses missed from a device.
        /// </summary>
        public ulong ConsecutiveMissedResponseCount {get; set;} 
        public ulong TotalMissedResponseCount {get; set;}
        private DateTime _LastTransmissionTime;

        /// <summary>
        /// Count the number of attempted transmissions.
        /// </summary>
        public ulong CountTX { get; set; }

        /// <summary>
        /// Count the number of attempted receptions (timeouts also count)
        /// </summary>
        public ulong CountRX {get; set;}        
    }
}
