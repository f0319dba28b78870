/*
 * Runs a borderless, transparent window as an app bar along the bottom of a screen, sized to the
 * screen's width and to its content's height. It registers with AppBarHelper when loaded and
 * unregisters on closing. Most other members pass straight through to the inner lb control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace SolviVia.UI
{
    public partial class LaunchBar : Window
    {
        int screenID;
        public LaunchBar()
        {
            InitializeComponent();
            AllowsTransparency = true;
            WindowStyle = WindowStyle.None;
            this.Background = System.Windows.Media.Brushes.Transparent;
            SetWindow(ScreenEnumerator.primary);
            lb.ButtonOff.Click += new RoutedEventHandler(ButtonOff_Click);
            this.Loaded += new RoutedEventHandler(LaunchBar_Loaded);
            this.Closing += new CancelEventHandler(LaunchBar_Closing);
        }
        /// <summary>
        /// An index with no matching screen falls back to the primary screen, and screenID is
        /// updated so the app bar registration uses the same screen.
        /// </summary>
        public void SetWindow(int _screenID)
        {
            screenID = _screenID;
            WindowStartupLocation = WindowStartupLocation.Manual;
            try
            {
                Width = ScreenEnumerator.ScreenCoords[screenID].Width;
            }
            catch // bad index
            {
                screenID = ScreenEnumerator.primary;
                Width = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width;
            }
            // The content is measured with unlimited space to find its natural height. Top is the
            // screen height minus that height, which places the bar flush with the bottom of the
            // screen.
            SizeToContent = SizeToContent.Height;
            Size maxSize = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
            lb.Measure(maxSize);
            // Left is always 0, whichever screen is chosen.
            Left = 0;
            try
            {
                Top = ScreenEnumerator.ScreenCoords[screenID].Height - lb.DesiredSize.Height;
            }
            catch // bad index
            {
                screenID = ScreenEnumerator.primary;
                Top = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height - lb.DesiredSize.Height;
            }
            Height = lb.DesiredSize.Height;
        }
        public void SetApplicationInfo(String name, Version version)
        {
            lb.SetApplicationInfo(name, version);
        }
        /// <summary>
        /// Closing the bar this way ends the whole application, not just this window.
        /// </summary>
        void ButtonOff_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        void LaunchBar_Loaded(object sender, RoutedEventArgs e)
        {
            // Registration waits until Loaded, when the window exists on screen.
            AppBarHelper.SetAppBar(this, AppBarHelper.ABEdge.Bottom, screenID);
        }
        void LaunchBar_Closing(object sender, CancelEventArgs e)
        {
            AppBarHelper.RemoveAppBar(this);
        }
        public void AddControl(FrameworkElement control)
        {
            lb.AddControl(control);
        }
        public void RemoveControl(FrameworkElement control)
        {
            lb.RemoveControl(control);
        }
        public Action RunHelp
        {
            get { return lb.RunHelp; }
            set { lb.RunHelp = value; }
        }

        public void ShowUSBEventNotificationIcon(bool autofade)
        {
            lb.ShowUSBEventNotificationIcon(autofade);
        }

        public bool AlphaVersion
        {
            set { lb.AlphaVersion = value; }
            get { return lb.AlphaVersion; }
        }
        public bool BetaVersion
        {
            set { lb.BetaVersion = value; }
            get { return lb.BetaVersion; }
        }
        public bool DemoVersion
        {
            set { lb.DemoVersion = value; }            
            get { return lb.DemoVersion; }
        }
    }
}
