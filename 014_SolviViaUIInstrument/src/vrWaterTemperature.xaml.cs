/*
 * A WPF panel that tracks an ROV's water temperature, keeping a running minimum, maximum and mean
 * across every Update call and passing each through PhysicalUnits.Temp for display. The statistics
 * live in instance fields, so they accumulate for the life of the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SolviVia;
using SolviVia.Util;
using SolviVia.UI;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Interaction logic for vrWaterTemperature.xaml
    /// </summary>
    public partial class vrWaterTemperature : InstrumentBase, IInstrumentROV
    {
        /// <summary>
        /// These starting values must be beaten: max stays 0.0 until a reading exceeds it, min
        /// stays 100.0 until one falls below it.
        /// </summary>
        private double max = 0.0;
        private double min = 100.0;
        private double sum = 0.0;
        private UInt32 count = 0;

        public vrWaterTemperature()
        {
            InitializeComponent();

            // display initial value
            CurrentTemp.Content = PhysicalUnits.Temp(10.0) + " " + PhysicalUnits.Temp_Symbol;
        }

        public string InstrumentName
        {
            get
            {
                return "Water Temperature";
            }
        }

        public string LongDescription
        {
            get
            {
                return "Provides indication of any ROV system faults detected";
            }
        }

        public void Action()
        {
        }

        public override Rect? DefaultLocation
        {
            get
            {
                return new Rect(0, 0, this.Width, this.Height);
            }
        }

        public void Update(ROV rov)
        {
            double avg = 0.0;

            sum += rov.watertemp;

            avg = sum;

            if (rov.watertemp > max) max = rov.watertemp;
            if (rov.watertemp < min) min = rov.watertemp;

            // count has not yet been incremented for this reading, hence the plus one; first call
            // with 12.0 gives 12.0 / 1 = 12.0.
            avg = avg / (count + 1);

            MinDisplay.Content = PhysicalUnits.Temp(min).ToString("F1");
            MaxDisplay.Content = PhysicalUnits.Temp(max).ToString("F1");
            AverageDisplay.Content = PhysicalUnits.Temp(avg).ToString("F1");
            CurrentTemp.Content = PhysicalUnits.Temp(rov.watertemp).ToString("F1") + " " + PhysicalUnits.Temp_Symbol;
            // Incremented last so the divisor above already counted this reading.
            count++;
        }
    }
}
