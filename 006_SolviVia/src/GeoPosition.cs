/*
 * Holds a latitude and longitude as Angle objects, filled from NMEA 0183 ddmm.m numbers plus
 * hemisphere letters, and formats them back as degrees and decimal minutes with a hemisphere
 * suffix. The Angles are created only by the first FromNMEA0183 call, so Valid and both ToString
 * methods depend on that call having been made.
 */
using System;
using SolviVia.Mathematics.Geometry;

namespace SolviVia
{
    /// <summary>
    /// NMEA (National Marine Electronics Association)
    /// 
    /// <----------NMEA-0183 format---------->
    /// ($ddmm.mmmm),($dddmm.mmmm), etc...
    /// ($) magnitude
    /// (ddmm) degree-minute
    /// (.mmmm) minute.decimal
    /// (,) next data...
    /// </summary>
    public class GeoPosition
    {
        private Angle Lat, Lon;

        public GeoPosition() { }

        public GeoPosition(double Lat_NMEA0813_ddmm_m, char ns, double Lon_NMEA0813_ddmm_m, char ew)
        {
            
            FromNMEA0183(Lat_NMEA0813_ddmm_m, ns, Lon_NMEA0813_ddmm_m, ew);
        }

        public void FromNMEA0183(double Lat_NMEA0813_ddmm_m, char ns, double Lon_NMEA0813_ddmm_m, char ew)
        {
            if (Lat == null)
                Lat = new Angle();
            if (Lon == null)
                Lon = new Angle();

            Lat.ddmm_m = Lat_NMEA0813_ddmm_m;
            Lon.ddmm_m = Lon_NMEA0813_ddmm_m;

            // South and west are stored as negative radians; both letter cases are accepted, and
            // any other letter leaves the value positive.
            if (ns == 's' || ns == 'S')
                Lat.rad = -Lat.rad;

            if (ew == 'w' || ew == 'W')
                Lon.rad = -Lon.rad;
        }

        public string ToString_Lat()
        {
            double deg, minute;

            // The magnitude is formatted and the sign checked separately, so a negative latitude
            // prints as positive degrees and minutes followed by S.
            Angle.rad2dm(Math.Abs(Lat.rad), out deg, out minute);

            // Degrees are padded to three digits and minutes to two whole digits and four
            // decimals.
            string S = deg.ToString("000") + '°' + ' ' + minute.ToString("00.0000") + '\'';
            if (Lat.rad >= 0) S += " N";
            else S += " S";

            return S;
        }

        public string ToString_Lon()
        {
            double deg, minute;

            Angle.rad2dm(Math.Abs(Lon.rad), out deg, out minute);

            string S = deg.ToString("000") + '°' + ' '  + minute.ToString("00.0000") + '\'';
            if (Lon.rad >= 0) S += " E";
            else S += " W";

            return S;
        }
        
        public bool Valid
        {
            get
            {
                // Only FromNMEA0183 creates the Angles, so the default constructor leaves this
                // false, and the ToString methods would then dereference null.
                if (Lat != null && Lon != null) return true;
                return false;
            }
        }

        public override string ToString()
        {
            return ToString_Lat() + ' ' + ToString_Lon();
        }
    }
}
