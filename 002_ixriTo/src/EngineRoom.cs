/*
 * Shows a vehicle's stored thruster, power-manager and PID settings for editing, alongside its
 * live status. The shared ROV object is the hub. Update runs under ROV.Lock and, while
 * ROV.InitMode and ROV.IsConnected both hold, pulls the vehicle's values into the controls;
 * otherwise it pushes the control values back into ROV. It then refreshes the power, health, servo
 * and PID displays and appends optional comma-separated log rows. The save and factory-default
 * buttons do not write to ROV: a save request waits in the SaveParameters flag, and defaults only
 * change the controls, so both reach the vehicle on a later Update. Editing starts locked, and the
 * firmware-update and compass-calibration windows are kept to one visible instance each.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ixriTo {
    
    /// <summary>
    /// EngineRoom
    /// </summary>
    public partial class EngineRoom : global::System.Windows.Window {
        
        /// <summary>
        /// Path of the current vertical log file. Null means no file has been chosen yet; Update
        /// sets it back to null whenever vertical logging is off, so the next logging session
        /// starts a new timestamped file.
        /// </summary>
        public string VertLogFileName;
        
        /// <summary>
        /// Path of the current port/starboard log file, with the same null handling as
        /// VertLogFileName.
        /// </summary>
        public string PortStarboardLogFileName;
        
        /// <summary>
        /// Pending save request set by ParameterUpdate_Click. Update hands it to ROV.SaveParameters
        /// under ROV.Lock and clears it in the same step, so one click produces one request.
        /// </summary>
        bool SaveParameters = false;

        public SolviVia.ROV ROV { get; set; }

        /// <summary>
        /// Devices offered to the firmware update window as resettable. May be null, in which case
        /// none are added.
        /// </summary>
        public List<SolviVia.Communication.Protocol_PRO4_IDevice> devices { get; set; }

        double last_v = 0;

        /// <summary>
        /// Current lock state, toggled by Lock_Click. It starts false to match the
        /// Lock_Unlock(false) call in the constructor.
        /// </summary>
        bool unlockControls = false;

        evviVex.FirmwareUpdateWindow updateWindow;

        /// <summary>
        /// Port name returned by commManager.Stop when the firmware window opens, kept so
        /// communication restarts on the same port when that window closes.
        /// </summary>
        String PreviousActiveCommPort;

        CompassCalibration compassCalibration;

        /// <summary>
        /// Copies vehicle values into the edit controls, the reverse of the push in Update. Only
        /// thruster[0] feeds the port/starboard panel, because Update writes that panel into
        /// thrusters 0 and 1 alike. Thruster[2] feeds the vertical panel, autoMode[0] the depth PID
        /// and autoMode[1] the heading PID, with pid.K shown on the limit slider.
        /// </summary>
        private void UpdateUI()
        {
            PortStarboardThrusterParameters.SlewRate = ROV.thruster[0].Slew_rate;


            PortStarboardThrusterParameters.Deadband = ROV.thruster[0].Deadband;
            PortStarboardThrusterParameters.MaxLimit = ROV.thruster[0].Max_limit_set;
            // MaxLimitActual is a read-back value, shown next to the editable MaxLimit, and Update
            // refreshes it on every call.
            PortStarboardThrusterParameters.MaxLimitActual = ROV.thruster[0].Max_limit_actual;
            VertThrusterParameters.SlewRate = ROV.thruster[2].Slew_rate;
            VertThrusterParameters.Deadband = ROV.thruster[2].Deadband;
            VertThrusterParameters.MaxLimit = ROV.thruster[2].Max_limit_set;
            VertThrusterParameters.MaxLimitActual = ROV.thruster[2].Max_limit_actual;
            PowerManagerParameters.MinimumVoltage = ROV.powerManager.Voltage_LimitMin;
            PowerManagerParameters.MaximumCurrent = ROV.powerManager.Current_LimitMax;
            PowerManagerParameters.AvailablePowerDecrement_Voltage = ROV.powerManager.PowerAvailable_Voltage_decrement;
            PowerManagerParameters.AvailablePowerIncrement_Voltage = ROV.powerManager.PowerAvailable_Voltage_increment;
            PowerManagerParameters.AvailablePowerDecrement_Current = ROV.powerManager.PowerAvailable_Current_decrement;
            PowerManagerParameters.AvailablePowerIncrement_Current = ROV.powerManager.PowerAvailable_Current_increment;
            PowerManagerParameters.MaximumThrustDelta = ROV.powerManager.ThrustDelta_LimitMax;
            PowerManagerParameters.AvailablePowerClamp_ThrustDelta = ROV.powerManager.PowerAvailable_MaxThrust_clamp;
            PowerManagerParameters.AvailablePowerIncrement_ThrustDelta = ROV.powerManager.PowerAvailable_MaxThrust_increment;
            PowerManagerParameters.AvailablePowerMax = ROV.powerManager.Absolute_Power_max;
            PowerManagerParameters.AvailablePowerMin = ROV.powerManager.Absolute_Power_min;

            AutoDepthParameter.P_Slider.Value = ROV.autoMode[0].pid.P;
            AutoDepthParameter.I_Slider.Value = ROV.autoMode[0].pid.I;
            AutoDepthParameter.D_Slider.Value = ROV.autoMode[0].pid.D;
            AutoDepthParameter.PID_Limit_Slider.Value = ROV.autoMode[0].pid.K;

            AutoHeadingParameter.P_Slider.Value = ROV.autoMode[1].pid.P;
            AutoHeadingParameter.I_Slider.Value = ROV.autoMode[1].pid.I;
            AutoHeadingParameter.D_Slider.Value = ROV.autoMode[1].pid.D;
            AutoHeadingParameter.PID_Limit_Slider.Value = ROV.autoMode[1].pid.K;
        }

        /// <summary>
        /// _devices may be omitted; the firmware handler checks it for null before use.
        /// </summary>
        public EngineRoom(SolviVia.ROV _ROV, List<SolviVia.Communication.Protocol_PRO4_IDevice> _devices = null )
        {
            ROV = _ROV;
            devices = _devices;
            // Must run before the rewrap below, because it creates the content being moved.
            this.InitializeComponent();

            this.Closing += EngineRoom_Closing;
            //We need to be able to auto-scale vs the native resoultion of the display.
            Viewbox AutoScale = new Viewbox();
           
            
            AutoScale.StretchDirection = System.Windows.Controls.StretchDirection.Both;
            AutoScale.Stretch = System.Windows.Media.Stretch.Fill;

            // A WPF element can have only one logical parent, so the content is detached from the
            // window before it becomes the Viewbox child. Stretch.Fill scales width and height
            // independently, so the aspect ratio is not kept.
            UIElement content = (UIElement)this.Content;
            this.Content = null;
            AutoScale.Child = content;
            this.Content = AutoScale;

            // Editing starts locked. UpdateUI then shows whatever the ROV object holds at
            // construction time.
            Lock_Unlock(false);
            UpdateUI();

            // Stays true while this window is open; EngineRoom_Closing clears it.
            ROV.EngineRoomMode = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at Loaded, once the visual tree is built. Every LabeledNumericSlider anywhere
            // in the window, including those nested inside the parameter panels, gets the same
            // handler.
            foreach (var editControl in SolviVia.UI.WinUtil.FindVisualChildren<SolviVia.UI.LabeledNumericSlider>(this))
            {
                editControl.SliderChanged += new Action<double, double>(editControl_SliderChanged);
            }


        }

        /// <summary>
        /// Both slider values are ignored; any movement marks the configuration dirty, which Update
        /// shows as a yellow NeedToSaveIndicator. Nothing in this window clears the flag.
        /// </summary>
        void editControl_SliderChanged(double arg1, double arg2)
        {
            ROV.AnyConfigChanged = true;
        }

        private void EngineRoom_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ROV.EngineRoomMode = false;
        }

        /// <summary>
        /// Refreshes the window from ROV while holding ROV.Lock, so its reads and writes do not
        /// interleave with other code that takes the same lock.
        /// </summary>
        public void Update()
        {
            lock (ROV.Lock)
            {
                // The save request is passed on before either branch runs, and the local flag is
                // cleared so it is not repeated on the next call.
                if (SaveParameters)
                {
                    ROV.SaveParameters = true;
                    SaveParameters = false;
                }
                // Selects the direction of transfer. After the firmware window closes, InitMode is
                // true, so while connected this branch loads the vehicle's values into the
                // controls instead of overwriting them with the old control contents.
                if (ROV.InitMode && ROV.IsConnected)
                {
                    UpdateUI();
                }
                else
                {
                    //Update the ROV based on current gui settings.  We do it this way rather than using bindings because these
                    //values are "stored" instruments and we don't want to send a command to the vehicle every time one is changed.
                    ROV.thruster[0].Slew_rate = PortStarboardThrusterParameters.SlewRate;
                    // Thruster 1 has no panel of its own and mirrors thruster 0's port/starboard
                    // settings.
                    ROV.thruster[1].Slew_rate = PortStarboardThrusterParameters.SlewRate;
                    ROV.thruster[2].Slew_rate = VertThrusterParameters.SlewRate;


                    ROV.thruster[0].Deadband = PortStarboardThrusterParameters.Deadband;
                    ROV.thruster[1].Deadband = PortStarboardThrusterParameters.Deadband;
                    ROV.thruster[2].Deadband = VertThrusterParameters.Deadband;

                    ROV.thruster[0].Max_limit_set = PortStarboardThrusterParameters.MaxLimit;
                    ROV.thruster[1].Max_limit_set = PortStarboardThrusterParameters.MaxLimit;
                    ROV.thruster[2].Max_limit_set = VertThrusterParameters.MaxLimit;

                    //Update Power Manager parameters.
                    ROV.powerManager.Voltage_LimitMin = PowerManagerParameters.MinimumVoltage;
                    ROV.powerManager.Current_LimitMax = PowerManagerParameters.MaximumCurrent;
                    ROV.powerManager.PowerAvailable_Voltage_decrement = PowerManagerParameters.AvailablePowerDecrement_Voltage;
                    ROV.powerManager.PowerAvailable_Voltage_increment = PowerManagerParameters.AvailablePowerIncrement_Voltage;
                    ROV.powerManager.PowerAvailable_Current_decrement = PowerManagerParameters.AvailablePowerDecrement_Current;
                    ROV.powerManager.PowerAvailable_Current_increment = PowerManagerParameters.AvailablePowerIncrement_Current;
                    ROV.powerManager.ThrustDelta_LimitMax = PowerManagerParameters.MaximumThrustDelta;
                    ROV.powerManager.PowerAvailable_MaxThrust_clamp = PowerManagerParameters.AvailablePowerClamp_ThrustDelta;
                    ROV.powerManager.PowerAvailable_MaxThrust_increment = PowerManagerParameters.AvailablePowerIncrement_ThrustDelta;

                    ROV.powerManager.Absolute_Power_min = PowerManagerParameters.AvailablePowerMin;
                    ROV.powerManager.Absolute_Power_max = PowerManagerParameters.AvailablePowerMax;

                    ROV.autoMode[0].pid.P = AutoDepthParameter.P_Slider.Value;
                    ROV.autoMode[0].pid.I = AutoDepthParameter.I_Slider.Value;
                    ROV.autoMode[0].pid.D = AutoDepthParameter.D_Slider.Value;
                    ROV.autoMode[0].pid.K = AutoDepthParameter.PID_Limit_Slider.Value;
                    ROV.autoMode[1].pid.P = AutoHeadingParameter.P_Slider.Value;
                    ROV.autoMode[1].pid.I = AutoHeadingParameter.I_Slider.Value;
                    ROV.autoMode[1].pid.D = AutoHeadingParameter.D_Slider.Value;
                    ROV.autoMode[1].pid.K = AutoHeadingParameter.PID_Limit_Slider.Value;

                    // Calibration data is fed only while that window is visible, and only in the
                    // push branch.
                    if (compassCalibration != null && compassCalibration.IsVisible)
                    {
                        compassCalibration.Update(ROV);

                    }

                    // Reflects ROV.AnyConfigChanged on every call, so the indicator follows the
                    // flag whichever code sets or clears it.
                    if (ROV.AnyConfigChanged)
                    {
                        NeedToSaveIndicator.Background = System.Windows.Media.Brushes.Yellow;
                    }
                    else
                    {
                        NeedToSaveIndicator.Background = System.Windows.Media.Brushes.Transparent;
                    }        
                }
                last_v = ROV.powerManager.Voltage_Tether;
                

                //PowerSupply Display
                PowerSupply.SetPowerSupplyValues(ROV.powerManager.Voltage_Tether, ROV.powerManager.Voltage_12v, ROV.powerManager.Current_12v, ROV.powerManager.PowerAvailable, ROV.powerManager.Tether_voltage_drop );

                //ROV Health Display

                ROVHealth.SetHumidity(ROV.health.InternalHumidity);
                ROVHealth.SetInternalTemp(ROV.health.InternalTemp);
                ROVHealth.SetSerialNumber(ROV.SN,ROV.HardwareComponentVersionString);
                ROVHealth.SetFirmwareVersion(ROV.FirmwareString);

                 

                // The cast truncates a fractional turnaround time toward zero; the first argument
                // is fixed at 0.
                ROVHealth.SetCommCondition(0, (int)ROV.CommStatistics.CurrentTurnAroundTime);
                ROVHealth.SetRuntime(ROV.health.TotalRuntime);


                //ROV Status information and update checks.

                PortStarboardThrusterParameters.MaxLimitActual = ROV.thruster[0].Max_limit_actual;
                // Refreshed in both branches, so the actual limits track the vehicle even while
                // the settings are being edited.
                VertThrusterParameters.MaxLimitActual = ROV.thruster[2].Max_limit_actual;

                PortStarboardThrusterStatus.Heading = ROV.navigation.Yaw;
                VerticalThrusterStatus.Pressure = ROV.navigation.RawPressure;
                
                // Converts raw servo counts to milliseconds. 14745600 / 8 gives 1843200 ticks per
                // second, so a raw value of 2765 becomes 2765 / 1843200 * 1000, about 1.5 ms, and
                // 1843200 becomes 1000 ms. Only indices 0 to 2 of servo_raw are read.
                double servo_integer_unit_conversion = 14745600;
                double servo_ticks_per_second =  servo_integer_unit_conversion / 8.0;
                double[] current_servo_ms = new double[3];
                for (int i = 0; i < 3; i++)
                {
                    current_servo_ms[i] = ROV.servo_raw[i] / servo_ticks_per_second * 1000;
                }
                PortStarboardThrusterStatus.PortServo = current_servo_ms[0];
                PortStarboardThrusterStatus.StarboardServo = current_servo_ms[1];
                VerticalThrusterStatus.Servo =current_servo_ms[2];
                VerticalThrusterStatus.PID_ErrorDisplay.Set(ROV.autoMode[0].pid.P_error, ROV.autoMode[0].pid.I_error, ROV.autoMode[0].pid.D_error, ROV.autoMode[0].pid.RawOutput);
                PortStarboardThrusterStatus.PID_ErrorDisplay.Set(ROV.autoMode[1].pid.P_error, ROV.autoMode[1].pid.I_error, ROV.autoMode[1].pid.D_error, ROV.autoMode[1].pid.RawOutput);
                
                if (PortStarboardThrusterStatus.Logging)
                {
                    // The file name is chosen on the first logged call of a session and reused
                    // until logging stops.
                    if (this.PortStarboardLogFileName == null)
                    {
                        String BaseDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\SolviVia\\";
                        if (!System.IO.Directory.Exists(BaseDirectory))
                        {
                            System.IO.Directory.CreateDirectory(BaseDirectory);
                        }
                        // The timestamp has two-digit month, day, year, hour, minute and second
                        // fields. Two sessions started within the same second would get the same
                        // name, and append mode would join them into one file.
                        PortStarboardLogFileName = BaseDirectory + DateTime.Now.ToString("MM_dd_yy_HH_mm_ss") + "_port_starboard_log.txt";
                    }
                    // Opened in append mode and closed again on each call, so every row is written
                    // out before the next call.
                    System.IO.StreamWriter f = new System.IO.StreamWriter(PortStarboardLogFileName, true);
                    Int64 filetime = (DateTime.Now).ToFileTimeUtc();
                    // ToFileTimeUtc counts 100 ns intervals, so dividing by 10000 gives
                    // milliseconds. The modulo keeps the last 1e9 ms, so this column wraps to zero
                    // about every 11.6 days; differences between rows give the intervals.
                    Int64 ms_time = (Int64)(((Double)filetime / 10000.0) % 1e9);

                    // Columns: time, yaw, thruster 0 and 1 targets divided by 100, autoMode[1]
                    // target, servo values 0 and 1, then autoMode[1] output, errors and gains.
                    // Each row ends with a comma, so a parser sees one extra empty field.
                    f.WriteLine("" +ms_time
                        + "," + ROV.navigation.Yaw
                        + "," + ROV.thruster[0].Target / 100.0
                        + "," + ROV.thruster[1].Target / 100.0
                        + "," + ROV.autoMode[1].Target
                        + "," + current_servo_ms[0]
                        + "," + current_servo_ms[1]
                        + "," + ROV.autoMode[1].pid.RawOutput
                        + "," + ROV.autoMode[1].pid.P_error
                        + "," + ROV.autoMode[1].pid.I_error
                        + "," + ROV.autoMode[1].pid.D_error
                        + "," + ROV.autoMode[1].pid.P
                        + "," + ROV.autoMode[1].pid.I
                        + "," + ROV.autoMode[1].pid.D
                        + ","
                        );
                    f.Close();
                }
                else
                {
                    // Clearing the name ensures that re-enabling logging creates a new file.
                    PortStarboardLogFileName = null;
                }

                if (VerticalThrusterStatus.Logging)
                {
                    if (this.VertLogFileName == null)
                    {
                        String BaseDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\SolviVia\\";
                        if (!System.IO.Directory.Exists(BaseDirectory))
                        {
                            System.IO.Directory.CreateDirectory(BaseDirectory);
                        }
                        VertLogFileName = BaseDirectory + DateTime.Now.ToString("MM_dd_yy_HH_mm_ss") + "_vert_log.txt";
                    }
                    // Same per-call append and close as the port/starboard log, using the vertical
                    // file name.
                    System.IO.StreamWriter f = new System.IO.StreamWriter(VertLogFileName, true);
                    Int64 filetime = (DateTime.Now).ToFileTimeUtc();
                    // Same wrapped millisecond clock as the port/starboard log.
                    Int64 ms_time = (Int64)(((Double)filetime / 10000.0) % 1e9);
                    f.WriteLine("" + ms_time 
                        + "," + ROV.navigation.RawPressure
                        + "," + ROV.thruster[2].Target/100.0
                        + "," + ROV.autoMode[0].Target
                        + "," + current_servo_ms[2]
                        + "," + ROV.autoMode[0].pid.RawOutput
                        + "," + ROV.autoMode[0].pid.P_error
                        + "," + ROV.autoMode[0].pid.I_error
                        + "," + ROV.autoMode[0].pid.D_error
                        + "," + ROV.autoMode[0].pid.P
                        + "," + ROV.autoMode[0].pid.I
                        + "," + ROV.autoMode[0].pid.D
                        + ","
                    );
                    f.Close();                    
                }
                else
                {
                    // Clearing the name ensures that re-enabling vertical logging creates a new
                    // file.
                    VertLogFileName = null;
                }


            }
        }


        /// <summary>
        /// Sets IsFauxEnable and IsEnabled together on each parameter panel, and enables or
        /// disables the calibrate, save and factory-default buttons. Locking only affects input;
        /// Update still pushes the current control values into ROV.
        /// </summary>
        public void Lock_Unlock(bool unlock)
        {
            PortStarboardThrusterParameters.IsFauxEnable = unlock;
            PortStarboardThrusterParameters.IsEnabled = unlock;
            AutoHeadingParameter.IsFauxEnable = unlock;
            AutoHeadingParameter.IsEnabled = unlock;
            VertThrusterParameters.IsFauxEnable = unlock;
            VertThrusterParameters.IsEnabled = unlock;
            AutoDepthParameter.IsFauxEnable = unlock;
            AutoDepthParameter.IsEnabled = unlock;
            PowerManagerParameters.IsFauxEnable = unlock;
            PowerManagerParameters.IsEnabled = unlock;
            CalibrateCompassButton.IsEnabled = unlock;
            SaveParametersButton.IsEnabled = unlock;
            FactoryDefaultButton.IsEnabled = unlock;
        }

        private void Lock_Click(object sender, RoutedEventArgs e)
        {
            // Flips the stored state, applies it and then swaps the lock icon to match.
            unlockControls = !unlockControls;
            Lock_Unlock(unlockControls);
            if (unlockControls)
            {
                LockUnlockButtonImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("IconUnlock");


            }
            else
            {
                LockUnlockButtonImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("IconLock");
            }
            
        }

        /// <summary>
        /// A missing or hidden firmware window is replaced by a new one after communication is
        /// stopped. A visible one is brought to the front and the method returns without stopping
        /// communication again.
        /// </summary>
        private void UpdateROVFirmware_Click(object sender, RoutedEventArgs e)
        {
            if (updateWindow == null)
            {
                // Stop returns the active port name, which the new window receives and
                // updateWindow_Closed later reuses to restart communication.
                PreviousActiveCommPort = Cockpit.commManager.Stop();
                updateWindow = new evviVex.FirmwareUpdateWindow(PreviousActiveCommPort);
            }
            else if (!updateWindow.IsVisible)
            {
                PreviousActiveCommPort = Cockpit.commManager.Stop();
                updateWindow = new evviVex.FirmwareUpdateWindow(PreviousActiveCommPort);
            }
            else
            {
                updateWindow.Topmost= true;
                updateWindow.Focus();
                return;
            }

            updateWindow.NodeIDToReset = 1;
            updateWindow.SN = "ANY";
            // The resettable list is rebuilt from devices for each newly opened window.
            updateWindow.ClearResttableDevices();

            if (devices!=null)
            {
                foreach (SolviVia.Communication.Protocol_PRO4_IDevice device in devices)
                {
                    updateWindow.AddResettableDevice("ANY", device);
                }
            }


            updateWindow.Topmost = true;
          
            double w = updateWindow.Width;
            double h = updateWindow.Height;

            // Centers the window on the primary screen. For example, a 1920 by 1080 screen and a
            // 600 by 400 window give x = 660 and y = 340.
            double ScreenWidth = SolviVia.UI.ScreenEnumerator.ScreenCoords[SolviVia.UI.ScreenEnumerator.primary].Width;
            double ScreenHeight = SolviVia.UI.ScreenEnumerator.ScreenCoords[SolviVia.UI.ScreenEnumerator.primary].Height;

            double x = (ScreenWidth-w)/2.0;
            double y = (ScreenHeight-h)/2.0;
            WindowOpenAnimator anim = new WindowOpenAnimator(updateWindow,x,y,w,h);
            // Subscribed once per new window; the handler removes itself when that window closes.
            updateWindow.Closed += new EventHandler(updateWindow_Closed);
        }

        /// <summary>
        /// Sets InitMode before restarting communication, so once the link is back, Update loads
        /// the vehicle's values into the controls instead of pushing the current control values.
        /// </summary>
        void updateWindow_Closed(object sender, EventArgs e)
        {
            updateWindow.Closed -= new EventHandler(updateWindow_Closed);
            ROV.InitMode = true;
            Cockpit.commManager.Start(PreviousActiveCommPort);
        }
        /// <summary>
        /// Moves keyboard focus away from the focused element so that it loses focus and commits
        /// any pending edit. The save flag is set only after that.
        /// </summary>
        private void ParameterUpdate_Click(object sender, RoutedEventArgs e)
        {
            //Ensures any outstanding gui entries are forced to update, this causes the LostFocus 
            //event to be triggered then we can carry on with saving the ROV.
            System.Windows.Input.Keyboard.FocusedElement.ReleaseMouseCapture();
            System.Windows.Input.TraversalRequest tRequest = null;
            if (System.Windows.Input.Keyboard.FocusedElement as UIElement != null)
            {

                tRequest =
                    new System.Windows.Input.TraversalRequest(
                        System.Windows.Input.FocusNavigationDirection.Next);

                // Tries the next focusable element first. If focus cannot move forward, it falls
                // back to the previous element.
                if (!(System.Windows.Input.Keyboard.FocusedElement as UIElement).MoveFocus(tRequest))
                {
                    tRequest =
                   new System.Windows.Input.TraversalRequest(
                       System.Windows.Input.FocusNavigationDirection.Previous);

                    (System.Windows.Input.Keyboard.FocusedElement as UIElement).MoveFocus(tRequest);
                }
                
            }
            // Only a request; Update hands it to ROV under the lock on its next call.
            SaveParameters = true;
        }


        /// <summary>
        /// Returns the settings from the standard file that best matches the vehicle's hardware
        /// component versions. Falls back to ixriTo_EngineRoomDefault.config when none matches.
        /// If loading fails, a freshly constructed settings object is returned.
        /// </summary>
        public Cockpit_EngineRoomDefault_Data FindStandardConfigurationFile()
        {
            Cockpit_EngineRoomDefault_Data settingsData = new Cockpit_EngineRoomDefault_Data();
            SolviVia.Util.ConfigurationFile<Cockpit_EngineRoomDefault_Data> f = new SolviVia.Util.ConfigurationFile<Cockpit_EngineRoomDefault_Data>();

            String filename = "ixriTo_EngineRoomDefault.config";
            String best_match_config_filename = null;

            try
            {
                // Lists the EngineRoomConfigurations folder under the configuration file's
                // standard directory. If the listing throws, for example because the folder is
                // missing, the catch below leaves the default name in place.
                String config_directory = f.StandardDirectory +  "EngineRoomConfigurations";
                String[] config_filenames = System.IO.Directory.GetFiles(config_directory);
                int best_config_match_count = 0;

                // Without component versions, no standard file is considered and the default name
                // is used.
                if (ROV.HardwareComponentVersion != null)
                {
                    //Determine the standard file that best suits the vehicle in question.
                    foreach (String file in config_filenames)
                    {
                        // The name is split on underscores and dots. For example,
                        // Standard_A2_B3.config gives Standard, A2, B3 and config; with component
                        // versions A2 and C1, the match count is 1.
                        String[] tokens = System.IO.Path.GetFileName(file).Split(new Char[] { '_', '.' });
                        // The first token is compared case-insensitively, so a Standard prefix and
                        // a standard prefix both qualify.
                        if (tokens[0].ToLower() == "standard")
                        {
                            int current_config_match_count = 0;
                            foreach (String component_version in ROV.HardwareComponentVersion)
                            {
                                if (tokens.Contains(component_version))
                                {
                                    current_config_match_count++;
                                }
                            }
                            // Because the comparison is strictly greater, a tie keeps the earlier
                            // file in GetFiles order, and a file with zero matches is never
                            // chosen.
                            if (current_config_match_count > best_config_match_count)
                            {
                                best_config_match_count = current_config_match_count;
                                // Stored as a relative path with a leading folder segment, so
                                // f.Load receives it in the same way as the default name.
                                best_match_config_filename = "\\EngineRoomConfigurations\\"+System.IO.Path.GetFileName(file);
                            }
                        }
                    }
                }
            }
            catch
            {
                //Do nothing we'll just load the default instead.
            }

            if (best_match_config_filename != null)
            {
                filename = best_match_config_filename;
            }
            // If loading fails or yields no data, the freshly constructed object from the start of
            // the method is returned.
            if (f.Load(filename) && f.Data != null)
			{
                settingsData = f.Data;
			}

            return settingsData;
        }
        /// <summary>
        /// Fills only the controls from the best-matching standard file. The values reach ROV on
        /// the next pushing Update and are saved only through the save button.
        /// </summary>
        private void FactoryDefaults_Click(object sender, RoutedEventArgs e)
        {
            Cockpit_EngineRoomDefault_Data settingsData = FindStandardConfigurationFile();




            PortStarboardThrusterParameters.SlewRate = settingsData.PortStarboard_Slew;
            PortStarboardThrusterParameters.Deadband = settingsData.PortStarboard_DeadBand;
            PortStarboardThrusterParameters.MaxLimit = settingsData.PortStarboard_MaxLimit;

			
            VertThrusterParameters.SlewRate = settingsData.Vertical_Slew;
            VertThrusterParameters.Deadband = settingsData.Vertical_DeadBand;
            VertThrusterParameters.MaxLimit = settingsData.Vertical_MaxLimit;

            AutoDepthParameter.P_Slider.Value = settingsData.AutoDepth_P;
            AutoDepthParameter.I_Slider.Value = settingsData.AutoDepth_I;
            AutoDepthParameter.D_Slider.Value = settingsData.AutoDepth_D;
            AutoDepthParameter.PID_Limit_Slider.Value = settingsData.AutoDepth_Limit;

            AutoHeadingParameter.P_Slider.Value = settingsData.AutoHeading_P;
            AutoHeadingParameter.I_Slider.Value = settingsData.AutoHeading_I;
            AutoHeadingParameter.D_Slider.Value = settingsData.AutoHeading_D;
            AutoHeadingParameter.PID_Limit_Slider.Value = settingsData.AutoHeading_Limit;

            // The settings names differ from the panel names: Power_Trigger_* values fill the
            // voltage, current and thrust limits, Power_Limit_* the decrements and Power_Recover_*
            // the increments.
            PowerManagerParameters.MinimumVoltage = settingsData.Power_Trigger_Voltage;
            PowerManagerParameters.MaximumCurrent = settingsData.Power_Trigger_Current;
            PowerManagerParameters.AvailablePowerDecrement_Voltage = settingsData.Power_Limit_Voltage;
            PowerManagerParameters.AvailablePowerIncrement_Voltage = settingsData.Power_Recover_Voltage;
            PowerManagerParameters.AvailablePowerDecrement_Current = settingsData.Power_Limit_Current;
            PowerManagerParameters.AvailablePowerIncrement_Current = settingsData.Power_Recover_Current;
            PowerManagerParameters.AvailablePowerMin = settingsData.Absolute_Power_min;
            PowerManagerParameters.AvailablePowerMax = settingsData.Absolute_Power_max;
            PowerManagerParameters.MaximumThrustDelta = settingsData.Power_Trigger_Thrust;
            PowerManagerParameters.AvailablePowerClamp_ThrustDelta = settingsData.PowerAvailable_MaxThrust_clamp;
            PowerManagerParameters.AvailablePowerIncrement_ThrustDelta = settingsData.PowerAvailable_MaxThrust_increment;
        }
        /// <summary>
        /// Follows the same single-instance pattern as the firmware window. A visible calibration
        /// window is focused and restored from minimized instead of being recreated.
        /// </summary>
        private void CalibrateCompassButton_Click(object sender, RoutedEventArgs e)
        {
            if (compassCalibration == null)
            {
                compassCalibration = new CompassCalibration();
            }
            else if (!compassCalibration.IsVisible)
            {
                compassCalibration = new CompassCalibration();

            }
            else
            {
                compassCalibration.Focus();
                if (compassCalibration.WindowState == System.Windows.WindowState.Minimized)
                {
                    compassCalibration.WindowState = System.Windows.WindowState.Normal;
                }
                return;
            }

            //Keeps our window in the center of the primary screen.
            compassCalibration.Owner = this;
            compassCalibration.Topmost = true;
            double w = compassCalibration.Width;
            double h = compassCalibration.Height;

            double ScreenWidth = SolviVia.UI.ScreenEnumerator.ScreenCoords[SolviVia.UI.ScreenEnumerator.primary].Width;
            double ScreenHeight = SolviVia.UI.ScreenEnumerator.ScreenCoords[SolviVia.UI.ScreenEnumerator.primary].Height;

            double x = (ScreenWidth - w) / 2.0;
            double y = (ScreenHeight - h) / 2.0;

            // The centered rectangle is computed as for the firmware window and handed to
            // WindowOpenAnimator together with the window.
            WindowOpenAnimator anim = new WindowOpenAnimator(compassCalibration, x, y, w, h);
           

        }

        /// <summary>
        /// Forwards the request to ROV.RequestReset without taking ROV.Lock or changing any state
        /// in this window.
        /// </summary>
        private void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            ROV.RequestReset();
        }

    }
}

#pragma warning restore 1591
