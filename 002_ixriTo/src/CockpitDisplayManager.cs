/*
 * Keeps the cockpit's display windows in one static place: the main video window, the engine room,
 * user settings, maintenance and comms diagnostics dialogs, and plugin instruments grouped by the
 * device they watch. Initialize must run first, because it creates the video display and the
 * Instruments dictionary that every other instrument method reads, and it hooks application exit
 * to save each instrument's configuration. LoadInstruments scans the Instruments folder beside the
 * executable, creates exported types that match the device's instrument interface, loads their
 * settings from the local application data folder and shows them. UpdateDisplay is meant to be
 * called repeatedly: it pushes device state into visible instruments while holding each device's
 * Lock, refreshes the open dialogs and redraws the video overlay. MainView records which window,
 * either a WPF Window or a native handle, holds the main viewport, and MakeMainView swaps
 * positions with it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SolviVia;
using SolviVia.Communication;
using SolviVia.UI;

namespace ixriTo
{

    /// <summary>
    /// Central location for mangaging the displays of the cockpit
    /// Settins inputs and outputs to and from system objects
    /// </summary>
    static class CockpitDisplayManager
    {
        //! Flag passed to SetWindowPos (SWP_SHOWWINDOW)
        private const uint SWP_SHOWWINDOW = 0x0040;

        //! Windows for all the user to manipulate.
        static EngineRoom engineRoom;
        /// <summary>
        /// Each dialog field is reused only while its window is visible; the Show methods build a
        /// fresh instance whenever the stored one is null or hidden.
        /// </summary>
        static UserSettings userSettings;
        static VideoDisplay videoDisplay;
        /// <summary>
        /// Returns null until Initialize has created the display.
        /// </summary>
        public static VideoDisplay MainVideoDisplay
        {
            get
            {
                return videoDisplay;
            }
        }
        static ixriTo.Diagnostics.CommsDiagnostics commsDiagnostics;
        static ixriTo.Diagnostics.Maintenance mainteanceBay;

        //! Other misc display items
        static object MainView;

        //! Instruments that need updating and display
        static Dictionary<object, List<IInstrument>> Instruments;

        //! The ROV managed
        public static ROV ROV { get; set; }

        //! Communcation streams for diagnostics
        public static InputDataStreamDictionary InputDataStreams;
        /// <summary>
        /// Both stream dictionaries are handed to the user settings dialog each time
        /// ShowUserSettings builds it, so whatever they hold at that moment is what the dialog
        /// sees.
        /// </summary>
        public static OutputDataStreamDictionary OutputDataStreams;

        /// <summary>
        /// Stays null until the first AddDevice call, and is then passed to EngineRoom and
        /// CommsDiagnostics as it stands.
        /// </summary>
        private static List<Protocol_PRO4_IDevice> devices;

        /// <summary>
        /// Creates the list on first use and appends without checking for duplicates, so adding the
        /// same device twice lists it twice.
        /// </summary>
        public static void AddDevice(Protocol_PRO4_IDevice device)
        {
            if (devices == null)
                devices = new List<Protocol_PRO4_IDevice>();

            devices.Add(device);
        }

        /// <summary>
        /// Reports false when no video display exists yet, instead of failing.
        /// </summary>
        public static bool AnyVideoSignalDetected
        {
            get
            {
                if (videoDisplay != null)
                    return videoDisplay.VideoSignalPresent;

                return false;
            }
        }

        /// <summary>
        /// Both accessors use videoDisplay directly, so Initialize must have run before this
        /// property is read or set.
        /// </summary>
        public static Rect VideoDisplayPosition
        {
            get
            {
                return new Rect(videoDisplay.Left, videoDisplay.Top, videoDisplay.Width, videoDisplay.Height);
            }
            set
            {
                // A zero width or height means no usable rectangle, so the window keeps its
                // current bounds.
                if (value.Width == 0 || value.Height == 0)
                    return;

                // Clamps the rectangle onto the desktop before any of the four values are applied
                // to the window.
                ScreenEnumerator.BoundToDesktop(ref value);
                videoDisplay.Left = value.Left;
                videoDisplay.Top = value.Top;
                videoDisplay.Width = value.Width;
                videoDisplay.Height = value.Height;
            }
        }

        /// <summary>
        /// Places the video window on the primary screen. A fixed-size window keeps its size and is
        /// only moved; a resizable window is stretched to fill that screen.
        /// </summary>
        public static void SetVideoWindowToDefaultPosition()
        {
            if (videoDisplay == null)
                return;

            // For example, a 1920-wide primary screen and a 1280-wide window give halfDif = (1920
            // - 1280) / 2 = 320, which centres the window horizontally.
            double halfDif = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width - videoDisplay.ActualWidth) / 2.0;

            // A fixed-size window keeps its width and height and is centred along the top edge.
            if (videoDisplay.FixedSize)
            {
                //center of screen with fixed size.
                videoDisplay.Left = halfDif;
                videoDisplay.Top = 0;
            }
            else
            {
                //reset the output to full screen size if being resized.
                videoDisplay.Left = 0;
                videoDisplay.Top = 0;
                videoDisplay.Width = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width;
                videoDisplay.Height = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height;
            }
        }

        /// <summary>
        /// Detaches the video window and reattaches it only while the display is visible, so a
        /// hidden display is left detached until it is shown again.
        /// </summary>
        public static void ResetVideoDisplay()
        {
            if (videoDisplay != null)
            {
                videoDisplay.DetachVideoWindow();

                if (videoDisplay.IsVisible)
                    videoDisplay.AttachVideoDisplay();

                // Assigning each property its own value makes its setter run again and reapply the
                // current mode to the reattached video.
                videoDisplay.FixedSize = videoDisplay.FixedSize;//this will reset the display to some extent
                videoDisplay.Deinterlace = videoDisplay.Deinterlace;
            }
        }

        /// <summary>
        /// Order matters here: the capture flag, the parameters and the position are all set before
        /// the window is shown, and the Instruments dictionary is created before any instrument
        /// method can be used.
        /// </summary>
        public static void Initialize(Rect initialVideoDisplayPosition, VideoDisplay.VideoDisplayParameters displayParameters,
            VideoDisplay.OverlayParameters overlayParameters, bool noVideo)
        {

            // The static flag is set before the VideoDisplay is constructed, so the new display is
            // already under it.
            if (noVideo)
                VideoDisplay_videocapx.DoNotAttachVideo = true;

            videoDisplay = new VideoDisplay();

            // The parameters are stored before positioning and the overlay bitmap, so both of
            // those steps work on the configured display.
            videoDisplay.videoParameters = displayParameters;
            videoDisplay.overlayParameters = overlayParameters;

            //! Sets the main video display window
            if (initialVideoDisplayPosition.Height != 0 && initialVideoDisplayPosition.Width != 0)
            {
                //This theoretically preservers the last screen it was on between sesssions.
                //Screens must be the same resolution between sessions this was written on dual monitors.
                ScreenEnumerator.BoundToDesktop(ref initialVideoDisplayPosition);
                // Assigning through the property reuses its zero-size check and desktop clamping
                // before the window is moved.
                VideoDisplayPosition = initialVideoDisplayPosition;
            }
            else SetVideoWindowToDefaultPosition();

            // The overlay bitmap is prepared before the window is shown, so the first visible
            // frame already has it.
            videoDisplay.DoStandardOverlayBitmap();

            // With noVideo the display object still exists, so the other methods keep working, but
            // it is never shown.
            if (noVideo == false)
                videoDisplay.Show();


            // The video display becomes the first main view, so the first MakeMainView call has a
            // window to swap places with.
            MainView = videoDisplay;

            //!  Initalize the array for tracking all the instruments
            Instruments = new Dictionary<object, List<IInstrument>>();

            // The exit handler walks Instruments, so the dictionary is created before the handler
            // is attached.
            Application.Current.Exit += new System.Windows.ExitEventHandler(Current_Exit);
        }

        /// <summary>
        /// For every instrument of every device, makes sure the settings folder exists, saves the
        /// configuration under the same name LoadInstruments reads, and then stops the instrument.
        /// </summary>
        static void Current_Exit(object sender, ExitEventArgs e)
        {
            // The path is rebuilt and the folder checked once per instrument; CreateDirectory runs
            // only on the first pass where the folder is missing.
            string savePath;
            foreach (List<IInstrument> devicesList in Instruments.Values)
            {
                foreach (IInstrument instrument in devicesList)
                {
                    //! Select where it will be stored in the user settings directory.
                    savePath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\Instruments\\";
                    if (!Directory.Exists(savePath)) Directory.CreateDirectory(savePath);

                    instrument.SaveConfig(InstrumentConfigFileName(instrument, savePath));
                    instrument.Stop();
                }
            }
        }

        /// <summary>
        /// Appended to the standard overlay on every UpdateDisplay call, so a change shows up on
        /// the next refresh.
        /// </summary>
        public static String extraOverlayString = "";

        /// <summary>
        /// Builds the path by plain concatenation, so the directory must already end with a
        /// separator. With directory "X\", ApplicationName "ROV1" and InstrumentName "Compass" the
        /// result is "X\ROV1.Compass.config"; with no ApplicationName it is "X\Compass.config".
        /// </summary>
        static string InstrumentConfigFileName(IInstrument instrument, String directory)
        {
            string fileName = directory;

            if (instrument.ApplicationName != null)
                fileName += instrument.ApplicationName + ".";

            fileName += instrument.InstrumentName;
            fileName += ".config";

            return fileName;
        }

        //! Checks to see if the give device (ROV, LyynHawk, etc...) exists in the loaded configuration
        public static bool CheckInstrumentExists(object device)
        {
            // A null device always reports false rather than being looked up.
            if (device == null)
                return false;

            // The key lookup uses the device's own equality, which is reference equality unless
            // the device type overrides Equals.
            return Instruments.Keys.Contains(device);
        }
        //! Returns the instruments if they exist, throw an exception if they do not.
        public static List<IInstrument> GetInstruments(object device)
        {
            // The dictionary indexer throws KeyNotFoundException for a device that was never
            // loaded, so callers check with CheckInstrumentExists first.
            if (device == null)
                return null;

            return Instruments[device];
        }

        //! Loads and creates all instruments loaded
        public static void LoadInstruments(object device, string designatorName)
        {
            //! Make sure the device exists.
            if (device == null)
                return;

            //! Create the instruments array
            List<IInstrument> instruments = new List<IInstrument>();
            // The list is registered before scanning. A device with no matching plugins therefore
            // still counts as existing, and Dictionary.Add throws if the same device is loaded a
            // second time. The list is filled during the scan, and every instrument is shown only
            // after all assemblies have been processed.
            Instruments.Add(device, instruments);

            //! Look for all the assemblies in the plugins directory
            string instrDirName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Instruments\\";
            // Every file in the folder is tried, not only DLLs; a file that is not a loadable
            // assembly fails in LoadFile and is skipped by the catch below.
            foreach (string assemblyStr in Directory.GetFiles(instrDirName))
            {
                Assembly assem = null;

                try 
                {
                    /* LoadFile rather than LoadFrom, which attaches additional
                       versions of the dlls to the current context */
                    assem = Assembly.LoadFile(assemblyStr);
                    // The assembly is registered with the diagnostics only after it has loaded
                    // successfully.
                    ixriTo.Diagnostics.DiagnosticsManager.HostComputerDiagnostics.AddAssembly(assem);
                }
                catch (Exception e) //! If there is a bad DLL, then skip it.
                {
                    Trace.WriteLine("Error loading assembly: " + assemblyStr + " " + e.ToString());
                    continue;
                }
                

                //! Look for the instruments that inherate from the device given.
                foreach (Type type in assem.GetExportedTypes())
                {
                    // Each device-family check below runs on its own rather than as an else-if
                    // chain, so loadIt ends true if any family test matches both the device's type
                    // and the exported type's interface.
                    bool loadIt = false;
                    if (typeof(ROV).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentROV).IsAssignableFrom(type))
                            loadIt = true;
                    if (typeof(Manipulator).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentManipulator).IsAssignableFrom(type))
                            loadIt = true;
                    if (typeof(PAM_AccessoryModule).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentPAM).IsAssignableFrom(type))
                            loadIt = true;
                    if (typeof(ExternalPowerControl).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentExternalPowerControl).IsAssignableFrom(type))
                            loadIt = true;
                    if (typeof(Laser).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentLaser).IsAssignableFrom(type))
                            loadIt = true;
                    if (typeof(ExternalThruster).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentExternalThruster).IsAssignableFrom(type))
                            loadIt = true;
                    if (typeof(LyynHawk).IsAssignableFrom(device.GetType()))
                        if (typeof(IInstrumentLyynHawk).IsAssignableFrom(type))
                        {
                            loadIt = true;
                        }
                    // The generic case is chosen by the device's ToString value rather than its
                    // type, so any device object whose text is "GENERIC" gets types implementing
                    // IInstrumentGenericNoParam.
                    if ((device.ToString() == "GENERIC") && (typeof(IInstrumentGenericNoParam).IsAssignableFrom(type)))
                        loadIt = true;

                    if (loadIt)
                    {
                        //! Create an instrument and add it.
                        IInstrument instrument = null;
                        // CreateInstance calls a public parameterless constructor. A failure shows
                        // a message box, leaves instrument null and skips the type, and the scan
                        // carries on.
                        try
                        {
                            //! Create the instrument
                            instrument = (IInstrument)assem.CreateInstance(type.FullName);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Could not load " + type.FullName + "\n", "Error Loading Instrument");
                        }

                        if (instrument != null)
                        {
                            // ApplicationName is set before LoadConfig so the designator prefix is
                            // part of the file name. The exit handler saves with the same name, so
                            // load and save stay paired.
                            instrument.ApplicationName = designatorName;

                            // The instrument is kept even if the configuration or setup steps
                            // below fail, because each of those steps has its own catch.
                            instruments.Add(instrument);

                            //! Select where it will be stored in the user settings directory.
                            string instrSettingDir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\Instruments\\";

                            //! Load the configuration.  If it can't, make an error window, but still continue
                            try
                            {
                                // The configuration is read from the local application data folder
                                // named above; an error is reported but does not stop the loop.
                                instrument.LoadConfig(InstrumentConfigFileName(instrument, instrSettingDir));
                            }

                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message, "Could not load instrument configuration: " + instrument.InstrumentName);
                            }

                            //! If it must be setup then call setup.
                            try
                            {
                                // Setup runs only for types that implement
                                // IInstrumentROV_RequiresSetup, after the configuration has been
                                // loaded, and receives the device cast to ROV.
                                if (typeof(IInstrumentROV_RequiresSetup).IsAssignableFrom(type))
                                    ((IInstrumentROV_RequiresSetup)instrument).Setup((ROV)device);
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show(e.Message, "Could not setup instrument.");
                            }
                        }
                    }
                }
            }

            //! Show the instruments
            foreach (IInstrument instrument in instruments)
                instrument.Show();
        }

        /// <summary>
        /// Reloads the configuration of every loaded instrument from the given directory; null
        /// selects the same local application data folder that the load and exit code use.
        /// </summary>
        public static void LoadInstrumentConfigs(String directory)
        {
            if (directory == null)
                directory = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\Instruments\\";

            // If the directory is missing, no instrument is touched; the user is told and the
            // method returns.
            if (!Directory.Exists(directory))
            {
                MessageBox.Show("I'm sorry I could not find the directory: " + directory + "\r\nThe factory defaults could no be set", "Error");
                return;
            }

            //! Go through all instruments that exist for a device and load their configuration from the directory
            foreach (List<IInstrument> instruments in Instruments.Values)
                foreach (IInstrument instrument in instruments)
                {
                    //! Try to load the configuration, and make a box that displays the error that occurs
                    try
                    {
                        // An instrument is shown only after its configuration loads; one that
                        // fails stays as it was and the loop moves on to the next.
                        instrument.LoadConfig(InstrumentConfigFileName(instrument, directory));
                        instrument.Show();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "Could not load instrument configuration.");
                    }
                }
        }

        //! Hides all the instruments that are visible.
        public static void HideInstruments()
        {
            //! Go through all the instruments and turn the visiblity off for the user settings or other external instruments
            foreach (List<IInstrument> instruments in Instruments.Values)
                foreach (IInstrument instrument in instruments)
                {
                    // The cast requires every instrument to be a UserControl; any other
                    // implementation throws InvalidCastException here.
                    UserControl insObj = (UserControl)instrument;
                    insObj.Visibility = Visibility.Hidden;
                }
        }

        //! Sets the opacity of all the instruments, or hides them all when the opacity is -1.
        public static void SetInstrumentOpacity(double opacity)
        {

            // -1 means hide all. Every other value, including 0, makes the instruments visible and
            // sets that opacity, so 0 gives visible but fully transparent instruments.
            if (opacity == -1)
            {
                //! Go through all the instruments and turn the visiblity off for the user settings or other external instruments
                foreach (List<IInstrument> instruments in Instruments.Values)
                    foreach (IInstrument instrument in instruments)
                    {
                        UserControl insObj = (UserControl)instrument;
                        insObj.Visibility = Visibility.Hidden;
                    }
            }
            else
            {
                //! Go through all the instruments, make them visible and set their opacity
                foreach (List<IInstrument> instruments in Instruments.Values)
                    foreach (IInstrument instrument in instruments)
                    {
                        UserControl insObj = (UserControl)instrument;
                        insObj.Visibility = Visibility.Visible;
                        insObj.Opacity = opacity;
                    }
            }
        }

        /// <summary>
        /// If the video window has been closed, a new VideoDisplay replaces it before it is shown
        /// and swapped into the main viewport.
        /// </summary>
        public static void MakeVideoMainView()
        {
            if (videoDisplay.IsClosed)
                videoDisplay = new VideoDisplay();

            videoDisplay.Show();
            MakeMainView(videoDisplay);
        }

        /// <summary>
        /// Formats the screens so half the screen has the video display and the windows app its splitting with.
        /// </summary>
        /// <param name="knownAppName">the app its spliting with</param>
        public static void SplitScreen(string knownAppName)
        {
            //! Get the primary screen
            int i = ScreenEnumerator.primary;
            // Uses the primary screen's bounds as stored by ScreenEnumerator.
            Rect screen = ScreenEnumerator.ScreenCoords[i];

            // For example, a 1920x1080 primary screen gives the video window the left 960x1080
            // half at the screen's origin, and the external application gets x = 960, y = 0 and
            // the same 960x1080 size.
            int screenWidth = (int)(screen.Width / 2);
            int screenHeight = (int)screen.Height;

            videoDisplay.Left = screen.Left;
            videoDisplay.Top = screen.Top;
            videoDisplay.Width = screenWidth;
            videoDisplay.Height = screenHeight;

            int winLeft = screenWidth;
            int winTop = 0;

            // HWND_NOTOPMOST with SWP_SHOWWINDOW moves and sizes the external window and shows it,
            // but does not make it stay above other windows.
            WinUtil.SetWindowPos(ExternalApplicationManager.KnownApplications[knownAppName].hWnd, WinUtil.HWND_NOTOPMOST,
                winLeft, winTop, screenWidth, screenHeight, SWP_SHOWWINDOW);
        }


        /// <summary>
        /// Swaps rectangles between the current main view and Wnd: the old view takes Wnd's bounds
        /// and Wnd takes the old view's bounds. For example, video at (0,0,1920,1080) and a dialog
        /// at (100,100,800,600) end up with the dialog filling the screen and the video at
        /// (100,100,800,600). Only types derived from Window, or a boxed IntPtr handle, are
        /// accepted; anything else returns with nothing changed.
        /// </summary>
        private static void MakeMainView(Object Wnd)
        {
            // Choosing the window that is already the main view does nothing.
            if (MainView == Wnd)
                return;


            Rect wndRect;
            Rect oldWndRect;

            //Get new main viewports position.
            if (Wnd.GetType().IsSubclassOf(typeof(Window)))
            {
                Window newMainView = (Window)Wnd;
                // The new view's rectangle is captured before the old view is moved, because the
                // old view is about to take these bounds.
                wndRect = new Rect(newMainView.Left, newMainView.Top, newMainView.ActualWidth, newMainView.ActualHeight);
            }
            else if (Wnd.GetType() == typeof(IntPtr))
            {
                wndRect = WinUtil.GetWindowPosition((IntPtr)Wnd);
            }
            else return;


            //Determine old view port position size and reset it to the position of the main viewport
            if (MainView != null)
            {
                // If the current main view is of an unrecognised type, the method returns before
                // the new window is moved and MainView is not changed.
                if (MainView.GetType().IsSubclassOf(typeof(Window)))
                {
                    Window oldMainView = (Window)MainView;
                    oldWndRect = new Rect(oldMainView.Left, oldMainView.Top, oldMainView.ActualWidth, oldMainView.ActualHeight);
                    oldMainView.Left = wndRect.Left;
                    oldMainView.Top = wndRect.Top;
                    oldMainView.Width = wndRect.Width;
                    oldMainView.Height = wndRect.Height;
                }
                else if (MainView.GetType() == typeof(IntPtr))
                {
                    oldWndRect = WinUtil.GetWindowPosition((IntPtr)MainView);
                    int winLeft = (int)wndRect.Left;
                    int winTop = (int)wndRect.Top;
                    int winWidth = (int)wndRect.Width;
                    int winHeight = (int)wndRect.Height;
                    WinUtil.SetWindowPos((IntPtr)MainView, WinUtil.HWND_NOTOPMOST, winLeft, winTop, winWidth, winHeight, SWP_SHOWWINDOW);

                }
                else return;
            }
            else
            {
                // With no previous main view, the new window falls back to 640x480 at the origin.
                oldWndRect = new Rect(0, 0, 640, 480);
            }

            //Set the new viewport to the position of the old main viewport.
            if (Wnd.GetType().IsSubclassOf(typeof(Window)))
            {
                Window newMainView = (Window)Wnd;
                wndRect = new Rect(newMainView.Left, newMainView.Top, newMainView.ActualWidth, newMainView.ActualHeight);
                newMainView.Left = oldWndRect.Left;
                newMainView.Width = oldWndRect.Width;
                newMainView.Top = oldWndRect.Top;
                newMainView.Height = oldWndRect.Height;
                // Activate brings the new main view to the foreground after it has been moved into
                // the old view's place.
                newMainView.Activate();

            }
            else if (Wnd.GetType() == typeof(IntPtr))
            {
                int winLeft = (int)oldWndRect.Left;
                int winTop = (int)oldWndRect.Top;
                int winWidth = (int)oldWndRect.Width;
                int winHeight = (int)oldWndRect.Height;
                // HWND_TOP raises the new native main view, while the old one was only placed with
                // HWND_NOTOPMOST.
                WinUtil.SetWindowPos((IntPtr)Wnd, WinUtil.HWND_TOP, winLeft, winTop, winWidth, winHeight, SWP_SHOWWINDOW);

            }
            else return;

            // MainView is updated only after both windows have been repositioned, so every early
            // return above leaves it unchanged.
            MainView = Wnd;
        }

        public static void MakeMainView(string knownAppName)
        {
            // The application's handle is boxed as an object, so the private overload treats it as
            // a native window.
            MakeMainView((Object)ExternalApplicationManager.KnownApplications[knownAppName].hWnd);
        }

        public static void MakeMainView(Window wnd)
        {

            // The cast to Object selects the private overload; without it, overload resolution
            // would pick this same method and it would call itself forever.
            MakeMainView((Object)wnd);
        }

        //! Shows the engine room dialog, or maximizes it if it is already visible.
        public static void ShowEngineRoom()
        {
            //! Check to see if there is already an engine room dialog
            if (engineRoom == null)
                engineRoom = new EngineRoom(ROV, devices);
            else
                if (!engineRoom.IsVisible)
                    engineRoom = new EngineRoom(ROV, devices);
                else
                {
                    // An engine room that is already visible is restored to the normal window
                    // state and activated, with no resizing or animation.
                    engineRoom.WindowState = WindowState.Normal;
                    engineRoom.Activate();
                    return;
                }

            // The screen list is refreshed before the primary screen's size is read, so a display
            // change since the last call is taken into account.
            ScreenEnumerator.Update();
            /** Make the window open in an animated fashion */
            double newWindowWidth = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width;
            double newWindowHeight = ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height;
            // The engine room opens over the whole primary screen starting at (0,0); the animator
            // reference is not kept.
            WindowOpenAnimator animatedOpen = new WindowOpenAnimator(engineRoom, 0, 0, newWindowWidth, newWindowHeight, false);
        }

        //! Shows the user settings dialog, or maximizes it if it is already visible.
        public static void ShowUserSettings(int tab_id = -1)
        {
            //! Check to see if there is already a user settings dialog
            if (userSettings == null)
                userSettings = new UserSettings(ROV);
            else
                if (!userSettings.IsVisible)
                    userSettings = new UserSettings(ROV);
                else
                {
                    userSettings.WindowState = WindowState.Normal;
                    userSettings.Activate();
                    return;
                }

            // The panels and streams are wired into a newly built dialog before it opens; a dialog
            // that is already visible returned above and is not rewired.
            userSettings.SetVideoDisplaySettingsPanel(videoDisplay);
            userSettings.SetInstrumentSettingsPanels(Instruments);
            userSettings.SetInputStreams(InputDataStreams);
            userSettings.SetOutputStreams(OutputDataStreams);
            // The default -1 leaves the dialog on its own starting tab; any value of 0 or more
            // selects that tab.
            if (tab_id > -1)
            {
                userSettings.TabControlIndex = tab_id;
            }
            
            ScreenEnumerator.Update();
            /** Make the window open in an animated fashion */
            double newWindowWidth = userSettings.Width;
            double newWindowHeight = userSettings.Height;
            // Centres the dialog on the primary screen; for example, a 1920x1080 screen and an
            // 800x600 dialog give left 560 and top 240.
            double newWindowLeft = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width - newWindowWidth) / 2;
            double newWindowTop = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height - newWindowHeight) / 2;
            WindowOpenAnimator animatedOpen = new WindowOpenAnimator(userSettings, newWindowLeft, newWindowTop, newWindowWidth, newWindowHeight, false);
        }

        //! Shows the maintenance dialog, or maximizes it if it is already visible.
        public static void ShowMaintenanceSystem()
        {
            //! Check to see if there is already a maintenance control dialog
            if (mainteanceBay == null)
                mainteanceBay = new ixriTo.Diagnostics.Maintenance(ROV);
            else
                if (!mainteanceBay.IsVisible)
                    mainteanceBay = new ixriTo.Diagnostics.Maintenance(ROV);
                else
                {
                    mainteanceBay.WindowState = WindowState.Normal;
                    mainteanceBay.Activate();
                    return;
                }

            // The same refresh and centring as the user settings dialog, using the maintenance
            // window's own size.
            ScreenEnumerator.Update();
            /** Make the window open in an animated fashion */
            double newWindowWidth = mainteanceBay.Width;
            double newWindowHeight = mainteanceBay.Height;
            double newWindowLeft = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width - newWindowWidth) / 2;
            double newWindowTop = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height - newWindowHeight) / 2;
            WindowOpenAnimator animatedOpen = new WindowOpenAnimator(mainteanceBay, newWindowLeft, newWindowTop, newWindowWidth, newWindowHeight, false);

        }

        //! Shows the communications diagnostics dialog, or maximizes it if it is already visible.
        public static void ShowCommsDiagnostic()
        {
            //! Check to see if there is already a window up
            if (commsDiagnostics == null)
                commsDiagnostics = new ixriTo.Diagnostics.CommsDiagnostics();
            else
                if (!commsDiagnostics.IsVisible)
                    commsDiagnostics = new ixriTo.Diagnostics.CommsDiagnostics();
                else
                {
                    commsDiagnostics.WindowState = WindowState.Normal;
                    commsDiagnostics.Activate();
                    return;
                }

            // Receives the ROV and the device list as they are when the window is built, which may
            // still be null if nothing has been added yet.
            commsDiagnostics.Set(ROV, devices);
            ScreenEnumerator.Update();
            /** Make the window open in an animated fashion */
            double newWindowWidth = commsDiagnostics.Width;
            double newWindowHeight = commsDiagnostics.Height;
            double newWindowLeft = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Width - newWindowWidth) / 2;
            double newWindowTop = (ScreenEnumerator.ScreenCoords[ScreenEnumerator.primary].Height - newWindowHeight) / 2;
            WindowOpenAnimator animatedOpen = new WindowOpenAnimator(commsDiagnostics, newWindowLeft, newWindowTop, newWindowWidth, newWindowHeight, false);
        }

        /// <summary>
        /// Each device is handled in its own try, so an exception while updating one device is
        /// logged and the remaining devices and dialogs are still refreshed.
        /// </summary>
        public static void UpdateDisplay()
        {
            //! Update the ROV instruments ONLY WHEN VISIBLE
            foreach (object device in Instruments.Keys)
                try
                {
                    // The instrument type is chosen by the device's type, and only visible
                    // instruments are updated. Each update holds the device's Lock, so the
                    // device's state is read as one consistent snapshot by any code that takes the
                    // same lock.
                    if (typeof(ROV).IsAssignableFrom(device.GetType()))
                    {
                        // A foreach with a typed loop variable casts each element, so an
                        // instrument in this list that does not implement IInstrumentROV throws,
                        // which ends this device's loop in the catch below.
                        foreach (IInstrumentROV instr in Instruments[device])
                            if (instr.InstrumentIsVisible)
                            {
                                ROV rov = ((ROV)device);
                                lock (rov.Lock)
                                {
                                    instr.Update(rov);
                                }
                            }
                    }
                    else if (typeof(LyynHawk).IsAssignableFrom(device.GetType()))
                    {
                        foreach (IInstrumentLyynHawk instr in Instruments[device])
                            if (instr.InstrumentIsVisible)
                            {
                                LyynHawk lh = ((LyynHawk)device);
                                lock (lh.Lock)
                                {
                                    instr.Update(lh);
                                }
                            }
                    }
                    else if (typeof(Manipulator).IsAssignableFrom(device.GetType()))
                    {
                        foreach (IInstrumentManipulator instr in Instruments[device])
                            if (instr.InstrumentIsVisible)
                            {
                                Manipulator man = ((Manipulator)device);
                                lock (man.Lock)
                                {
                                    instr.Update(man);
                                }
                            }
                    }
                    else if (typeof(PAM_AccessoryModule).IsAssignableFrom(device.GetType()))
                    {
                        // Instruments here are sorted with is checks, so each one gets the update
                        // that matches the interface it implements.
                        foreach (IInstrument instr in Instruments[device])
                            if (instr is IInstrumentPAM)
                            {
                                IInstrumentPAM instrPAM = (IInstrumentPAM)instr;
                                if (instrPAM.InstrumentIsVisible)
                                {
                                    PAM_AccessoryModule pam = ((PAM_AccessoryModule)device);
                                    lock (pam.Lock)
                                    {
                                        instrPAM.Update(pam);
                                    }
                                }
                            }
                            else if (instr is IInstrumentExternalThruster)
                            {
                                IInstrumentExternalThruster instrThruster = (IInstrumentExternalThruster)instr;
                                if (instrThruster.InstrumentIsVisible)
                                {
                                    ExternalThruster thruster = ((ExternalThruster)device);
                                    lock (thruster.Lock)
                                    {
                                        instrThruster.Update(thruster);
                                    }
                                }
                            }
                            else if (instr is IInstrumentLaser)
                            {
                                IInstrumentLaser instrLaser = (IInstrumentLaser)instr;
                                if (instrLaser.InstrumentIsVisible)
                                {
                                    Laser laser = ((Laser)device);
                                    lock (laser.Lock)
                                    {
                                        instrLaser.Update(laser);
                                    }
                                }
                            }
                            else if (instr is IInstrumentExternalPowerControl)
                            {
                                IInstrumentExternalPowerControl instrExtPwrConrol = (IInstrumentExternalPowerControl)instr;
                                if (instrExtPwrConrol.InstrumentIsVisible)
                                {
                                    ExternalPowerControl extPwrCntrl = ((ExternalPowerControl)device);
                                    lock (extPwrCntrl.Lock)
                                    {
                                        instrExtPwrConrol.Update(extPwrCntrl);
                                    }
                                }
                            }
                    }

                }
                catch (Exception e)
                {
                    // The inner exception's message is used when there is one; otherwise the full
                    // text of the exception, including its stack trace, is logged.
                    string exceptionMessage;
                    if (e.InnerException != null)
                        exceptionMessage = e.InnerException.Message;
                    else
                        exceptionMessage = e.ToString();

                    Trace.WriteLine("Error Updating Instrument! " + device.ToString() + "\n" + exceptionMessage);
                }

            //! Update the external dialogs if it is up
            if (userSettings != null)
                if (userSettings.IsVisible)
                    userSettings.Update();

            if (engineRoom != null)
                if (engineRoom.IsVisible)
                    engineRoom.Update();

            if (mainteanceBay != null)
                if (mainteanceBay.IsVisible)
                    mainteanceBay.Update();

            if (commsDiagnostics != null)
                if (commsDiagnostics.IsVisible)
                    commsDiagnostics.Update();

            // The overlay is redrawn on every call with the current ROV, which may still be null
            // if it has not been assigned, and with extraOverlayString.
            if (videoDisplay != null)
                videoDisplay.DoStandardOverlay(ROV, extraOverlayString);

        }

        /// <summary>
        /// Like the recording methods below, this passes straight through to the video display and
        /// needs Initialize to have run.
        /// </summary>
        public static void SetVideoDisplayWindowTitle(string title)
        {
            videoDisplay.Title = title;
        }

        public static void VideoRecording_SnapShot(string fname)
        {
            videoDisplay.SnapImage(fname);
        }

        public static bool VideoRecording_Start(string fname)
        {
            // Returns the display's own success result for starting a recording to the given file.
            return videoDisplay.StartRecording(fname);
        }

        public static void VideoRecording_Stop()
        {
            videoDisplay.StopRecording();
        }
    }
}
