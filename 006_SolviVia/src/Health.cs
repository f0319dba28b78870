/*
 * Holds device health readings as plain settable properties; only InternalHumidity checks its
 * input.
 */
namespace SolviVia
{
	public class Health
	{
        private int _InternalHumidity;

        public double InternalTemp {get; set;}
        public int InternalHumidity 
        {
            get { return _InternalHumidity; }
            set
            {
                // Values outside 0 to 100, such as 120 or -1, are dropped silently and the last
                // accepted value is kept.
                if (value >= 0 && value <= 100) _InternalHumidity = value;
            }
        }
        public int CommunicationErrorCount {get; set;}
        public int MaxiumDepth {get; set;}
        public int MaximumHumidity {get; set;}
        public int TotalRuntime {get; set;}
	}
}
