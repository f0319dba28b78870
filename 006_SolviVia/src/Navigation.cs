using SolviVia.Util;

namespace SolviVia
{
    public class MagneticCalibration
    {
        public double[] offset;
        public double[] coeffictents;
        public byte Flag;
        bool _TransferPending;
        public MagneticCalibration()
        {
            offset = new double[3];
            coeffictents = new double[3];
            Flag = 0;// be sure this byte is valid for transfer
        }

        /// <summary>
        /// Reading this property consumes the flag, so only the first reader after a set sees true.
        /// </summary>
        public bool TransferPending 
        {
            get
            {
                bool r= _TransferPending;
                _TransferPending = false;// clear the flag for the next reader.
                return r;
            }
            set
            {
                _TransferPending = value;
                // Any assignment sets Flag, even an assignment of false. Flag is never cleared
                // here.
                Flag = 0xA5;// notify the vehiclepacket that there is something to do
            }
        }
    }

    /// <summary>
    /// Stores vehicle navigation data
    /// </summary>
    public class Navigation
    {
        const double RAWPRESSURE_ZERO_LIMIT_mBAR = 1100;
        double rawpressure;

        public bool UseCustomDepthConversion { get; set; }
        public double CustomDepthConversion { get; set; }
        public double MagneticDeclination { get; set; }
        
        double pressure;
        double pressure_zero;

        public bool AllowAutoZero = true;
        public MagneticCalibration CompassCalibration;
        public double[] Orientation;        // Euler Angles  (Roll, Pitch, Yaw)
        public double[] Accel_rotation;     // Roll, Pitch, & Yaw acceleration
        public double[] Accel_linear;       // Surge/Sway/Heave
        public double[] Pos;                // x,y,z-axis     (depth in z Axis)
        public GeoPosition GeoPos;

        public double MagneticRaw { get; set; }


        /// <summary>
        /// Raw (3-Axis) values which need proper calibration to become
        /// meaningful.
        /// </summary>
        public double[] Magnetometer_RAW;   // 3 Axis


        public Navigation()
        {

            Orientation = new double[3];        // Euler Angles  (Roll, Pitch, Yaw)
            Accel_rotation = new double[3];     // Roll, Pitch, & Yaw acceleration
            Accel_linear = new double[3];       // Surge/Sway/Heave
            Pos = new double[3];                // x,y,z-axis     (depth in z Axis)
            Magnetometer_RAW = new double[3];   // 3 Axis 
            CompassCalibration = new MagneticCalibration();
            GeoPos = new GeoPosition();
            pressure = 0;
            pressure_zero = PhysicalUnits.StandardAtmosphericPressure;
            // This captures the density-based factor at construction time. Later changes to
            // FluidDensity or Gravity do not update CustomDepthConversion.
            CustomDepthConversion = PressureToDepthConversionFactor;
        }

        /// <summary>
        /// Gets or sets the vehicles yaw.  getter returns calibrated correctly (modulo 360),
        /// setter expects that the settee variable is the raw compass value.
        /// </summary>
        /// <value>The yaw in degrees.</value>
        public double Yaw
        {
            get { return Orientation[2]; }
            set {
                MagneticRaw = value;

                // Example: a raw value of 5 with a declination of 10 gives -5, which becomes 355.
                // A raw value of 370 with a declination of 0 gives 10.
                double cal_yaw = MagneticRaw - MagneticDeclination;
                if (cal_yaw > 360)
                {
                    cal_yaw %= 360;
                }
                if (cal_yaw < 0)
                {
                    cal_yaw = 360+cal_yaw;
                }
                Orientation[2] = cal_yaw;
            }
        }

        /// <summary>
        /// Gets or sets the pitch.
        /// </summary>
        /// <value>The pitch in Degrees.</value>
        public double Pitch
        {
            get { return Orientation[1]; }
            set { Orientation[1] = value; }
        }

        /// <summary>
        /// Gets or sets the roll.
        /// </summary>
        /// <value>The roll in degrees.</value>
        public double Roll
        {
            get { return Orientation[0]; }
            set { Orientation[0] = value; }
        }

        /// <summary>
        /// Gets or sets the yaw Acceleration.
        /// </summary>
        /// <value>Yaw Acceleration.</value>
        public double YawAcceleration
        {
            get { return Accel_rotation[2]; }
            set { Accel_rotation[2] = value; }
        }

