using System.Linq;

namespace SolviVia
{
    /// <summary>
    /// Simple auto manage.
    /// </summary>
    public class AutoMode
    {
        /// <summary>
        /// Marks Target as disengaged.
        /// </summary>
        public const short OFF = -1;

        private bool       _EngagementToggleFlag;        
        public int Target 
        { 
            get;
            set;
        }
        /// <summary>
        /// Holds pid constants, terms and mode.
        /// </summary>
        public PID pid
        {
            get;
            set;
        }

        /// <summary>
        /// Reading returns the flag and clears it, so each toggle request is seen by exactly one
        /// reader; a second read returns false.
        /// </summary>
        public bool EngagementToggleFlag
        {
            get
            {
                bool tempflag = _EngagementToggleFlag;
                _EngagementToggleFlag = false;
                return tempflag;
            }
            
            set
            {
                _EngagementToggleFlag = value;
            }
        }

        public AutoMode()
        {
            pid = new PID();
        }
    }

    /// <summary>
    /// PID gets loaded from xml when Camera is configured. 
    /// </summary>
    public class PID
    {
        public double RawOutput { get; set; }  // notdimensionless - may want to add another PID-type controller that gets loaded from a dimensionless sensor like vision
        
        /// <summary>
        /// Gains stored as P, I, D, K at indices 0 to 3.
        /// </summary>
        double[] paramerters;
        /// <summary>
        /// Error terms stored as P, I, D at indices 0 to 2; there is no error term for K.
        /// </summary>
        double[] errorTerms;

        /// <summary>
        /// Proportional param
        /// </summary>
        public double P
        {
            get
            {
                return paramerters[0];
            }

            set
            {
                paramerters[0] = value;
            }
        }
        
        /// <summary>
        /// Proportional error : last value
        /// </summary>
        public double P_error
        {
            get
            {
                return errorTerms[0];
            }

            set
            {
                errorTerms[0] = value;
            }
        }

        /// <summary>
        /// Integral param
        /// </summary>
        public double I
        {
            get
            {
                return paramerters[1];
            }

            set
            {
                paramerters[1] = value;
            }
        }

        /// <summary>
        /// Integral error : accumulated value
        /// </summary>
        public double I_error
        {
            get
            {
                return errorTerms[1];
            }

            set
            {
                errorTerms[1] = value;
            }
        }


        /// <summary>
        /// Deriative param
        /// </summary>        
        public double D
        {
            get
            {
                return paramerters[2];
            }

            set
            {
                paramerters[2] = value;
            }
        }

        /// <summary>
        /// Derivative error : accumulated value
        /// </summary>
        public double D_error
        {
            get
            {
                return errorTerms[2];
            }

            set
            {
                errorTerms[2] = value;
            }
        }

        /// <summary>
        /// Scaling param
        /// </summary>        
        public double K
        {
            get
            {
                return paramerters[3];
            }

            set
            {
                paramerters[3] = value;
            }
        }
        /// <summary>
        /// Arrays must be created here because every property indexes them; all gains and errors
        /// start at zero.
        /// </summary>
        public PID()
        {
            paramerters = new double[4];
            errorTerms = new double[3];
        }
    }
}
