/*
 * Settings window bound to one ROV: the constructor syncs the compass declination text and the
 * unit radio buttons with ROV.navigation and PhysicalUnits. The caller then supplies stream
 * dictionaries, the video display and the instrument dictionary through the Set methods, which
 * fill sub-panels, tabs and visibility checkboxes. While the window is in use, CommsManager
 * auto-detect is turned off, and it is turned back on when the window closes. Update refreshes the
 * depth and video sub-panels.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SolviVia;
using SolviVia.Communication;
using SolviVia.UI;
using SolviVia.Util;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for UserSettings.xaml
    /// </summary>
    public partial class UserSettings : Window
    {
        public ROV ROV { get; set; }

        public UserSettings(ROV _ROV)
        {
            ROV = _ROV;
            // Named XAML elements such as DepthSensorSettings exist only after
            // InitializeComponent, so ROV must be stored first and the panels touched afterwards.
            InitializeComponent();

            // these classes maintain their own settings.
            DepthSensorSettings.ROV = this.ROV;

            // magnetic variation
            this.CompassSettingsDisplay.MagneticVariation.TextChanged += MagneticVariation_TextChanged;

            // Any unit system other than SI selects the American button.
            if (PhysicalUnits.SystemForOutput == PhysicalUnits.UnitSystem.SI)
            {
                Metric.IsChecked = true;
            }
            else
            {
                American.IsChecked = true;
            }

            // The handler is attached above, so setting this text fires it and writes the parsed
            // value straight back into the ROV.
            this.CompassSettingsDisplay.MagneticVariation.Text = ROV.navigation.MagneticDeclination.ToString();

            // The video capture panel is greyed out when video is not attached.
            if (VideoDisplay_videocapx.DoNotAttachVideo == true)
            {
                VideoCaptureSettingsDisplay.IsEnabled = false;
            }
        }

        public void SetInputStreams(InputDataStreamDictionary InputStreams)
        {
            DataImportSettingsDisplay.Init(InputStreams);
        }

        public void SetOutputStreams(OutputDataStreamDictionary OutputStreams)
        {
            DataExportSettingsDisplay.Init(OutputStreams, ROV);
        }

        void MagneticVariation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse, such as an empty box or a lone "-" while typing, sets the
            // declination to 0.
            double magvar = 0.0;
            try
            {
                magvar = double.Parse(this.CompassSettingsDisplay.MagneticVariation.Text);
            }
            catch
            {
                magvar = 0.0;
            }

            ROV.navigation.MagneticDeclination = magvar;
        }

        void Metric_Click(object sender, RoutedEventArgs e)
        {
            PhysicalUnits.SystemForOutput = PhysicalUnits.UnitSystem.SI;
        }

        void American_Click(object sender, RoutedEventArgs e)
        {
            PhysicalUnits.SystemForOutput = PhysicalUnits.UnitSystem.American;
        }

        public void AddToPanel(IInstrument instrument)
        {
            // add the settings panel

            UserControl uc = instrument.GetSettingsControl();

            // An instrument without a settings control gets no tab, though it still gets a
            // visibility checkbox.
            if (uc != null)
            {
                TabItem t = new TabItem();

                TextBlock tb = new TextBlock();
                tb.FontSize = 24;
                tb.FontWeight = FontWeights.Bold;
                tb.Text = instrument.InstrumentName;
                t.Header = tb;

                t.VerticalContentAlignment = VerticalAlignment.Top;
                t.Content = uc;

                this.InstrumentSettingPanel.Items.Add(t);
            }
        }

        public void SetVideoDisplaySettingsPanel(VideoDisplay videodisplay)
        {
            this.VideoCaptureSettingsDisplay.Attach(videodisplay);
        }

        public void SetInstrumentSettingsPanels(Dictionary<object, List<IInstrument>> instruments)
        {
            // Dictionary keys are ignored; every instrument in every list gets one checkbox and,
            // where available, one tab.
            foreach (List<IInstrument> iis in instruments.Values)
            {
                foreach (IInstrument i in iis)
                {
                    InstrumentEnableCheckBox checkbox = new InstrumentEnableCheckBox(i, i.InstrumentName);
                    InstrumentEnablePanel.Children.Add(checkbox);

                    AddToPanel(i);
                }
            }
        }

        // reset the layout of the instruments to factory default.
        void ResetInstrumentsFactoryDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Factory default configurations are read from a fixed folder under the user's local
            // application data.
            string directory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\FactoryDefaults\\Instruments\\";
            CockpitDisplayManager.LoadInstrumentConfigs(directory);
            CockpitDisplayManager.SetVideoWindowToDefaultPosition();

            // reset the checkboxes at the start of the sidepanel.
            foreach (InstrumentEnableCheckBox cb in InstrumentEnablePanel.Children)
            {
                // The loop casts each child to InstrumentEnableCheckBox, so the panel must hold
                // only these checkboxes or the cast throws.
                cb.SetCheck();
            }
        }

        void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Re-reading on each tab change shows any declination set elsewhere, and again passes
            // through the TextChanged handler.
            this.CompassSettingsDisplay.MagneticVariation.Text = ROV.navigation.MagneticDeclination.ToString();
        }

        void Window_Activated(object sender, EventArgs e)
        {
            // Activated fires each time the window gains focus, so auto-detect stays off while the
            // window is open.
            CommsManager.AllowAutoDetect = false;
        }

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CommsManager.AllowAutoDetect = true;
        }

        public int TabControlIndex
        {
            get { return TabControl.SelectedIndex; }
            // A value of -1 (no selection) is ignored and the current tab stays selected.
            set { if (value != -1) TabControl.SelectedIndex = value; }
        }

        /// <summary>
        /// A checkbox kept in two-way sync with one instrument's visibility: clicking sets the
        /// visibility, and visibility changes made elsewhere update the check.
        /// </summary>
        public class InstrumentEnableCheckBox : CheckBox
        {
            public void SetCheck()
            {
                if (_instrument.InstrumentIsVisible)
                {
                    this.IsChecked = true;
                }
                else
                {
                    this.IsChecked = false;
                }
            }

            private IInstrument _instrument;
            public InstrumentEnableCheckBox(IInstrument instrument, string text)
            {
                this.Content = text;
                this._instrument = instrument;

                this.Foreground = Brushes.White;
                this.ToolTip = instrument.LongDescription;
                this.FontSize = 12;
                this.Background = Brushes.Cyan;

                this.Margin = new Thickness(5, 5, 5, 5);

                // The initial check state comes from the instrument's current visibility before
                // any events are wired.
                SetCheck();

                this.Click += this.InstrumentEnableCheckBox_Click;
                // This keeps the box in step when visibility changes without a click, for example
                // after a factory reset reloads layouts.
                instrument.IsVisibleChanged += instrument_IsVisibleChanged;
            }

            private void instrument_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
            {
                this.IsChecked = this._instrument.InstrumentIsVisible;
            }

            /// <summary>
            /// IsThreeState is false by default, so after a click IsChecked is true or false and
            /// the cast succeeds.
            /// </summary>
            private void InstrumentEnableCheckBox_Click(object sender, RoutedEventArgs e)
            {
                // Set the instrument's visibility
                this._instrument.InstrumentIsVisible = (bool)this.IsChecked;
            }
        }

        /// <summary>
        /// Forwards the refresh to the depth sensor and video capture panels, in that order.
        /// </summary>
        public void Update()
        {
            DepthSensorSettings.Update();

            VideoCaptureSettingsDisplay.Update();
        }
    }
}
