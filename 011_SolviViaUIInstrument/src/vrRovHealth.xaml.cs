/*
 * Drives a WPF health panel for an ROV: three status borders for water ingress, comms and power, a
 * fault-code label, a humidity readout and a power-available gauge. Update is the per-cycle entry
 * point. It passes each check to SetErrorCondition and, when that reports no fault, to
 * SetWarnCondition, ORing the fault results together. The label reads "OK" only when every check
 * passed. Thresholds get defaults in the constructor, and LoadConfig can then replace the
 * water-ingress ones from the custom config.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using SolviVia;
using System.Windows;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Interaction logic for vrRovHealth.xaml
    /// </summary>
    public partial class vrRovHealth : InstrumentBase, IInstrumentROV
    {
        /// <summary>
        /// Milliseconds since the last reception; Update turns the Comms border red above
        /// CommError_Timeout and yellow above CommWarn_Timeout.
        /// </summary>
        public double CommError_Timeout { get; set; }
        public double CommWarn_Timeout { get; set; }
        /// <summary>
        /// Update turns the Power border red when rov.powerManager.Voltage_12v is strictly below
        /// this value.
        /// </summary>
        public double PowerError_DropoutLimit { get; set; }
        /// <summary>
        /// Humidity levels: the alarm level is checked with &gt;= in WaterIngressFault, and the
        /// warning level with &gt;= in Update.
        /// </summary>
        public double WaterIngress_HumidityTriggerLevelWarn { get; set; }
        public double WaterIngress_HumidityTriggerLevelAlarm { get; set; }
        public bool ShowRelativeHumidity { get; set; }

        public vrRovHealth()
        {
            InitializeComponent();
            CommError_Timeout = 1000;
            CommWarn_Timeout = 300;
            PowerError_DropoutLimit = 5000;
            WaterIngress_HumidityTriggerLevelWarn = 40;
            WaterIngress_HumidityTriggerLevelAlarm = 60; 
            ShowRelativeHumidity = true;
        }
        public override bool LoadConfig(string path)
        {
            // Custom keys are read only after the base load succeeds. If any key is missing or has
            // the wrong type, the catch writes all three current values back, so the keys exist
            // afterwards; values read before the failing key are kept.
            if (base.LoadConfig(path))
            {
                try
                {
                    WaterIngress_HumidityTriggerLevelWarn = (double)ConfigData.CustomConfig["Water Ingress Trigger Warning Limit"];
                    WaterIngress_HumidityTriggerLevelAlarm = (double)ConfigData.CustomConfig["Water Ingress Trigger Alarm Limit"];
                    ShowRelativeHumidity = (bool)ConfigData.CustomConfig["Water Ingress Show Relative Humidity"];
                }
                catch
                {
                    ConfigData.CustomConfig["Water Ingress Trigger Warning Limit"] = WaterIngress_HumidityTriggerLevelWarn;
                    ConfigData.CustomConfig["Water Ingress Trigger Alarm Limit"] = WaterIngress_HumidityTriggerLevelAlarm;
                    ConfigData.CustomConfig["Water Ingress Show Relative Humidity"] = ShowRelativeHumidity;
                }
                return true;
            }
            return false;
        }
        public string InstrumentName { get => "ROV Health"; }
        public string LongDescription { get => "Provides indication of any ROV system faults detected"; }
        /// <summary>
        /// Places the instrument at the top-left corner at its current size.
        /// </summary>
        public override Rect? DefaultLocation { get => new Rect(0, 0, Width, Height); }

        /// <summary>
        /// A fault paints the border and its child red and sets the label to "FAULT" whatever
        /// FaultCode holds; no fault paints them chartreuse and leaves the label alone.
        /// element.Child must be a Grid, or the cast throws.
        /// </summary>
        private bool SetErrorCondition(Border element, bool fault, string FaultCode)
        {
            if (fault)
            {
                FaultCode = "FAULT";
                element.BorderBrush = Brushes.Red;
                ((Grid)element.Child).Background = Brushes.Red;
                FaultCodeDisplay.Content = FaultCode;
                FaultCodeDisplay.Foreground = Brushes.Red;
            }
            else
            {
                element.BorderBrush = Brushes.Chartreuse;
                ((Grid)element.Child).Background = Brushes.Chartreuse;
            }

            return fault;
        }
        /// <summary>
        /// Paints yellow only when warn is true and otherwise leaves the existing colour, so it
        /// must run after SetErrorCondition has reset the border to chartreuse.
        /// </summary>
        private bool SetWarnCondition(Border element, bool warn, string FaultCode)
        {
            if (warn)
            {
                element.BorderBrush = Brushes.Yellow;
                ((Grid)element.Child).Background = Brushes.Yellow;
            }

            return warn;
        }
        public bool WaterIngressFault(double relativeHumidity)
        {
            if (relativeHumidity >= WaterIngress_HumidityTriggerLevelAlarm)
                return true;
            return false;
        }
        public void Update(ROV rov)
        {
            // Any failed check has already set the label to "FAULT"; it is reset to "OK" at the
            // end only if none failed.
            bool FaultCondition = false;

            UpdatePowerAvailable(rov.powerManager.PowerAvailable);

            // Example with defaults: humidity 45 is below 60, so no fault and chartreuse; 45 >= 40
            // then turns it yellow.
            bool WaterIngressError = SetErrorCondition(WaterIngress, WaterIngressFault(rov.health.InternalHumidity), "FLOOD");
            if (!WaterIngressError)
            {
                SetWarnCondition(WaterIngress, rov.health.InternalHumidity >= WaterIngress_HumidityTriggerLevelWarn, "FLOOD");
            }
            FaultCondition |= WaterIngressError; 

            // Clamps the displayed value to 0..99, so 120 shows "99" while -5 and 0 hide the
            // readout.
            int h = rov.health.InternalHumidity;
            h = Math.Max(0, h);
            h = Math.Min(99, h);
            if (h == 0 || !ShowRelativeHumidity)
            {
                RelativeHumidity.Visibility = Visibility.Hidden;
            }
            else
            {
                RelativeHumidity.Text = h.ToString();
                RelativeHumidity.Visibility = Visibility.Visible;
            }

            // Example with defaults: 500 ms since the last reception is not above 1000, so no
            // fault; it is above 300, so the border turns yellow.
            bool CommFault = SetErrorCondition(Comms, ((DateTime.Now - rov.CommStatistics.LastReceptionTime).TotalMilliseconds > CommError_Timeout), "COMM");
            if (!CommFault)
            {
                SetWarnCondition(Comms, (DateTime.Now - rov.CommStatistics.LastReceptionTime).TotalMilliseconds > CommWarn_Timeout, "COMM");
            }
            FaultCondition |= CommFault;

            // Power has no warning step, so its border is only red or chartreuse.
            FaultCondition |= SetErrorCondition(Power, (rov.powerManager.Voltage_12v < PowerError_DropoutLimit), "POWER");

            // When a check failed, the label keeps the red "FAULT" text set by SetErrorCondition.
            if (FaultCondition)
            {

            }
            else
            {
                FaultCodeDisplay.Content = "OK";
                FaultCodeDisplay.Foreground = Brushes.Chartreuse;
            }
        }
        public void UpdatePowerAvailable(double avail)
        {
            // avail is a percentage; the tooltip rounds it to a whole number, and the gauge level
            // is scaled to 0..1.
            PowerAvailGauge.ToolTip = String.Format("{0:F0} {1}", avail, "%");
            avail = avail / 100.0;
            PowerAvailGauge.Level = avail;
            Color LevelFillColor = new Color();
            Color DialFillColor = new Color();
            // Above 40%, the colour blends linearly from Chartreuse toward OrangeRed by (1 -
            // avail). At 0.5, R = 127 + 128*0.5 = 191 and G = 255 - 186*0.5 = 162. The dial ends
            // half transparent.
            if (avail > 0.40)
            {
                DialFillColor.A = 255;
                LevelFillColor.A = 255;
                DialFillColor.A = 128;
                DialFillColor.R = LevelFillColor.R = (byte)(Colors.Chartreuse.R - (Colors.Chartreuse.R - Colors.OrangeRed.R) * (1 - avail));
                DialFillColor.G = LevelFillColor.G = (byte)(Colors.Chartreuse.G - (Colors.Chartreuse.G - Colors.OrangeRed.G) * (1 - avail));
                DialFillColor.B = LevelFillColor.B = (byte)(Colors.Chartreuse.B - (Colors.Chartreuse.B - Colors.OrangeRed.B) * (1 - avail));
            }
            else if (avail > 0.10)
            {
                // From just above 10% up to 40%, both fills are solid red, and the dial is half
                // transparent.
                LevelFillColor.A = 255;
                DialFillColor.A = 255;
                DialFillColor.A = 128;
                LevelFillColor.R = DialFillColor.R = 255;
                LevelFillColor.G = DialFillColor.G = 0;
                LevelFillColor.B = DialFillColor.B = 0;
            }
            else
            {
                // At or below 10%, including negative values, both fills are fully opaque red.
                DialFillColor.A = 255;
                LevelFillColor.A = 255;
                LevelFillColor.R = DialFillColor.R = 255;
                LevelFillColor.G = DialFillColor.G = 0;
                LevelFillColor.B = DialFillColor.B = 0;
            }
            PowerAvailGauge.LevelFill = new SolidColorBrush(LevelFillColor);
            PowerAvailGauge.DialFill = new SolidColorBrush(DialFillColor);
        }
    }
}
