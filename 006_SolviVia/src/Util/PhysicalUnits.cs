/*
 * Holds process-wide physical constants and unit settings, and converts temperatures and lengths
 * between SI and American units for display. The static constructor selects SI output, a fluid
 * density of 1025 and gravity of 9.80665. It then fills the Density table from a comma-separated
 * file in the user's local application data folder. Temp and Length convert SI input to the chosen
 * output system, and their Inverse forms convert back; under SI all four return the input
 * unchanged. Defining TRACE keeps this file's Trace calls compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace SolviVia.Util
{
    /// <summary>
    /// This class stores physical properties with default values and the ability to read fluid densities
    /// from a config file (fluid_density.txt).
    /// </summary>
    public static class PhysicalUnits
    {
        public enum UnitLength
        {
            Meter,
            Foot
        }

        public enum UnitTemperature
        {
            Celsius,
            Farenheit
        }

        public enum UnitSystem
        {
            SI,
            American,
        }
        /// <summary>
        /// Shared and static, so every load adds to the existing entries; a name loaded twice makes
        /// Add throw, and that line is traced as bad.
        /// </summary>
        public static Dictionary<string, double> Density=new Dictionary<string, double>();
        public static UnitSystem SystemForOutput
        {
            get;
            set;
        }

        static PhysicalUnits()
        {
            SystemForOutput = UnitSystem.SI;
            FluidDensity = 1025;
            Gravity = 9.80665;
            LoadDensities();
        }

        public static char DegreeSymbol
        {
            get
            {
                return '\u00B0';
            }
        }

        /// <summary>
        /// Example: 100 °C × 1.8 + 32 = 212 °F, and Temp_F2C gives (212 − 32) / 1.8 = 100 back.
        /// </summary>
        public static double Temp_C2F(double tempCelsius)
        {
            return tempCelsius * 1.8 + 32;
        }

        public static double Temp_F2C(double tempFarenheit)
        {
            return (tempFarenheit - 32) / 1.8;
        }

        public static string Temp_Symbol
        {
            get
            {
                char ds = DegreeSymbol;
                if (SystemForOutput == UnitSystem.American)
                {
                    return ds + "F";
                }
                else
                {
                    return ds + "C";
                }
            }
        }

        public static double Temp(double input)
        {
            if (SystemForOutput == UnitSystem.American)
            {
                input = Temp_C2F(input);
            }
            return input;
        }

        public static double TempInverse(double input)
        {
            if (SystemForOutput == UnitSystem.American)
            {
                input = Temp_F2C(input);
            }
            return input;
        }

        /// <summary>
        /// One foot is 0.3048 m, so 10 m / 0.3048 ≈ 32.81 ft.
        /// </summary>
        public static double Length_M2F(double lengthMeter)
        {
            return lengthMeter / 0.3048;
        }

        public static double Length_F2M(double lengthFeet)
        {
            return lengthFeet * 0.3048;
        }

        public static string Length_Symbol
        {
            get
            {
                if (SystemForOutput == UnitSystem.American)
                {
                    return "ft";
                }
                else
                {
                    return "m";
                }
            }
        }

        public static double Length(double input)
        {
            if (SystemForOutput == UnitSystem.American)
            {
                input = Length_M2F(input);
            }
            return input;
        }

        public static double LengthInverse(double input)
        {
            if (SystemForOutput == UnitSystem.American)
            {
                input = Length_F2M(input);
            }
            return input;
        }

        /// <summary>
        /// Each line is read as name,value; a first field containing '#' is skipped. A blank line,
        /// a missing value or an unparsable number throws inside the inner catch, is traced, and
        /// reading continues. A missing or unreadable file is swallowed by the outer catch, leaving
        /// Density unchanged.
        /// </summary>
        public static void LoadDensities(string fname)
        {
            try {
                 using (var sr = new StreamReader(fname))
                 while (!sr.EndOfStream)
                 {
                     string line = sr.ReadLine();
                    try {
                     var parts = line.Split(',');
                     if (!parts[0].Contains('#'))
                     {
                         Density.Add(parts[0], double.Parse(parts[1]));
                     }
                 }catch{
                     Trace.WriteLine("Bad line in file "+fname+" : "+line);
                 }}
             }catch{};
        }

        public static void LoadDensities()
        {
            // The path is joined with a literal backslash rather than Path.Combine.
            LoadDensities(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia\fluid_density.txt");
        }

        /// <summary>
        /// Navigation's pressure-to-depth factor is 100 / (FluidDensity × Gravity); with the
        /// defaults, 100 / (1025 × 9.80665) ≈ 0.00995.
        /// </summary>
        public static double FluidDensity
        {
            get;
            set;
        }

        public static double Gravity
        {
            get;
            set;
        }

        /// <summary>
        /// This is fixed and has no setter; Navigation starts its pressure zero offset at this
        /// value.
        /// </summary>
        public static double StandardAtmosphericPressure
        {
            get
            {
                return 1013;
            }
        }
        
    }
}