        /// <summary>
        /// Gets or sets the pitch Acceleration.
        /// </summary>
        /// <value>pitch Acceleration.</value>
        public double PitchAcceleration
        {
            get { return Accel_rotation[1]; }
            set { Accel_rotation[1] = value; }
        }

        /// <summary>
        /// Gets or sets the roll Acceleration.
        /// </summary>
        /// <value>roll Acceleration.</value>
        public double RollAcceleration
        {
            get { return Accel_rotation[0]; }
            set { Accel_rotation[0] = value; }
        }


        /// <summary>
        /// Gets or sets the surge Acceleration.
        /// </summary>
        /// <value>surge Acceleration.</value>
        public double SurgeAcceleration
        {
            get { return Accel_linear[0]; }
            set { Accel_linear[0] = value; }
        }

        /// <summary>
        /// Gets or sets the sway Acceleration.
        /// </summary>
        /// <value>the sway Acceleration.</value>
        public double SwayAcceleration
        {
            get { return Accel_linear[1]; }
            set { Accel_linear[1] = value; }
        }

        /// <summary>
        /// Gets or sets the heave Acceleration.
        /// </summary>
        /// <value>Heave Acceleration.</value>
        public double HeaveAcceleration
        {
            get { return Accel_linear[2]; }
            set { Accel_linear[2] = value; }
        }

        /// <summary>
        /// Gets or sets the depth .
        /// </summary>
        /// <value>The depth in meters.</value>
        public double Depth
        {
            get { return Pos[2]; }
            set { Pos[2] = value; }
        }

        public double DepthToRawPressure(double depth_meters) 
        {
            
            // This is the inverse of the Pressure setter: remove DepthOffset, clamp at the
            // surface, then convert to pressure and add the zero. Example: 10 m with no offset at
            // the default factor gives about 1005.2 + 1013 = 2018.2.
            depth_meters -= DepthOffset;
            if (depth_meters<0)
            {
                depth_meters = 0;
            }
            var pbar=depth_meters / PressureToDepthConversionFactor;
            return pbar + PressureZeroOffset;
        }

        public double Pressure
        {
            get
            {
                return pressure;
            }

            set
            {
                // Pressure is stored relative to the zero offset. Depth is clamped at 0, so
                // readings just below the zero never produce a negative depth.
                rawpressure = value;
                pressure = rawpressure- PressureZeroOffset;
                var depth = pressure * PressureToDepthConversionFactor ;
                depth += DepthOffset;
                if (depth < 0)
                {
                    depth = 0;
                }
                Pos[2] = depth;
            }
        }

        /// <summary>
        /// Returns the pressure to depth conversion factor
        /// based on the physical units and it's local values
        /// Return static custom depth conversion factor if
        /// the "UseCustomDepthConverion" flag is true.
        /// </summary>
        public double PressureToDepthConversionFactor
        {
            get
            {
                if (UseCustomDepthConversion) { return CustomDepthConversion; }
                // Pressure is in mbar, and 1 mbar is 100 Pa, so depth = 100·p / (ρ·g). Example:
                // with the defaults 1025 and 9.80665, the factor is about 0.009948 m per mbar, so
                // 1000 mbar is about 9.95 m.
                return (100 / (PhysicalUnits.FluidDensity * PhysicalUnits.Gravity));
            }
        }

        public double PressureZeroOffset
        {
            get
            {
                return pressure_zero;
            }

            set
            {
                pressure_zero = value;
            }
        }

        public double DepthOffset { get; set; }

        public double RawPressure
        {
            get
            {
                return rawpressure;
            }

            set
            {
                // Setting RawPressure runs the full Pressure setter, which updates both the
                // relative pressure and the depth.
                Pressure = value;
            }
        }

        public void PressureOffset_Zero()
        {
            pressure_zero = 0;
        }

        public void PressureOffset_Set()
        {
            // A reading of 1100 or more leaves the zero unchanged. With a zero of 1013 and the
            // default factor, 1100 corresponds to about 0.87 m of water.
            if (rawpressure < RAWPRESSURE_ZERO_LIMIT_mBAR && AllowAutoZero)
            {
                pressure_zero = rawpressure;
            }
        }


        public void PressureOffset_Set(double value)
        {
            pressure_zero = value;
        }

    }
}
