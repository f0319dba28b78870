using System;
using System.Globalization;

namespace SolviVia.Mathematics.Geometry
{
    /// <summary>
    /// Holds the angle in radians. Every other unit is converted on access.
    /// </summary>
    public class Angle
    {
        private double a;	// assumed to be in radian
        public Angle()
        {
            a = 0;
        }
        public Angle(double angleRadians)
        {
            a = angleRadians;
        }
        /// <summary>
        /// Assigns the angle based on the angle format in NMEA0813: ddmm.m --- "2742.8271" is a latitude of 27 degrees, 42.8271 minutes
        /// </summary>
        /// <param name="NMEA0813_ddmm_m"></param>
        public void FromNMEA0183(string NMEA0813_ddmm_m)
        {
            string sd = "";
            int len = 2;
            // Index 5 being '.' means three degree digits: "12311.5" gives 123 degrees and 11.5
            // minutes. Strings shorter than 6 characters throw IndexOutOfRangeException.
            if (NMEA0813_ddmm_m[5] == '.') len = 3;	// some angles have 3 characters for degrees
            for (int i = 0; i < len; i++)
                sd += NMEA0813_ddmm_m[i];
            double d = double.Parse(sd, CultureInfo.InvariantCulture);

            string sm = NMEA0813_ddmm_m.Substring(len);
            double m = double.Parse(sm, CultureInfo.InvariantCulture);

            // "2742.8271" gives 27 + 42.8271/60 = 27.71379 degrees. The result is always positive,
            // and the sign comes only from ns_ew.
            dms2rad(out a, d, m, 0);
        }

        /// <summary>
        /// Create an angle based on the angle format in NMEA0813: ddmm.m --- "2742.8271" is a latitude of 27 degrees, 42.8271 minutes
        /// </summary>
        /// <param name="NMEA0813_ddmm_m"></param>
        public Angle(string NMEA0813_ddmm_m)
        {
            FromNMEA0183(NMEA0813_ddmm_m);
        }
        /// <summary>
        /// Create an angle based on the angle format in NMEA0813: ddmm.m --- "2742.8271" is a latitude of 27 degrees, 42.8271 minutes
        /// </summary>
        /// <param name="NMEA0813_ddmm_m">NMEA format latitude or longitude degrees and minutes</param>
        /// <param name="ns_ew">n,N,e,E change degrees to positive; s,S,w,W change degrees to negative</param>
        public Angle(string NMEA0813_ddmm_m, char ns_ew)
        {
            FromNMEA0183(NMEA0813_ddmm_m);
            // Any other character, including 'n' or 'e', leaves the angle positive.
            if (ns_ew == 's' || ns_ew == 'S' || ns_ew == 'w' || ns_ew == 'W')
                a = -a;
        }
        public Angle(double d, double m, double s)
        {
            dms2rad(out a, d, m, s);
        }
        public Angle(double x1, double y1, double x2, double y2)
        {
        }
        public static void dms2rad(out double r, double d, double m, double s)
        {
            // Example: d=27, m=30, s=0 gives 27.5 degrees, which is 0.479966 rad.
            r = (d + m / 60 + s / 3600) * Math.PI / 180.0;
        }
        public static void rad2dms(double r, out double d, out double m, out double s)
        {
            var y = r * 180.0 / Math.PI;
            // The cast truncates toward zero, so a negative angle gives all parts negative: -27.5
            // degrees gives d=-27, m=-30, s=0.
            d = (int)y;
            y -= d;
            y *= 60;
            m = (int)y;
            y -= m;
            y *= 60;
            s = y;
        }
        /// <summary>
        /// Returns just degrees and minutes (includes fractional part)
        /// </summary>
        /// <param name="r"></param>
        /// <param name="d"></param>
        /// <param name="m"></param>
        public static void rad2dm(double r, out double d, out double m)
        {
            var y = r * 180.0 / Math.PI;
            d = (int)y;
            y -= d;
            y *= 60;
            m = y;
        }
        public static Angle operator +(Angle a1, Angle a2)
        {
            return new Angle(a1.a + a2.a);
        }
        public static Angle operator -(Angle a1, Angle a2)
        {
            return new Angle(a1.a - a2.a);
        }
        public static implicit operator double(Angle a)
        {
            return a.a;
        }
        /// <summary>
        /// The result is in degrees within [-180, 180]. Example: 350 - 10 = 340 becomes -20.
        /// </summary>
        public static double NormalizedSubtraction_deg(double a1, double a2)
        {
            double diff = a1 - a2;
            while (diff < -180)
                diff += 360;
            while (diff > 180)
                diff -= 360;
            return diff;
        }
        public double rad { get { return a; } set { a = value; } }
        public Angle azimuth
        {
            get
            {
                Angle v = new Angle(this.a);
                // 2π is added only once, so angles below -2π stay negative.
                if (v.a < 0) v.a += 2 * Math.PI;
                return v;
            }
        }
        public double deg
        {
            get { return a * 180.0 / Math.PI; }
            set { a = value * Math.PI / 180.0; }
        }
        /// <summary>
        /// Total arc minutes, not the minute part: 1 degree reads as 60.
        /// </summary>
        public double min
        {
            get
            {
                double v = this.a * 180.0 / Math.PI;
                return v * 60;
            }
            set
            {
                double v = value / 60.0;
                this.a = v * Math.PI / 180.0;
            }
        }
        public double sec
        {
            get
            {
                double v = this.a * 180.0 / Math.PI;
                return v * 3600;
            }
            set
            {
                double v = value / 3600.0;
                this.a = v * Math.PI / 180.0;
            }
        }
        /// <summary>
        /// 27.5 degrees reads as 2730.0. The setter splits by integer division: 2742.8271 gives
        /// d=27, m=42.8271.
        /// </summary>
        public double ddmm_m
        {
            get
            {
                double d;
                double m;
                rad2dm(a, out d, out m);
                return d * 100.0 + m;
            }
            set
            {
                int d = ((int)value / 100);
                double m = value - d * 100;
                dms2rad(out a, d, m, 0);
            }
        }
        /// <summary>
        /// you can assign a new value to d - this will adjust "a" such that you get a new degree value without altering the minutes
        /// </summary>
        public int d
        {
            get
            {
                double d, m, s;
                rad2dms(a, out d, out m, out s);
                return (int)d;
            }
            // Keeps the current minutes and seconds and replaces only the degrees.
            set
            {
                double d, m, s;
                rad2dms(a, out d, out m, out s);
                d = value;
                dms2rad(out a, d, m, s);
            }
        }
        /// <summary>
        /// you can assign a new value to m - this will adjust "a" such that you get a new minute value without altering degrees
        /// </summary>
        public int m
        {
            get
            {
                double d, m, s;
                rad2dms(a, out d, out m, out s);
                return (int)m;
            }
            set
            {
                double d, m, s;
                rad2dms(a, out d, out m, out s);
                m = value;
                dms2rad(out a, d, m, s);
            }
        }
        /// <summary>
        /// you can assign a new value to s
        /// </summary>
        public double s
        {
            get
            {
                double d, m, s;
                rad2dms(a, out d, out m, out s);
                return s;
            }
            set
            {
                double d, m, s;
                rad2dms(a, out d, out m, out s);
                s = value;
                dms2rad(out a, d, m, s);
            }
        }
    }
}
