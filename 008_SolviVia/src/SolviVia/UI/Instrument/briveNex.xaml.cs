/*
 * Shows a Lyyn Hawk device's state in a panel of WPF controls and sends the user's input back to
 * the device. Update is called with the device. It takes the device's Lock, binds the device into
 * the lyyn field the first time it reports IsInitialized, and unbinds it and shows the error
 * marker when it stops reporting so. On every later call it copies the on/off state, sliders,
 * position and sharpness into the controls. The click, slider and indicator handlers write to the
 * device only while one is bound and do nothing otherwise. The Expand width mode is saved and
 * restored through the "Expand" entry of the custom config in SaveConfig and LoadConfig.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SolviVia;
namespace SolviVia.UI.Instrument
{
    public partial class briveNex : InstrumentBase, IInstrumentLyynHawk
    {
        /// <summary>
        /// Last on/off state applied by the bound branch of Update, so OnOff runs only when the
        /// device's state changes.
        /// </summary>
        bool On = false;
        /// <summary>
        /// Bound device; null means no device is bound, and every input handler then returns at
        /// once.
        /// </summary>
        LyynHawk lyyn = null;

        bool LyynOk { get { return lyyn != null; } }

        public briveNex()
        {
            InitializeComponent();
        }

        public void Update(LyynHawk lyynDevice)
        {
            try
            {
                // The device lock is held while its properties are read, and the finally block
                // releases it even if setting a control throws.
                System.Threading.Monitor.Enter(lyynDevice.Lock);
                // Not bound yet: bind only if the device reports itself initialized. In this case
                // the device's values are not copied into the controls until the next call.
                if (!LyynOk)
                {
                    if (lyynDevice.IsInitialized)
                    {
                        Error.Visibility = Visibility.Hidden;
                        lyyn = lyynDevice;
                        // The On field is not set here, so if the device is on, the next Update
                        // sees a difference and calls OnOff again with the same state.
                        OnOff(lyyn.On);
                    }
                    else
                    {
                        Error.Visibility = Visibility.Visible;
                        lyyn = null;
                        if (lyynDevice.PortName != null)
                            Error.ToolTip = "Could not detect Lyyn Hawk on " + lyynDevice.PortName.BestName;
                        else
                            Error.ToolTip = "Could not detect Lyyn Hawk";
                    }
                }
                else
                {
                    // The device stopped reporting initialized: it is unbound and the error is
                    // shown, but the rest of this call still copies its values into the controls.
                    if (!lyynDevice.IsInitialized)
                    {
                        Error.Visibility = Visibility.Visible;
                        lyyn = null;
                        if (lyynDevice.PortName != null)
                            Error.ToolTip = "Could not detect Lyyn Hawk on " + lyynDevice.PortName.BestName;
                        else
                            Error.ToolTip = "Could not detect Lyyn Hawk";
                    }
                    if (lyynDevice.On != On)
                    {
                        On = lyynDevice.On;
                        OnOff(On);
                    }
                    // The device's Lyynification value is cast to uint and shown by the indicator.
                    LyynificationIndicator.ValueInt = (uint)lyynDevice.Lyynification;
                    BrightnessSlider.Value = lyynDevice.Brightness;
                    HueSlider.Value = lyynDevice.Hue;
                    ContrastSlider.Value = lyynDevice.Contrast;
                    SaturationSlider.Value = lyynDevice.Saturation;
                    // Positions 1 to 9 check the button with the same number, and 0 also checks
                    // Pos5. Any other value leaves the current selection unchanged.
                    switch (lyynDevice.Position)
                    {
                        case 0:
                            Pos5.IsChecked = true;
                            break;
                        case 1:
                            Pos1.IsChecked = true;
                            break;
                        case 2:
                            Pos2.IsChecked = true;
                            break;
                        case 3:
                            Pos3.IsChecked = true;
                            break;
                        case 4:
                            Pos4.IsChecked = true;
                            break;
                        case 5:
                            Pos5.IsChecked = true;
                            break;
                        case 6:
                            Pos6.IsChecked = true;
                            break;
                        case 7:
                            Pos7.IsChecked = true;
                            break;
                        case 8:
                            Pos8.IsChecked = true;
                            break;
                        case 9:
                            Pos9.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                    // Sharpness 0 to 3 checks the matching button; other values leave the
                    // selection unchanged.
                    switch (lyynDevice.Sharpness)
                    {
                        case 0:
                            Sharp0.IsChecked = true;
                            break;
                        case 1:
                            Sharp1.IsChecked = true;
                            break;
                        case 2:
                            Sharp2.IsChecked = true;
                            break;
                        case 3:
                            Sharp3.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(lyynDevice.Lock);
            }
        }

        #region IInstrument
        public string InstrumentName { get { return "Lyyn Hawk"; } }
        public string LongDescription { get { return "Lyyn Hawk video processor"; } }

        public override Rect? DefaultLocation
        {
            get
            {
                // The default location is the origin with the current size, so it is twice as wide
                // while Expand is true.
                return new Rect(0, 0, Width, Height);
            }
        }

        /// <summary>
        /// When the base load succeeds, Expand is read from the custom config if it has any
        /// entries, and any exception while reading or casting that entry is swallowed. On failure,
        /// Expand resets to false, double[] is registered as an extra serializable type, and false
        /// is returned.
        /// </summary>
        public override bool LoadConfig(string path)
        {
            if (base.LoadConfig(path))
            {
                try
                {
                    if (ConfigData.CustomConfig.Count > 0)
                    {
                        Expand = (bool)ConfigData.CustomConfig["Expand"];
                    }
                }
                catch
                {
                }
                return true;
            }
            else
            {
                Expand = false;
                ConfigData.CustomConfig.AdditionalTypes = new Type[] { typeof(double[]) };
                return false;
            }
        }

        public override bool SaveConfig(string path)
        {
            // Expand is stored before the base save so that it is written out with the rest of the
            // config.
            ConfigData.CustomConfig["Expand"] = Expand;
            if (base.SaveConfig(path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When the device is off, the Lyynification controls and the invert toggle are disabled,
        /// the advanced-disable overlay is shown, and the OFF background resource is used; when it
        /// is on, the reverse applies.
        /// </summary>
        private void OnOff(bool on)
        {
            if (on)
            {
                LyynificationIndicator.Opacity = 1.0;
                LyynLess.IsEnabled = true;
                LyynMore.IsEnabled = true;
                LyynSize.IsEnabled = true;
                InvertToggle.IsEnabled = true;
                AdvancedDisableIndicator.Visibility = Visibility.Hidden;
                BackgroundImage.Source = (BitmapImage)FindResource("LyynBackgrounON");
            }
            else
            {
                LyynificationIndicator.Opacity = 0;
                LyynLess.IsEnabled = false;
                LyynMore.IsEnabled = false;
                LyynSize.IsEnabled = false;
                InvertToggle.IsEnabled = false;
                AdvancedDisableIndicator.Visibility = Visibility.Visible;
                BackgroundImage.Source = (BitmapImage)FindResource("LyynBackgrounOFF");
            }
        }
        #endregion
        private void On_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            // Only the device's On property is flipped here; the panel changes when a later Update
            // reports the new state.
            lyyn.On = !lyyn.On;
        }

        private void LyynLess_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            lyyn.Lyynification--;
        }

        private void LyynMore_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            lyyn.Lyynification++;
        }

        private void LyynSize_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            // Size cycles through 0 to 9: 9 wraps to 0, and 4 becomes 5.
            if (lyyn.Size == 9)
                lyyn.Size = 0;
            else
                lyyn.Size++;
        }

        /// <summary>
        /// Backing field for Expand; the panel starts collapsed at 390 wide.
        /// </summary>
        bool _expand = false;
        public bool Expand
        {
            get { return _expand; }
            set
            {
                // The early return keeps tw in step: it is doubled or halved only on a real
                // change, so for example 300 becomes 600 on expand and returns to 300 on collapse.
                if (_expand == value) return;
                _expand = value;
                double width;
                if (_expand)
                {
                    // Expanded width is 780, twice the collapsed 390, and the details button image
                    // is swapped to match.
                    width = 390*2;
                    DetailsButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/briveNex;component/left.png"));
                }
                else
                {
                    width = 390;
                    DetailsButtonImage.Source = new BitmapImage(new Uri("pack://application:,,,/briveNex;component/right.png"));
                }
                Width = width;
                Border.Width = width;
                // tw is scaled relative to its current width rather than set to a fixed value.
                if (_expand) tw.Width *= 2; else tw.Width /= 2;
            }
        }

        private void ExpandFunctions_Click(object sender, RoutedEventArgs e)
        {
            Expand = !Expand;
        }

        /// <summary>
        /// The event arguments are ignored and the slider's value is truncated to an int, so 42.7
        /// is sent as 42. The contrast, hue and saturation handlers below work the same way.
        /// </summary>
        private void BrightnessSlider_SliderChanged(double arg1, double arg2)
        {
            if (!LyynOk) return;
            lyyn.Brightness = (int)BrightnessSlider.Value;
        }

        private void ContrastSlider_SliderChanged(double arg1, double arg2)
        {
            if (!LyynOk) return;
            lyyn.Contrast = (int)ContrastSlider.Value;
        }

        private void HueSlider_SliderChanged(double arg1, double arg2)
        {
            if (!LyynOk) return;
            lyyn.Hue = (int)HueSlider.Value;
        }

        private void SaturationSlider_SliderChanged(double arg1, double arg2)
        {
            if (!LyynOk) return;
            lyyn.Saturation = (int)SaturationSlider.Value;
        }

        /// <summary>
        /// Maps the clicked button to positions 1 to 9; this handler never writes position 0.
        /// </summary>
        private void Pos_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            if (sender == Pos1)
                lyyn.Position = 1;
            else if (sender == Pos2)
                lyyn.Position = 2;
            else if (sender == Pos3)
                lyyn.Position = 3;
            else if (sender == Pos4)
                lyyn.Position = 4;
            else if (sender == Pos5)
                lyyn.Position = 5;
            else if (sender == Pos6)
                lyyn.Position = 6;
            else if (sender == Pos7)
                lyyn.Position = 7;
            else if (sender == Pos8)
                lyyn.Position = 8;
            else if (sender == Pos9)
                lyyn.Position = 9;
        }

        private void Sharp_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            // Maps the clicked button to sharpness 0 to 3.
            if (sender == Sharp0)
                lyyn.Sharpness = 0;
            else if (sender == Sharp1)
                lyyn.Sharpness = 1;
            else if (sender == Sharp2)
                lyyn.Sharpness = 2;
            else if (sender == Sharp3)
                lyyn.Sharpness = 3;
        }

        private void On_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void InvertToggle_Click(object sender, RoutedEventArgs e)
        {
            if (!LyynOk) return;
            // Invert toggles: 0 becomes 1, and any non-zero value becomes 0.
            if (lyyn.Invert == 0)
            {
                lyyn.Invert = 1;
            }
            else
            {
                lyyn.Invert = 0;
            }
        }

        private void LyynificationIndicator_IndicatorMouseDown(int id)
        {
            if (!LyynOk) return;
            // The id of the indicator element that was clicked is written directly as the device's
            // Lyynification level.
            lyyn.Lyynification = id;
        }

    }
}
