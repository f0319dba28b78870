namespace SolviVia.UI
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Resources;
    using System.Windows.Threading;
    
    /// <summary>
    /// Interaction logic for LaunchBarControl.xaml
    /// </summary>
    public partial class LaunchBarControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs once the fade has reached zero opacity. It hides the icon and drops the finished
        /// animation.
        /// </summary>
        private void USBEventfade_Completed(object sender, EventArgs e)
        {
            // Clearing the field lets the next autofade call build and start a new fade. While
            // this is non-null, further autofade calls start no second fade.
            this.USBEventfade = null;
            this.USBEventIcon.Visibility = System.Windows.Visibility.Hidden;
            // The finished fade would hold Opacity at 0 over the local value set by the next show.
            this.USBEventIcon.BeginAnimation(System.Windows.Controls.Image.OpacityProperty, null);
        }

        #region Private Data Members

        /// <summary>
        /// Animatio for fading out the USB event icon
        /// </summary>
        private DoubleAnimation USBEventfade = null;

        /// <summary>
        /// Alpha or Beta versions
        /// </summary>
        private bool _alphaVersion = false;
        private bool _betaVersion = false;
        private bool _demoVersion = false;

        #endregion
        #region Public Interface

        /// <summary>
        /// Constructor
        /// </summary>
        public LaunchBarControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set the application name and version
        /// </summary>
        /// <param name="name"></param>
        /// <param name="version"></param>
        public void SetApplicationInfo(string name, Version version)
        {
            this.AppName.Content = name + " " + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
            this.AppName.ToolTip = name + " " + version.ToString();
            this.CompanyNameLabel.ToolTip = name + " " + version.ToString();
        }

        /// <summary>
        /// Call to add user control
        /// </summary>
        /// <param name="control">User control</param>
        public void AddControl(FrameworkElement control)
        {
            // Controls line up left to right in the order they are added. An element that already
            // has a parent cannot be added again.
            this.Panel.Children.Add(control);
        }

        /// <summary>
        /// Call to Remove a specific user control
        /// </summary>
        /// <param name="control"></param>
        public void RemoveControl(FrameworkElement control)
        {
            // Removing a control that is not in the panel does nothing.
            this.Panel.Children.Remove(control);
        }

        /// <summary>
        /// This is the help button.  You can use this to change the presence.  This is good for open help documents in
        /// an event handler function
        /// </summary>
        public Button ButtonHelp
        {
            get
            {
                return this.HelpButton;
            }
        }

        /// <summary>
        /// This is the Off button.  Use this to add event handlers for chenging the presence to off or other things
        /// </summary>
        public Button ButtonOff
        {
            get
            {
                return this.OffButton;
            }
        }

        /// <summary>
        /// Something you can set. If set the help button will trigger this
        /// to be launched.
        /// </summary>
        public System.Action RunHelp { get; set; }

        /// <summary>
        /// Call when the help button is clicked and there is no event handler hooked to the help but - RunHelp is called
        /// if set for you to start what is need for help
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // With RunHelp unset, a click does nothing here. Handlers attached through
            // ButtonHelp.Click still run either way.
            if (RunHelp != null)
                RunHelp();
        }

        /// <summary>
        /// Call to show when a USB event occurs. 
        /// </summary>
        /// <param name="autofade">If true the icon will fade away automatically</param>
        public void ShowUSBEventNotificationIcon(bool autofade)
        {
            this.USBEventIcon.Opacity = 1;
            this.USBEventIcon.Visibility = System.Windows.Visibility.Visible;
            // Only autofade calls animate. Without autofade, the icon stays visible until
            // something else hides it.
            if (autofade && (this.USBEventfade == null))
            {
                // The fade goes from fully opaque to fully transparent over 5 seconds. Completed
                // then hides the icon.
                this.USBEventfade = new DoubleAnimation();
                this.USBEventfade.From = 1.0;
                this.USBEventfade.To = 0.0;
                this.USBEventfade.Completed += new EventHandler(this.USBEventfade_Completed);
                this.USBEventfade.Duration = new Duration(TimeSpan.FromSeconds(5));
                this.USBEventIcon.BeginAnimation(System.Windows.Controls.Image.OpacityProperty, this.USBEventfade);
            }
        }

        /// <summary>
        /// Set to true if this is an alpha version - change the Eventpresence label to Alpha for this
        /// </summary>
        public bool AlphaVersion
        {
            get { return _alphaVersion; }
            set
            {
                _alphaVersion = value;
                // Alpha, beta and demo share one label, so the last tag set to true decides its
                // text and colour. Setting any of the three to false hides the label even if
                // another flag is still true.
                if (value == true)
                {
                    this.AlphaBetaLabel.Content = "ALPHA";
                    this.AlphaBetaLabel.Foreground = Brushes.Red;
                    this.AlphaBetaLabel.Visibility = Visibility.Visible;
                    this.CompanyAndEventDisplayPanel.Opacity = 0.5;
                }
                else
                    this.AlphaBetaLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Set to true if this is a beta version - change the Eventpresence label to beta for this
        /// </summary>
        public bool BetaVersion
        {
            get { return _betaVersion; }
            set
            {
                _betaVersion = value;
                // Shares AlphaBetaLabel with AlphaVersion and DemoVersion. See the note there.
                if (value == true)
                {
                    this.AlphaBetaLabel.Content = "BETA";
                    this.AlphaBetaLabel.Foreground = Brushes.YellowGreen;
                    this.AlphaBetaLabel.Visibility = Visibility.Visible;
                    this.CompanyAndEventDisplayPanel.Opacity = 0.5;
                }
                else
                    this.AlphaBetaLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Set to true if this is a demo version
        /// </summary>
        public bool DemoVersion
        {
            get { return _demoVersion; }
            set
            {
                _demoVersion = value;
                // Shares AlphaBetaLabel with AlphaVersion and BetaVersion. See the note there.
                if (value == true)
                {
                    this.AlphaBetaLabel.Content = "Demo";
                    this.AlphaBetaLabel.Foreground = Brushes.DarkBlue;
                    this.AlphaBetaLabel.Visibility = Visibility.Visible;
                    this.CompanyAndEventDisplayPanel.Opacity = 0.5;
                }
                else
                    this.AlphaBetaLabel.Visibility = Visibility.Hidden;
            }
        }

        #endregion
    }
}
