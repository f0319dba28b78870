#define TRACE
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using SolviVia.UI;
using SolviVia;
using SolviVia.Util;

namespace ixriTo
{
    // This class is responsible for remembering which applications can be opened with
    // in the cockpit, and also has the methods to find and wake those applications
    public static class ExternalApplicationManager
    {
        /// <summary>
        /// Keys are internal application names. RunApplication and FindExternalApplication index
        /// this dictionary by those keys and compare them with process names, so each entry's Name
        /// should equal its key.
        /// </summary>
        public static SerializableDictionary<string, ExternalApplication> KnownApplications;
        
        static ExternalApplicationManager()
        {
            // when this class is first used (accessed) we want this static constructor
            // to run to get things set up. This basically means that when we load the
            // cockpit we are going to load all the data for all the external applications
            Load();
            // This runs after Load because it walks KnownApplications. Any exception in this
            // constructor becomes a TypeInitializationException, and the class stays unusable for
            // the rest of the run.
            SetActivePaths();
        }

        // This will return the buttons that should be available on the side
        // of the cockpit, one for each known external application
        public static List<Button> GetButtons()
        {
            List<Button> Buttons = new List<Button>();

            if (KnownApplications == null)
            {
                return Buttons; // just return empty list of buttons if nothing is known
            }

            // we want to create the buttons based on what we know
            // (KnownApplications), so lets go through each of
            // those and create a new button, with a click event
            foreach (ExternalApplication ea in KnownApplications.Values)
            {
                // SetActivePaths sets Path only when one of PotentialPaths exists on disk.
                if (ea.Path != null) // ignore applications that don't exist here
                {
                    Button appButton = new ExternalAppButton(ea);
                    appButton.Style = (Style)SolviVia.UI.SharedResources.Resources[typeof(Button)];
                    try
                    {
                        // all our buttons should have an icon, try seeing if we can load it
                        Image img = new Image();

                        BitmapImage myBitmapImage;
                        myBitmapImage = new BitmapImage();
                        myBitmapImage.BeginInit();
                        // Icons load from the absolute folder in Directory, not from the
                        // configuration file's folder. Any exception while building the image
                        // gives a text button instead.
                        myBitmapImage.UriSource = new Uri(ExternalApplicationManager.Directory + "\\" + ea.IconBitmap, UriKind.Absolute);
                        myBitmapImage.EndInit();
                        img.Source = myBitmapImage;
                        appButton.Content = img;
                    }
                    catch
                    {
                        // oh well, you have no icon, you'll just use a text button
                        // but give it a name as the button's content
                        appButton.Content = ea.DisplayName;
                    }
                    appButton.ToolTip = ea.DisplayName;
                    appButton.Click += new RoutedEventHandler(ApplicationButtonClick);
                    Buttons.Add(appButton);
                }
            }

            return Buttons;
        }

        // Fires when one of the buttons that represent external applications is clicked
        // we then try to wake (Restore) or start that application as needed
        private static void ApplicationButtonClick(object sender, RoutedEventArgs e)
        {
            // Only ExternalAppButton instances subscribe to this handler, so the cast holds.
            ExternalAppButton eab = (ExternalAppButton)sender;
            
            // when user clicks the button, before we find the window, we update the
            // ScreenEnumerator object so that we can accurately tell which screen the
            // application is on.  On startup when we happen to move applications over
            // with the U key, we can't count on them all being there from the beginning
            // to get a correct map of where they go, he solution is to do it periodically
            // (to capture new windows), and also at startup/shutdown.
            ScreenEnumerator.Update();
            // This passes Name, not the dictionary key, and RunApplication looks it up as a key.
            ExternalApplicationManager.RunApplication(eab.app.Name);
        }

        private static void SetActivePaths()
        {
            if (KnownApplications == null)
            {
                return;
            }
            foreach (ExternalApplication ea in KnownApplications.Values)
            {
                // The first existing path wins and later candidates are not checked. Path stays
                // null when none exists.
                foreach (string p in ea.PotentialPaths)
                {
                    if (System.IO.File.Exists(p))
                    {
                        ea.Path = p;
                        // These lines are written because TRACE is defined at the top of this
                        // file.
                        Trace.WriteLine("External application found: " + p);
                        break;
                    }
                    else
                    {
                        Trace.WriteLine("External application NOT found: " + p);
                    }
                }
            }
        }

