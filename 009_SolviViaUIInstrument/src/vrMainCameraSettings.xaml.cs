/*
 * A camera instrument panel that shows the main lights level and the camera tilt and focus, and
 * turns clicks and key presses into pending fields that Update hands to the ROV and then clears.
 * Keypad clicks set a pending button command, quick-command clicks set a pending command index,
 * and the switch button toggles a local camera choice and raises a request flag. Each Update draws
 * the readouts, starts any pending quick command, and sends the keypad button only while no quick
 * command runs. While a command runs, Update calls RunQuickCommand, and the menu buttons stay
 * disabled until it returns true. Setup should run before use so the quick-command buttons are
 * filled in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Interaction logic for vrMainCameraSettings.xaml
    /// </summary>
    public partial class vrMainCameraSettings : InstrumentBase, IInstrumentROV_RequiresSetup
    {
        /// <summary>
        /// Panel index of the clicked quick-command button; it stays non-null until the next Update
        /// passes it to InvokeCameraQuickCommand.
        /// </summary>
        private int? camera_button_quick_command = null;
        /// <summary>
        /// Set by CameraSwitch_Click; Update copies currentCamera into the ROV and clears this
        /// flag.
        /// </summary>
        private bool RequestCameraSwitch = false;

        /// <summary>
        /// Set by the keypad clicks. Read and reset to RESET (no button) by Update.
        /// </summary>
        private SolviVia.Camera.CameraButtonCommands camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.RESET;
        /// <summary>
        /// Local camera choice toggled by the switch button and checked before keys are forwarded;
        /// it is never read back from the ROV.
        /// </summary>
        private SolviVia.ROV.SelectedCamera currentCamera = SolviVia.ROV.SelectedCamera.MainCamera;

        /// <summary>
        /// Handlers are attached after InitializeComponent because the named child elements exist
        /// only from then on.
        /// </summary>
        public vrMainCameraSettings()
        {
            InitializeComponent();

            CameraButtonKeypad.Up.Click += new RoutedEventHandler(Up_Click);
            CameraButtonKeypad.Down.Click += new RoutedEventHandler(Down_Click);
            CameraButtonKeypad.Left.Click += new RoutedEventHandler(Left_Click);
            CameraButtonKeypad.Right.Click += new RoutedEventHandler(Right_Click);
            CameraQuickCommands.QuickCommand_Click += new Action<int>(CameraQuickCommands_QuickCommand_Click);
            //When the instrument panel has keyboard focus, these routines allow keyboard input to be forwarded
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyUpEvent, new KeyEventHandler(MainCameraKeyUp), true);
        }

        /// <summary>
        /// The list may be null; CameraQuickCommands hides every button and shows at most as many
        /// as it has. With no commands, the quick-menu button is collapsed, and nothing in this
        /// class shows it again.
        /// </summary>
        public void Setup(SolviVia.ROV rov)
        {
            CameraQuickCommands.SetCommandButtons(rov.mainCamera.QuickCommands);

            if ((rov.mainCamera.QuickCommands == null) || (rov.mainCamera.QuickCommands.Count == 0))
            {
                QuickMenuButton.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// Visually disables the panel with the FauxDisable overlay and truly disables only
        /// CameraSwitch.
        /// </summary>
        private void EnableAllCameraMenuButtons(bool enabled)
        {
            if(enabled)
            {
                FauxDisable.Visibility = Visibility.Collapsed;
                CameraSwitch.IsEnabled = true;
            }
            else
            {
                FauxDisable.Visibility = Visibility.Visible;
                CameraSwitch.IsEnabled = false;
            }
        }

        /// <summary>
        /// The panel is disabled at the click rather than in Update, so a second command can't be
        /// chosen before the first is handed over.
        /// </summary>
        private void CameraQuickCommands_QuickCommand_Click(int cmd)
        {
            EnableAllCameraMenuButtons(false);
            camera_button_quick_command = cmd;
        }

        #region Boilerplate

        public string InstrumentName
        {
            get { return "Main Camera"; }
        }

        public string LongDescription
        {
            get { return "Provides indication of any ROV system faults detected"; }
        }

        /// <summary>
        /// Default placement is the top-left corner at the control's own size.
        /// </summary>
        public override System.Nullable<Rect> DefaultLocation
        {
            get
            {
                return new Rect(0, 0, this.Width, this.Height);
            }
        }

        /// <summary>
        /// Explicit interface members forward to the base class and to the inherited WPF event.
        /// </summary>
        string IInstrument.ApplicationName
        {
            get { return base.ApplicationName; }
            set { base.ApplicationName = value; }
        }

        event DependencyPropertyChangedEventHandler IInstrument.IsVisibleChanged
        {
            add { this.IsVisibleChanged += value; }
            remove { this.IsVisibleChanged -= value; }
        }

        #endregion

        #region Active Instrument Code

        /// <summary>
        /// Rotates TiltNeedle about its fixed start (X1,Y1) and keeps its current length, because
        /// the length is measured before X2 and Y2 are rewritten. The angle is negated because
        /// screen y grows downward: tilt 90 gives tiltRad -π/2, so the needle ends at (cx,
        /// cy-length) and points up. Focus from -100 to 100 maps to a fraction 0..1 along the
        /// needle, so a length of 80 and focus 0 place the focus mark 40 from the centre.
        /// </summary>
        public void SetTiltFocus(double tiltAngle, double focus)
        {

            double cx = TiltNeedle.X1;
            double cy = TiltNeedle.Y1;
            double tiltRad = -tiltAngle * Math.PI / 180;
            double length = Math.Sqrt((TiltNeedle.X2 - TiltNeedle.X1) * (TiltNeedle.X2 - TiltNeedle.X1) +
                (TiltNeedle.Y2 - TiltNeedle.Y1) * (TiltNeedle.Y2 - TiltNeedle.Y1));
            double tx = cx + length * Math.Cos(tiltRad);
            double ty = cy + length * Math.Sin(tiltRad);
            double focusLength = length * ((focus + 100) / 200.0);
            double fx = cx + focusLength * Math.Cos(tiltRad);
            double fy = cy + focusLength * Math.Sin(tiltRad);
            // The offsets (-sin t, cos t) are perpendicular to the needle direction (cos t, sin
            // t), giving a 26-unit cross mark centred on (fx,fy).
            FocusNeedle.X1 = fx - 13 * Math.Sin(-tiltRad);
            FocusNeedle.X2 = fx + 13 * Math.Sin(-tiltRad);
            FocusNeedle.Y1 = fy - 13 * Math.Cos(-tiltRad);
            FocusNeedle.Y2 = fy + 13 * Math.Cos(-tiltRad);
            TiltNeedle.X2 = tx;
            TiltNeedle.Y2 = ty;


            TiltValueLabel.Content = tiltAngle.ToString() + ' ' + '\u00B0';
            FocusValueLabel.Content = (focus) + "   ";
        }

        /// <summary>
        /// The order matters: the pending quick command is handed over before the running check,
        /// and the keypad command is cleared last.
        /// </summary>
        public void Update(SolviVia.ROV rov)
        {
            LightsLabel.Content = rov.mainLights.Target + "%";
            LightsIndicator.Value = rov.mainLights.Target;

            SetTiltFocus(rov.mainCamera.Tilt, rov.mainCamera.Focus);

            //Check quick command first
            if (camera_button_quick_command != null)
            {
                rov.mainCamera.InvokeCameraQuickCommand(camera_button_quick_command.Value);
                camera_button_quick_command = null;
            }

            //Perform UI stuff if the Camera Quick Command is not running
            if (rov.mainCamera.CameraQuickCommandRunning == false)
            {
                // SetCamera runs only when no quick command runs, so it can't collapse the overlay
                // put up for a running command. The pending keypad button, or RESET, becomes the
                // manual button state.
                SetCamera(rov.currentCamera);
                rov.mainCamera.ManualButtonState = camera_button_command_pending;
            }
            else if (rov.mainCamera.RunQuickCommand())
            {
                // A true result from RunQuickCommand ends the disabled state set at the click.
                EnableAllCameraMenuButtons(true);
            }


            //activated by the switch camera button handler
            if (RequestCameraSwitch)
            {
                // The switch is applied after SetCamera, so the label follows the new camera on
                // the next Update.
                rov.currentCamera = currentCamera;
                RequestCameraSwitch = false;
            }

            // Each click is delivered in at most one Update. Clicks between two Updates overwrite
            // each other, so only the last one is sent, and clicks made while a quick command runs
            // are dropped.
            camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.RESET;
        }

        /// <summary>
        /// Each keypad handler only records its button; Update delivers it.
        /// </summary>
        private void Left_Click(object sender, RoutedEventArgs e)
        {
            camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.LEFT;
        }

        private void Right_Click(object sender, RoutedEventArgs e)
        {
            camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.RIGHT;
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.DOWN;
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.UP;
        }

        /// <summary>
        /// Visibility is judged by opacity. Opening the quick menu zeroes the keypad's opacity
        /// without collapsing it, so Menu_Active then reads false.
        /// </summary>
        private bool QuickMenu_Active
        {
            get
            {
                return (CameraQuickCommands.Opacity == 0) ? false : true;
            }
            set
            {
                if (value)
                {
                    this.CameraQuickCommands.Opacity = 1.0;
                    this.CameraQuickCommands.Visibility = Visibility.Visible;
                    CameraButtonKeypad.Opacity = 0;
                    TiltGuage.Opacity = 0;
                }
                else
                {
                    this.CameraQuickCommands.Opacity = 0;
                    this.CameraQuickCommands.Visibility = Visibility.Collapsed;
                    CameraButtonKeypad.Opacity = 0;
                    TiltGuage.Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Closing either menu collapses both panels and brings the tilt gauge back.
        /// </summary>
        private bool Menu_Active
        {
            get
            {
                return (CameraButtonKeypad.Opacity == 0) ? false : true;
            }
            set
            {
                if (value)
                {
                    CameraButtonKeypad.Opacity = 1.0;
                    CameraButtonKeypad.Visibility = Visibility.Visible;
                    this.CameraQuickCommands.Opacity = 0;
                    this.CameraQuickCommands.Visibility = Visibility.Collapsed;
                    TiltGuage.Opacity = 0;
                }
                else
                {
                    CameraButtonKeypad.Opacity = 0;
                    this.CameraQuickCommands.Opacity = 0;
                    CameraButtonKeypad.Visibility = Visibility.Collapsed;
                    this.CameraQuickCommands.Visibility = Visibility.Collapsed;
                    TiltGuage.Opacity = 1.0;
                }
            }
        }

        /// <summary>
        /// Opening the menu also sends MENU to the camera. Space and Escape reach this through a
        /// simulated press.
        /// </summary>
        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            camera_button_command_pending = SolviVia.Camera.CameraButtonCommands.MENU;
            // MENU is sent to the camera at the next Update; the keypad is then shown.
            Menu_Active = true;
        }

        private void QuickMenuButton_Click(object sender, RoutedEventArgs e)
        {
            QuickMenu_Active = true;
        }

        /// <summary>
        /// Clicking the tilt indicator closes whichever menu is open.
        /// </summary>
        private void TiltIndicatorButton_Click(object sender, RoutedEventArgs e)
        {
            Menu_Active = false;
        }

        /// <summary>
        /// Registered for every Window with handledEventsToo set, so it sees key-ups across the
        /// application, even ones already handled. Keys are forwarded only while the main camera is
        /// selected and either the keypad menu is open or this control has focus. Arrow keys map to
        /// the keypad and Space maps to the menu button. Escape maps to the menu button only while
        /// the keypad is visible.
        /// </summary>
        void MainCameraKeyUp(object sender, KeyEventArgs e)
        {
            if (currentCamera != SolviVia.ROV.SelectedCamera.MainCamera) return;
            if (!Menu_Active && Keyboard.FocusedElement != this) return;

            Button but = null;
            if (e.Key == System.Windows.Input.Key.Up)
                but = CameraButtonKeypad.Up;
            else if (e.Key == System.Windows.Input.Key.Down)
                but = CameraButtonKeypad.Down;
            else if (e.Key == System.Windows.Input.Key.Left)
                but = CameraButtonKeypad.Left;
            else if (e.Key == System.Windows.Input.Key.Right)
                but = CameraButtonKeypad.Right;
            else if (e.Key == System.Windows.Input.Key.Space)
                but = MenuButton;
            else if ((CameraButtonKeypad.Opacity > 0) && (e.Key == System.Windows.Input.Key.Escape))
                but = MenuButton;

            if (but != null)
            {
                // The pointer is moved to a point 10,10 inside the button, in screen coordinates,
                // before the press is simulated.
                System.Windows.Point pt = but.PointToScreen(new System.Windows.Point(10, 10));
                WinUtil.MouseCoordSet(pt.X, pt.Y);
                WinUtil.SimulateButtonPress(but);
            }
        }
        #endregion

        /// <summary>
        /// For an external camera, the FauxDisable overlay makes the panel look disabled, and the
        /// label shows "External".
        /// </summary>
        public void SetCamera(SolviVia.ROV.SelectedCamera camera)
        {
            bool main = true;
            if (camera == SolviVia.ROV.SelectedCamera.MainCamera)
                main = true;
            else
                main = false;

            if (main)
            {
                FauxDisable.Visibility = Visibility.Collapsed;
                CameraLabel.Content = "Main Camera";
            }
            else
            {
                FauxDisable.Visibility = Visibility.Visible;
                CameraLabel.Content = "External";
            }
        }

        /// <summary>
        /// Toggles only the local choice; the ROV receives it at the next Update through
        /// RequestCameraSwitch.
        /// </summary>
        private void CameraSwitch_Click(object sender, RoutedEventArgs e)
        {
            RequestCameraSwitch = true;

            if (currentCamera == SolviVia.ROV.SelectedCamera.MainCamera)
                currentCamera = SolviVia.ROV.SelectedCamera.ExternalCamera;
            else
                currentCamera = SolviVia.ROV.SelectedCamera.MainCamera;
        }
    }
}
