using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SolviVia;
using SolviVia.UI;
using SolviVia.Util;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for DepthSensorSettingsAdvancedDisplay.xaml
    /// </summary>
    public partial class DepthSensorSettingsAdvancedDisplay : Window
    {
        /// <summary>
        /// Calibration labels take the unit symbol once, at construction; changing the length unit
        /// later does not relabel an open window.
        /// </summary>
        private ROV _ROV;
        private Data data;

        public DepthSensorSettingsAdvancedDisplay()
        {
            InitializeComponent();
            SetDisplayLabels();
        }
        private void SetDisplayLabels()
        {
            this.DepthOffsetLabel.Content = "Depth Offset " + '(' + PhysicalUnits.Length_Symbol + ')';
            this.CalibrationDistanceLabel.Content = "Set Calibration Distance " + '(' + PhysicalUnits.Length_Symbol + ')';
            this.UseCustomConversion.Content = "Use Custom Conversion " + '(' + PhysicalUnits.Length_Symbol + "/mbar)";
        }
        /// <summary>
        /// gets or sets the associated ROV.
        /// </summary>
        public ROV ROV
        {
            get { return _ROV; }
            set
            {
                _ROV = value;
                // A fresh Data per assignment clears both calibration marks to zero. The static
                // calibration distance carries over.
                data = new Data(_ROV);
                this.DataContext = data;
                // Update reads ROV.navigation, so it must not run before ROV has been assigned.
                this.Update();
            }
        }
        /// <summary>
        /// Updates the display in this window.
        /// </summary>
        public void Update()
        {
            this.RawPressureDisplay.Content = ROV.navigation.RawPressure.ToString("F2") + " mBar";
            // Water pressure is raw minus zero offset, e.g. 1213.25 - 1013.25 = 200.00 mBar.
            this.WaterPressureDisplay.Content = (ROV.navigation.RawPressure - ROV.navigation.PressureZeroOffset).ToString("F2") + " mBar";
            this.DepthDisplay.Content = PhysicalUnits.Length(ROV.navigation.Depth).ToString("F2") + " " + PhysicalUnits.Length_Symbol;

        }
        private void Mark1_Click(object sender, RoutedEventArgs e)
        {
            // Marks store raw pressure; the zero offset cancels out in the difference used for the
            // factor.
            data.Pressure1 = ROV.navigation.RawPressure;
            this.Mark1PressureDisplay.Content = data.Pressure1.ToString("F2") + " mBar";
            // Recomputing after each mark is harmless: while the other mark is still zero the
            // calculation returns without change.
            data.CalculateCustomConversion();
        }

        private void Mark2_Click(object sender, RoutedEventArgs e)
        {
            data.Pressure2 = ROV.navigation.RawPressure;
            Mark2PressureDisplay.Content = data.Pressure2.ToString("F2") + " mBar";
            data.CalculateCustomConversion();
        }

        private void ZeroOffset_Set_Click(object sender, RoutedEventArgs e)
        {
            ROV.navigation.PressureOffset_Set();
        }

        /// <summary>
        /// Data object for display binding
        /// </summary>
        private class Data : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// The ROV object linked to this data.
            /// </summary>
            private ROV ROV;

            /// <summary>
            /// Static, so the distance, held in base length units, survives closing and reopening
            /// the window.
            /// </summary>
            private static double _CalibrationDistance = 2;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="rov"></param>
            public Data(ROV rov)
            {
                ROV = rov;
            }
            /// <summary>
            /// Gets or sets the static physical constant of gravity.
            /// </summary>
            public double Gravity
            {
                get
                {
                    return PhysicalUnits.Gravity;
                }
                set
                {
                    PhysicalUnits.Gravity = value;
                }
            }
            /// <summary>
            /// Gets or sets the offset of the depth sensor.
            /// </summary>
            public double DepthOffset
            {
                get
                {
                    return PhysicalUnits.Length(ROV.navigation.DepthOffset);
                }
                set
                {
                    ROV.navigation.DepthOffset = PhysicalUnits.LengthInverse(value);
                }
            }
            /// <summary>
            /// Gets or sets the custom conversion factor from pressure to depth.
            /// </summary>
            public double CustomDepthConversion
            {
                get
                {
                    return PhysicalUnits.Length(ROV.navigation.CustomDepthConversion);
                }
                set
                {
                    ROV.navigation.CustomDepthConversion = PhysicalUnits.LengthInverse(value);
                    // Only this property notifies, so the bound entry box refreshes when the
                    // factor is computed from the marks.
                    OnPropertyChanged("CustomDepthConversion");
                }
            }
            /// <summary>
            /// Gets or sets the option of using a custom depth conversion from Pressure to Length.  Normally the conversion
            /// factor is set based on the use of seawater and return in meters.  If a different fluid is used, or a different length
            /// (such as feet) is desired, a custom conversion can be set and is usually accomplished by setting two points a known
            /// distance apart and recording the pressure difference between them.
            /// </summary>
            public bool UseCustomDepthConversion
            {
                get
                {
                    return ROV.navigation.UseCustomDepthConversion;
                }
                set
                {
                    ROV.navigation.UseCustomDepthConversion = value;
                }
            }
            /// <summary>
            /// the distance to use when setting conversion points
            /// </summary>
            public double CalibrationDistance
            {
                get { return PhysicalUnits.Length(_CalibrationDistance); }
                set
                {
                    // Stored in base units; changing it with both marks set recalculates the
                    // factor at once.
                    _CalibrationDistance = PhysicalUnits.LengthInverse(value);
                    CalculateCustomConversion();
                }
            }
            /// <summary>
            /// the raw pressure sensor value for the fist reference point
            /// </summary>
            public double Pressure1;
            /// <summary>
            /// the raw pressure sensor value for the second reference point
            /// </summary>
            public double Pressure2;
            /// <summary>
            /// Calculate the value the CustomConversion Value from the two calibration points.
            /// </summary>
            public void CalculateCustomConversion()
            {
                // Equal readings would divide by zero. A zero reading counts as not yet marked, so
                // a real reading of exactly 0 is never used.
                if(Pressure1 == Pressure2 || Pressure1 == 0 || Pressure2 == 0)
                {
                    return;
                }
                // CalibrationDistance returns display units and the setter converts back. Example:
                // 2 m between 1013.25 and 1213.25 mBar gives 2 / 200 = 0.01 m/mbar. Abs makes the
                // mark order irrelevant.
                CustomDepthConversion = CalibrationDistance/Math.Abs(Pressure2 - Pressure1);
            }

            /// <summary>
            /// standard implementation of property changed event.
            /// </summary>
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// standard implementation of property changed event.
            /// </summary>
            /// <param name="name"></param>
            protected void OnPropertyChanged(string name)
            {
                System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
                }
            }
        }
    }
}