        private static string Directory
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\SolviVia\\ExternalApplications";
            }
        }
        private static string Filename
        {
            get
            {
                // This path is relative and is handed to ConfigurationFile as is, while Directory
                // above is absolute.
                return "ExternalApplications\\KnownApplications.config";
            }
        }

        // loads the configuration file for this class..
        // the configuration file contains the details on what applications
        // can be used and where they are
        public static void Load()
        {
            ConfigurationFile<SerializableDictionary<string, ExternalApplication>> appFile =
                new ConfigurationFile<SerializableDictionary<string, ExternalApplication>>();
            appFile.Load(ExternalApplicationManager.Filename);
            // The null checks in GetButtons, SetActivePaths and ExitKnownApplications cover a null
            // Data here.
            KnownApplications = appFile.Data;
        }

        // saves the configuration file, a side note was that you must pass an array for the serializer
        // to know that it can serialize an object that was derived from the type, didn't know that but
        // kept on going...
        public static void Save()
        {
            ConfigurationFile<SerializableDictionary<string, ExternalApplication>> appFile =
                new ConfigurationFile<SerializableDictionary<string, ExternalApplication>>();
            appFile.SaveFile(ExternalApplicationManager.Filename, ExternalApplicationManager.KnownApplications,
                new Type[] { typeof(ExternalApplication) });
        }

        // This function takes the string of an application name (internally to the cockpit, not something
        // your user sees),looks up the full data for where that applicaiton is (Path, etc), and then tries
        // to see if it is already running.  If it is running it will get the window handle for it and
        // save that in the data for that object so that later when we want to minimize it or do something
        // with that application (closing it perhaps) we have easy access to the process and its main
        // window handle.
        public static IntPtr FindExternalApplication(string appname)
        {
            Process[] procs = Process.GetProcesses();
            foreach (Process proc in procs)
            {
                // Processes without a main window are skipped, including ones still starting up.
                IntPtr hWnd = proc.MainWindowHandle;
                if (hWnd != IntPtr.Zero)
                {
                    // The match ignores case and uses ProcessName, which has no ".exe", so the key
                    // "notepad" matches notepad.exe. When several instances run, the first match
                    // wins.
                    if (proc.ProcessName.ToUpper() == appname.ToUpper())
                    {
                        // appname must be a key of KnownApplications, or this throws
                        // KeyNotFoundException.
                        ExternalApplicationManager.KnownApplications[appname].pr = proc;
                        return hWnd;
                    }
                }
            }
            return IntPtr.Zero;
        }

        // Given an application name (internal name, not something displayed in the UI) and character, send the
        // CTRL+char to that application.  Note - you should check to see if that application is running
        // before e.g. Pan's hWnd should be set from a calibration open etc.
        public static void SendCtrlKeyToExternalApp(string appname, char key)
        {
            // The window must be in the foreground first so the emulated Ctrl+key input lands in
            // it.
            SolviVia.UI.WinUtil.SetForegroundWindow(KnownApplications[appname].hWnd);
            SolviVia.UI.WinInputEmulation.KeyCntl(key);
        }

        // called when application exits so we can close any apps we started
        public static void ExitKnownApplications()
        {
            if (KnownApplications == null)
            {
                return;
            }
            foreach (string aName in KnownApplications.Keys)
            {
                IntPtr hWndETR = ExternalApplicationManager.FindExternalApplication(aName);
                // PostMessage queues WM_CLOSE and returns without waiting, so these apps may still
                // be running after the cockpit exits.
                SolviVia.UI.WinUtil.PostMessage(
                  hWndETR,
                  SolviVia.UI.WinUtil.WM_CLOSE,
                  IntPtr.Zero, IntPtr.Zero);
            }
        }

        // Brings the specified application to the front (or runs it)
        // passing in the internal name of the application (not what
        // the user is going to see displayed)... this is so we have a way to
        // send keystrings to that application, as well as minimize it
        public static bool RunApplication(string name)
        {
            // The entry's Name is the process name searched for. If name is not a key, this throws
            // before anything starts.
            IntPtr hWndETR = ExternalApplicationManager.FindExternalApplication(ExternalApplicationManager.KnownApplications[name].Name);
            // if application is not found in the list of windows, then load it
            if (hWndETR == IntPtr.Zero)
            {
                Process openApp = new Process();
                // A null or bad Path makes Start throw, and the catch below reports it.
                openApp.StartInfo.FileName = ExternalApplicationManager.KnownApplications[name].Path;
                openApp.StartInfo.Arguments = ExternalApplicationManager.KnownApplications[name].Args;
                try
                {
                    openApp.Start();
                    // This blocks the calling thread until the new process reaches input idle. It
                    // throws when the process has no message loop, which also lands in the catch.
                    openApp.WaitForInputIdle();
                    ExternalApplicationManager.KnownApplications[name].pr = openApp;
                    return true;
                }
                catch
                {
                    // not sure why this failed, maybe the path they put in is bad?
                    MessageBox.Show("Could not open " + name + "\n" + ExternalApplicationManager.KnownApplications[name].Path);
                }
            }
            else
            {
                SolviVia.UI.WinUtil.SetFocus(hWndETR);
                SolviVia.UI.WinUtil.SetForegroundWindow(hWndETR);
            }
            // Only a fresh start returns true. Bringing a running window forward returns false,
            // and so does a failed start.
            return false;
        }

        // Extension of the button so we have a handy reference to
        // the ExternalApplication info (such as name, etc) within
        // the button (for easy lookup when clicked)
        class ExternalAppButton : Button
        {
            /// <summary>
            /// This holds the dictionary entry itself, so a click sees later changes to Path or
            /// Args.
            /// </summary>
            public ExternalApplication app;

            public ExternalAppButton(ExternalApplication ea)
            {
                app = ea;
            }
        }
    }
}
