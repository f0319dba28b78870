using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using SolviVia.UI;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for VideoRecordingIndicator.xaml
    /// </summary>
    public partial class VideoRecordingIndicator : System.Windows.Controls.UserControl
    {
        DispatcherTimer BlinkTimer;
        private VideoDisplay VideoWindow;
        private SolviVia.UI.TransparentFloatingWindow tw;
        private double PositionMargin_x = 35;
        private double PositionMargin_y = 35;
        private double parent_left = (720-74); // 720 default width, less our width
        /// <summary>
        /// Top and width stay at 0 until the parent reports a move or resize.
        /// </summary>
        private double parent_top;
        private double parent_width;
        private bool blink = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public VideoRecordingIndicator()
        {
            InitializeComponent();
            tw = new SolviVia.UI.TransparentFloatingWindow(false);
            BlinkTimer = new DispatcherTimer();
            // Each tick flips visibility, so a full on/off cycle takes one second.
            BlinkTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            BlinkTimer.Tick += BlinkTimer_Tick;
            Opacity = 0.5;
            // Starts hidden and not blinking until Start is called.
            Stop();
        }
        /// <summary>
        /// Show the item in its own top-most window
        /// </summary>
        public void Show()
        {
            tw.Show();
        }
        /// <summary>
        /// Glue the item to the video disaply as if it was a part of it.  This has the effect of:
        /// 1.  Moving this object when the video display moves
        /// 2.  Bringing this object to the front when the video display is brought to font.
        /// 3.  When the video display is closed, this object closed as well.
        /// </summary>
        /// <param name="parent"></param>
        public void Attach(VideoDisplay parent)
        {
            VideoWindow = parent;
            // The floating window takes this control's fixed size, 74 x 30 from the XAML.
            tw.Width = this.Width;
            tw.Height = this.Height;
            tw.Bind(this, true);

            VideoWindow.LocationChanged += parent_LocationChanged;
            VideoWindow.SizeChanged += VideoWindow_SizeChanged;
            // Attach itself sets no position; placement waits for one of these parent events.
            VideoWindow.Initialized += VideoWindow_Initialized;
        }

        /// <summary>
        /// the window has been initialized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoWindow_Initialized(object sender, EventArgs e)
        {
            // Uses the cached left, top and width, which still hold their defaults if the parent
            // has not moved or resized yet.
            SetPosition(VideoWindow);

        }
        /// <summary>
        /// Used to free up all event handlers when detaching from the VideoCapture object or closing.
        /// </summary>
        /// <param name="parent"></param>
        public void Detach(System.Windows.Window parent)
        {
            // Free up all event handlers when this object is detatched 
            // or it's parent VisualWindow's are closed.
            parent.LocationChanged -= parent_LocationChanged;
            // Must receive the same window given to Attach, or the handlers stay subscribed.
            parent.Initialized -= VideoWindow_Initialized;
            parent.SizeChanged -= VideoWindow_SizeChanged;
        }
        /// <summary>
        /// Handles actual setting of position with respect to the parent window
        /// </summary>
        /// <param name="parent"></param>
        private void SetPosition(Window parent)
        {
            // Pins the indicator to the parent's top-right corner, inset by the margins. Example:
            // left 100, width 720, indicator 74 wide gives x = 100 + 720 - 74 - 35 = 711.
            double x = parent_left + parent_width - tw.ActualWidth - PositionMargin_x;
            double y = parent_top + PositionMargin_y;

            tw.Left = x;
            tw.Top = y;
        }
        /// <summary>
        /// sets positions and offsets when the parent window moves.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void parent_LocationChanged(object sender, EventArgs e)
        {
            Window parent = (Window)sender;
            // Left and top are cached because the size handler updates only the width and reuses
            // these.
            parent_left = parent.Left;
            parent_top = parent.Top;
            SetPosition(parent);
        }
        /// <summary>
        /// sets positions and offsets when the parent window changes its size.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Window parent = (Window)sender;
            parent_width = parent.ActualWidth;
            SetPosition(parent);
        }

        /// <summary>
        /// Sets the audio indicator based on the value of VideoWindow.AudioCapture
        /// </summary>
        private void SetAudioIndicator()
        {
            if (VideoWindow.AudioCapture)
            {
                AudioIndicator.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                AudioIndicator.Visibility = System.Windows.Visibility.Hidden;
            }

        }
        /// <summary>
        /// Event Handler for the BlinkTimer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BlinkTimer_Tick(object sender, EventArgs e)
        {
            // Rechecked every tick, so an audio change during recording shows within 500 ms.
            SetAudioIndicator();
            
            if (blink)
            {
                // blinkOn
                this.Visibility = System.Windows.Visibility.Visible;
                
            }
            else
            {
                
                this.Visibility = System.Windows.Visibility.Hidden;
                
            }
            // blink is not reset by Start or Stop, so a restart may begin in either phase.
            blink = !blink;
        }
        /// <summary>
        /// Starts the video recording indicator blinking
        /// </summary>
        public void Start()
        {
            // Reads VideoWindow, so Attach must be called before Start.
            SetAudioIndicator();
            this.Visibility = System.Windows.Visibility.Visible;
            BlinkTimer.Start();
        }
        /// <summary>
        /// Stops the video recording indicator and hides it.
        /// </summary>
        public void Stop()
        {
            BlinkTimer.Stop();
            this.Visibility = System.Windows.Visibility.Hidden;
        }
    }
}
