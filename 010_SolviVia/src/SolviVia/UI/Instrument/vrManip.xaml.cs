/*
 * Drives a manipulator status display that shows one of three views (stationary, opening, closing)
 * from the flags passed to Update. Each ShowX method first hides everything through HideAll and
 * then turns on its own view, and for the moving states it starts a DispatcherTimer. On each tick
 * that timer reveals arrow elements in symmetric pairs and then clears them so the animation
 * loops. Both timers share the TimerState counter, which is safe because HideAll stops both timers
 * before either one is restarted.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolviVia.UI;
using System.Windows.Threading;
using SolviVia;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// An instrument that depicts the status of the current manipulator (open, closing)
    /// </summary>
    public partial class vrManip : InstrumentBase, IInstrumentManipulator
    {
        DispatcherTimer OpeningTimer;
        DispatcherTimer ClosingTimer;
        
        enum State
        {
            Unknown,
            Stationary,
            Opening,
            Closing
        }
        /// <summary>
        /// Starts at the enum default, Unknown, so the first ShowStationary call in the constructor
        /// passes its guard and draws the stationary view.
        /// </summary>
        State state;

        /// <summary>
        /// Counts ticks within one animation cycle and is used by whichever timer is running; each
        /// ShowOpening or ShowClosing call resets it to 0.
        /// </summary>
        int TimerState;

        /// <summary>
        /// Each array holds six arrow elements, and the tick handlers light them in pairs i and
        /// Length-1-i.
        /// </summary>
        System.Windows.UIElement[] openArrow = new UIElement[6];
        System.Windows.UIElement[] closeArrow = new UIElement[6];

        /// <summary>
        /// Instruments constructor. Called when the instrument is created in code.
        /// </summary>
        public vrManip()
        {
            InitializeComponent();

            // HideAll indexes closeArrow using openArrow.Length, so both arrays must keep the same
            // length and have every slot filled here.
            openArrow[0] = Open0;
            openArrow[1] = Open1;
            openArrow[2] = Open2;
            openArrow[3] = Open4;
            openArrow[4] = Open5;
            openArrow[5] = Open6;
            closeArrow[0] = Close0;
            closeArrow[1] = Close1;
            closeArrow[2] = Close2;
            closeArrow[3] = Close4;
            closeArrow[4] = Close5;
            closeArrow[5] = Close6;

            OpeningTimer = new DispatcherTimer();
            OpeningTimer.Tick += new EventHandler(OpeningTimer_Tick);
            // AnimationInterval is 200, so each timer ticks every 200 ms.
            OpeningTimer.Interval = new System.TimeSpan(0, 0, 0, 0, AnimationInterval);

            ClosingTimer = new DispatcherTimer();
            ClosingTimer.Tick += new EventHandler(ClosingTimer_Tick);
            ClosingTimer.Interval = new System.TimeSpan(0, 0, 0, 0, AnimationInterval);

            HideAll();
            ShowStationary();
        }

        #region Internal Methods
        /// <summary>
        /// Hides all of the displays
        /// </summary>
        void HideAll()
        {
            // Stopping both timers first keeps a running animation from showing arrows again after
            // they are hidden below.
            ClosingTimer.Stop();
            OpeningTimer.Stop();
            
            // Hide all pieces
            OpeningDisplay.Visibility = System.Windows.Visibility.Hidden;
            ClosingDisplay.Visibility = System.Windows.Visibility.Hidden;
            StationaryLabel.Visibility = System.Windows.Visibility.Hidden;
            for (int i = 0; i < openArrow.Length; i++ )
            {
                openArrow[i].Visibility = System.Windows.Visibility.Hidden;
                closeArrow[i].Visibility = System.Windows.Visibility.Hidden;
            }

            ActionLabel.Content = "";
        }

        /// <summary>
        /// Displays the stationary state
        /// </summary>
        void ShowStationary()
        {
            // The guard stops repeated Update calls with an unchanged state from redrawing the
            // view or restarting an animation that is already running.
            if (state != State.Stationary)
            {
                HideAll();
                StationaryLabel.Visibility = System.Windows.Visibility.Visible;
                state = State.Stationary;
            }
        }

        /// <summary>
        /// Displays the opening state
        /// </summary>
        void ShowOpening()
        {
            if (state != State.Opening)
            {
                HideAll();
                OpeningDisplay.Visibility = System.Windows.Visibility.Visible;
                ActionLabel.Content = "Open";
                // Resetting the counter makes every new opening animation start from the innermost
                // pair.
                TimerState = 0;
                OpeningTimer.Start();
                state = State.Opening;
            }
        }

        /// <summary>
        /// Displays the closing state
        /// </summary>
        void ShowClosing()
        {
            if (state != State.Closing)
            {
                HideAll();
                ClosingDisplay.Visibility = System.Windows.Visibility.Visible;
                ActionLabel.Content = "Close";
                TimerState = 0;
                ClosingTimer.Start();
                state = State.Closing;
            }
        }

        /// <summary>
        /// Timer for opening animation
        /// </summary>
        void OpeningTimer_Tick(object sender, EventArgs e)
        {
            // With Length 6 the half is 3, so ticks 0, 1 and 2 show index pairs (2,3), (1,4) and
            // (0,5), which spreads outward from the middle.
            if (TimerState < openArrow.Length / 2)
            {
                // showing 2,4 and 1,5 and 0,6
                openArrow[openArrow.Length / 2 - 1 - TimerState].Visibility = System.Windows.Visibility.Visible;
                openArrow[openArrow.Length / 2 + TimerState].Visibility = System.Windows.Visibility.Visible;
            }
          
            TimerState++;
            // The counter reaches 5 on the fifth tick, after two ticks that show nothing new. All
            // arrows are then hidden and the counter is reset, so one cycle lasts 5 × 200 ms = 1
            // s.
            if(TimerState == openArrow.Length/2 + 2)
            {
                // hide all
                for (int i = 0; i < openArrow.Length; i++)
                {
                    openArrow[i].Visibility = System.Windows.Visibility.Hidden;
                }
            
                TimerState = 0;
            }
        }

        /// <summary>
        /// Timer for closing animation
        /// </summary>
        void ClosingTimer_Tick(object sender, EventArgs e)
        {
            // This runs in the opposite order to opening: ticks 0, 1 and 2 show pairs (0,5), (1,4)
            // and (2,3), closing in toward the middle.
            if (TimerState < closeArrow.Length / 2)
            {
                // showing 0,6 and 1,5 and 2,4
                closeArrow[TimerState].Visibility = System.Windows.Visibility.Visible;
                closeArrow[closeArrow.Length - 1 - TimerState].Visibility = System.Windows.Visibility.Visible;
            }

            TimerState++;
            // As with opening, the arrows clear on the fifth tick and the cycle starts again.
            if (TimerState == closeArrow.Length/ 2 + 2)
            {
                // hide all
                for (int i = 0; i < closeArrow.Length; i++)
                {
                    closeArrow[i].Visibility = System.Windows.Visibility.Hidden;
                }
  
                TimerState = 0;
            }
        }

        #endregion

        #region IInstrument Members

        /// <summary>
        /// Defines animation speed for instrument redraw and refresh
        /// </summary>
        public int AnimationInterval
        {
            get { return 200; }
        }

        /// <summary>
        /// Name of the instrument to be shown in the GUI when selecting instruments
        /// </summary>
        public string InstrumentName
        {
            get { return "Manipulator"; }
        }

        /// <summary>
        /// Long description of the instrument shown when selecting instruments
        /// </summary>
        public string LongDescription
        {
            get { return "Provides indication of manipulator action."; }
        }

        #endregion

        #region Instrument Methods
        /// <summary>
        /// Calling application may set the instruments default location (in pixel coordinates)
        /// </summary>
        public override Nullable<System.Windows.Rect> DefaultLocation
        {
            get
            {
                // The default placement is at the origin and uses the control's own Width and
                // Height.
                return new Rect(0, 0, this.Width, this.Height);
            }
        }

        #endregion

        #region IInstrumentManipulator Interface
        /// <summary>
        /// Status update from manipulator
        /// </summary>
        public void Update(SolviVia.Manipulator manip)
        {
            // Opening is tested first, so if both IsOpening and IsClosing are true the opening
            // view is shown, and the stationary view appears only when neither flag is set.
            if (manip.IsOpening)
            {
                ShowOpening();
            }
            else if (manip.IsClosing)
            {
                ShowClosing();
            }
            else
            {
                ShowStationary();
            }
        }
        #endregion

    }
}
