/*
 * Drives a vertical depth gauge. Each Update call places a text indicator at the ROV's measured
 * depth and passes the vertical thruster target to the thrust bar. It also writes the auto-depth
 * target into the ROV's first auto mode. The auto-depth marker is engaged by a click and dragged
 * along the axis to choose a target, or locked to the current depth when the ROV raises its toggle
 * flag. A nonzero vertical thruster target sets manual override, which turns auto mode off. If
 * auto-depth is engaged at that time, the target follows the live depth. Gauge range and tic count
 * are kept in the custom config dictionary.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolviVia.UI.Instrument
{
    public partial class DepthGauge : InstrumentBase, IInstrumentROV
    {

        double _Depth;
        /// <summary>
        /// Last pointer position relative to the gauge, used to work out the vertical drag delta
        /// between mouse moves.
        /// </summary>
        System.Windows.Point LastAutoDepthPos;

        /// <summary>
        /// Held in output units, the same as Depth; it is converted back with LengthInverse before
        /// it goes to the ROV.
        /// </summary>
        double _AutoDepthTarget;

        public DepthGauge()
        {

            InitializeComponent();
            useViewBox = true;
            SetUnits();
        }

        

        public double Depth
        {
            get { return _Depth; }
            set
            {
                // The marker uses a copy clamped to the axis range, so the readout text can still
                // show depths beyond the scale.
                _Depth = SolviVia.Util.PhysicalUnits.Length(value);
                double ClampedDepth = _Depth;
                ClampedDepth = Math.Max(ClampedDepth, Axis.Min);
                ClampedDepth = Math.Min(ClampedDepth, Axis.Max);
                double VisualDepth = Axis.W2STransform(ClampedDepth);
                // Moves the indicator up by half its height so its center sits at the depth; a
                // 20-pixel-tall indicator at screen position 100 gets a top margin of 90.
                double OffsetAdjustment = -Indicator.Height / 2 + VisualDepth;
                Indicator.Margin = new Thickness(0, OffsetAdjustment, 0, 0);
                string format = "f2";
                // Above 1000 the decimals are dropped, so 1234.6 shows as 1235 while 999.5 shows
                // as 999.50.
                if (_Depth > 1000)
                {
                    format = "f0";
                }
                Indicator.Text = _Depth.ToString(format);
            }
        }

        void SetUnits()
        {
            // Called on every Update, so the label follows a change of unit system at runtime.
            if (SolviVia.Util.PhysicalUnits.SystemForOutput == SolviVia.Util.PhysicalUnits.UnitSystem.SI)
            {
                UnitLabel.Content = "meters";
            }
            else
            {
                UnitLabel.Content = "feet";
            }
        }

        // INSTRUMENT VIRTUALS///////////////////////////////////

        public string InstrumentName
        {
            get { return "Depth Gauge"; }
        }

       
        public string LongDescription
        {
            get { return "A vertical depth gauge"; }
        }

      
        public override Rect? DefaultLocation
        {
            get
            {
                // Screen data is refreshed before it is read; the default is 150 wide and the full
                // height of the primary screen, at the origin.
                ScreenEnumerator.Update();



                double H = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height;

                return new Rect(0, 0, 150, H);
            }
        }

      
        public override bool LoadConfig( string path)
        {
            if (base.LoadConfig(path))
            {
                // Missing keys or wrongly typed values are swallowed, leaving any axis values
                // assigned before the failure, and the load still reports success.
                try
                {
                    Axis.Min = (double)ConfigData.CustomConfig["Gauge Range Minimum"];
                    Axis.Max = (double)ConfigData.CustomConfig["Gauge Range Maximum"];
                    Axis.TicCount = (int)ConfigData.CustomConfig["Gauge Axis Tic Count"];
                }
                catch { }
                return true;
            }
            return false;
        }

       
        public override bool SaveConfig( string path)
        {
            // The values are put into the dictionary before base.SaveConfig runs, so they are in
            // place for the base save.
            ConfigData.CustomConfig["Gauge Range Minimum"] = Axis.Min;
            ConfigData.CustomConfig["Gauge Range Maximum"] = Axis.Max;
            ConfigData.CustomConfig["Gauge Axis Tic Count"] = Axis.TicCount;


            if (base.SaveConfig(path))
            {
                return true;
            }
            return false;
        }

        public void Update(SolviVia.ROV rov)
        {
            Depth = rov.navigation.Depth;
            SetUnits();
            VertialThrust.Set(rov.thruster[2].Target);
            // A nonzero vertical command means hand control: auto-depth is overridden, and if it
            // is engaged the target tracks the current depth, so it equals the depth reached when
            // the command returns to zero.
            if (rov.thruster[2].Target != 0)
            {
                AutoDepthIndicatorControl.ManualOverride = true;
                if (AutoDepthIndicatorControl.Active)
                {
                    AutoDepthTarget = Depth;
                }
            }
            else
            {
                AutoDepthIndicatorControl.ManualOverride = false;
            }
            if(rov.autoMode[0].EngagementToggleFlag)
            {
                ToggleLockEngage();
            }
            if (AutoDepthIndicatorControl.Active && !AutoDepthIndicatorControl.ManualOverride)
            {
                // Sent as a raw pressure integer: the target is converted from output units to
                // base length, then to pressure, then truncated.
                rov.autoMode[0].Target = (int)rov.navigation.DepthToRawPressure(SolviVia.Util.PhysicalUnits.LengthInverse(AutoDepthTarget));

            }
            else
            {
                rov.autoMode[0].Target = AutoMode.OFF;
            }
        }

        private void AutoDepthIndicatorControl_MouseMove(object sender, MouseEventArgs e)
        {
            // Only acts while the marker holds the capture taken on mouse down; under manual
            // override the event is still marked handled, so the drag does nothing.
            if (AutoDepthIndicatorControl.IsMouseCaptured)
            {
                if (!AutoDepthIndicatorControl.ManualOverride)
                {

                    double Delta = e.GetPosition(this).Y - LastAutoDepthPos.Y;
                    // Any real vertical motion engages auto-depth, even if the click that started
                    // the drag had just disengaged it.
                    if (Delta != 0)
                    {
                        AutoDepthIndicatorControl.Active = true;
                    }
                    LastAutoDepthPos = e.GetPosition(this);
                    double CurrentTop = AutoDepthIndicatorControl.Margin.Top;
                    double NewTop = CurrentTop + Delta;
                    // Clamps the marker so its center stays on the axis: the top ranges from minus
                    // half its height to the axis height minus half its height.
                    NewTop = Math.Max(NewTop, -AutoDepthIndicatorControl.ActualHeight / 2);
                    NewTop = Math.Min((Axis.ActualHeight - (AutoDepthIndicatorControl.ActualHeight / 2)), NewTop);
                    AutoDepthIndicatorControl.Margin = new Thickness(0, NewTop, 0, 0);
                    AutoDepthTarget = Axis.S2WTransform(NewTop + AutoDepthIndicatorControl.ActualHeight / 2);
                }
                e.Handled = true;
            }
        }

        public void ToggleEngage()
        {
            AutoDepthIndicatorControl.Active = !AutoDepthIndicatorControl.Active;

        }

        public void ToggleLockEngage()
        {
            // When engaging, the target is first set to the current depth so the hold starts where
            // the vehicle is; when disengaging, the target is left unchanged.
            if (!AutoDepthIndicatorControl.Active)
            {
                AutoDepthTarget = Depth;
            }
            ToggleEngage();
        }

        private void AutoDepthIndicatorControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                ToggleEngage();
                LastAutoDepthPos = e.GetPosition(this);
                AutoDepthIndicatorControl.CaptureMouse();
                e.Handled = true;
            }
        }

        public double AutoDepthTarget
        {
            get
            {
                return _AutoDepthTarget;

            }
            set
            {
                _AutoDepthTarget = value;

                // Recenters the marker on the target and updates its value; unlike dragging, this
                // position is not clamped to the axis.
                double TargetPosition = Axis.W2STransform(_AutoDepthTarget);
                AutoDepthIndicatorControl.Margin = new Thickness(0, TargetPosition - AutoDepthIndicatorControl.ActualHeight / 2, 0, 0);
                AutoDepthIndicatorControl.Value = _AutoDepthTarget;
            }
        }



        private void AutoDepthIndicatorControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AutoDepthIndicatorControl.ReleaseMouseCapture();
        }

        public override UserControl GetSettingsControl()
        {
            return new DepthGaugeSettings(this);
        }


    }
}
