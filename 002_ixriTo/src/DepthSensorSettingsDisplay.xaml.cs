using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SolviVia;
using SolviVia.UI;
using SolviVia.Util;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for DepthSensorSettingsDisplay.xaml
    /// </summary>
    public partial class DepthSensorSettingsDisplay : System.Windows.Controls.UserControl
    {
        private ROV _ROV;
        private Data data;
        private DepthSensorSettingsAdvancedDisplay adw;

        /// <summary>
        /// Constructor
        /// </summary>
        public DepthSensorSettingsDisplay()
        {
            InitializeComponent();
            // The preset list is filled once from the density table at construction.
            foreach (string key in PhysicalUnits.Density.Keys)
            {
                this.DensitySelector.Items.Add(key);
            }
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
                data = new Data(_ROV);
                this.DataContext = data;
                // The indicator reflects the flag only here and when the advanced window closes.
                if (ROV.navigation.UseCustomDepthConversion)
                {
                    AdvancedSettingsInUseIndicator.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    AdvancedSettingsInUseIndicator.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        private void AdvancedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // A new window is made each time; ShowDialog blocks this handler until it closes.
            adw = new DepthSensorSettingsAdvancedDisplay();
            adw.Topmost = true;
            adw.Owner = System.Windows.Window.GetWindow(this);
            adw.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            adw.ROV = ROV;
            // The advanced window can toggle the custom conversion, so the indicator is refreshed
            // on close.
            adw.Closed += adw_Closed;
            adw.ShowDialog();
            
        }

        void adw_Closed(object sender, EventArgs e)
        {
            if (ROV.navigation.UseCustomDepthConversion)
            {
                AdvancedSettingsInUseIndicator.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                AdvancedSettingsInUseIndicator.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void ZeroOffset_Set_Click(object sender, RoutedEventArgs e)
        {
            ROV.navigation.PressureOffset_Set();
            // Data raises no change notifications, so the box is rewritten to show the new value.
            FixedValueAtmosphericPressure.Text = ROV.navigation.PressureZeroOffset.ToString();
        }
        public void Update()
        {
            // adw stays referenced after closing; only a visible window is refreshed.
            if (adw != null && adw.IsVisible)
            {
                adw.Update();
            }
            
        }
        private void Salt_Click(object sender, RoutedEventArgs e)
        {
            // The literal default stays unless the table holds more than two entries and has a
            // "Salt Water" key.
            double d = 1025.0;
            if(PhysicalUnits.Density.Count > 2)
            {
                try
                {
                    d = PhysicalUnits.Density["Salt Water"];
                }
                catch(KeyNotFoundException)
                {
                    // ignore....
                }
            }
            // FluidDensity is static, so this changes the density for every user of PhysicalUnits.
            data.FluidDensity = d;
            // Data raises no change notifications, so the bound box is written directly.
            this.DensityTextBox.Text = d.ToString();
        }

        private void Fresh_Click(object sender, RoutedEventArgs e)
        {
            double d = 1000.0;
            if (PhysicalUnits.Density.Count > 2)
            {
                try
                {
                    d = PhysicalUnits.Density["Fresh Water"];
                }
                catch (KeyNotFoundException)
                {
                    // ignore...
                }
            }
            data.FluidDensity = d;
            this.DensityTextBox.Text = d.ToString();
        }

        private void DensitySelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a preset writes only the text box; density changes through that box's
            // binding.
            string str = this.DensitySelector.SelectedItem.ToString();
            double dbl = PhysicalUnits.Density[str];
            this.DensitySelector.ToolTip = str + " " + dbl + " kg/m^3";
            this.DensityTextBox.Text = dbl.ToString();
        }

        /// <summary>
        /// Data object for display binding
        /// </summary>
        private class Data
        {
            private ROV ROV;

            /// <summary>
            /// Set only by an edit; until then ZeroOffset reads the ROV's current offset. Edits are
            /// held here and applied only while fixed zero is on.
            /// </summary>
            private double? _ZeroOffset;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="rov"></param>
            public Data(ROV rov)
            {
                ROV = rov;
            }
            /// <summary>
            /// Gets or sets the static physical constant of fluid density as kg/m^3
            /// </summary>
            public double FluidDensity
            {
                get
                {
                    return PhysicalUnits.FluidDensity;
                }
                set
                {
                    PhysicalUnits.FluidDensity = value;
                }
            }
            /// <summary>
            /// Gets or sets the pressure zero offset value.  Normally this is used with automatic zeroing with is setting
            /// this value by pressing the zero offset button.  In some cases, the user of this software may have a better
            /// idea of what the value should be and this can be used to set it manually.  In most cases, using the zero
            /// reference button is suffiecient and this value available as read-only.
            /// </summary>
            public double ZeroOffset
            {
                get
                {
                    return _ZeroOffset ?? ROV.navigation.PressureZeroOffset;
                }
                set
                {
                    _ZeroOffset = value;
                    // With auto-zero allowed, the typed value is kept but not applied.
                    if (UseFixedZero)
                    {
                        ROV.navigation.PressureZeroOffset = value;
                    }
                }
            }
            /// <summary>
            /// Gets or sets if the pressure sensor zero offset value should not be constantly monitored.  This should be used
            /// when non-standard fluid densities are used and the depth sensor is not going to return to the surface.
            /// </summary>
            public bool UseFixedZero
            {
                get
                {
                    return !ROV.navigation.AllowAutoZero;
                }
                set
                {
                    ROV.navigation.AllowAutoZero = !value;
                    if(!ROV.navigation.AllowAutoZero)
                    {
                        // Switching to fixed zero applies the last typed value; e.g. 1010 typed
                        // earlier replaces the current offset. With none typed, the current
                        // (auto-zeroed) offset is kept.
                        ROV.navigation.PressureZeroOffset = ZeroOffset;
                    }
                }
            }

        }
    }
}
