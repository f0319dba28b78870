/*
 * Docks WPF windows to a screen edge as shell application bars through SHAppBarMessage. A static
 * dictionary keeps one RegisterInfo per window, created on first use with a snapshot of the
 * window's style, position, size and resize mode. SetAppBar registers the window with a registered
 * callback message, hooks its window procedure once and strips its chrome; ABSetPos then builds
 * the bar rectangle from ScreenEnumerator.ScreenCoords[ScreenID], sends ABM_SETPOS and resizes the
 * window later at ApplicationIdle priority. Edge None unregisters the window and restores the
 * snapshot. When the shell reports a position change, the hook unregisters the window, refreshes
 * the screen list and docks it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SolviVia.UI
{
    public static class AppBarHelper
    {
        /// <summary>
        /// Shared by every docked window: each SetAppBar call overwrites it and ABSetPos reads it
        /// as the index into ScreenEnumerator.ScreenCoords, so the last call decides which screen
        /// is used.
        /// </summary>
        public static int ScreenID;

        #region Types and Constants
        // For storing information on a registered window
        class RegisterInfo
        {
            /// <summary>
            /// Message id from RegisterWindowMessage; it stays 0 until the first registration.
            /// </summary>
            public int CallbackId { get; set; }
            public bool IsRegistered { get; set; }
            /// <summary>
            /// Kept apart from IsRegistered because the hook stays on the window after ABM_REMOVE,
            /// and re-registering must not add it a second time.
            /// </summary>
            public bool IsHooked { get; set; }
            public Window Window { get; set; }
            public ABEdge Edge { get; set; }
            /// <summary>
            /// The Original values are captured once, when the entry is created, and RestoreWindow
            /// puts them back.
            /// </summary>
            public WindowStyle OriginalStyle { get; set; }
            public Point OriginalPosition { get; set; }
            public Size OriginalSize { get; set; }
            public ResizeMode OriginalResizeMode { get; set; }

            // Window procedure HwndSourceHook method
            public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
            {
                // If this is our callback message (that was specified in ABM_NEW) then call the ABN_POSCHANGED logic
                if (msg == CallbackId && wParam.ToInt32() == (int)ABNotify.ABN_POSCHANGED)
                {
                    // Re-docks to the bottom of screen 0 whatever edge and screen were used
                    // before. RemoveAppBar clears IsRegistered, so SetAppBar sends a fresh ABM_NEW
                    // but skips the hook because IsHooked stays true.
                    AppBarHelper.RemoveAppBar(Window);
                    ScreenEnumerator.Update();
                    AppBarHelper.SetAppBar(Window, AppBarHelper.ABEdge.Bottom, 0);
                    // Marks the callback message as handled.
                    handled = true;
                }

                // Returns zero for every message; other messages are left unhandled.
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// These values are compared with wParam of the callback message, so their order must keep
        /// the shell's ABN_ numbering (ABN_POSCHANGED is 1).
        /// </summary>
        enum ABNotify : int
        {
            ABN_STATECHANGE = 0,
            ABN_POSCHANGED,
            ABN_FULLSCREENAPP,
            ABN_WINDOWARRANGE
        }

        enum ABMsg : int
        {
            /// <summary>
            /// Cast to int and passed as dwMessage, so the order must follow the shell's ABM_
            /// numbering from 0 (ABM_NEW 0, ABM_REMOVE 1, ABM_SETPOS 3).
            /// </summary>
            ABM_NEW = 0,
            ABM_REMOVE,
            ABM_QUERYPOS,
            ABM_SETPOS,
            ABM_GETSTATE,
            ABM_GETTASKBARPOS,
            ABM_ACTIVATE,
            ABM_GETAUTOHIDEBAR,
            ABM_SETAUTOHIDEBAR,
            ABM_WINDOWPOSCHANGED,
            ABM_SETSTATE
        }

        public enum ABEdge : int
        {
            /// <summary>
            /// Left to Bottom (0 to 3) are sent to the shell as uEdge; None (4) is handled only
            /// here and means unregister.
            /// </summary>
            Left = 0,
            Top,
            Right,
            Bottom,
            None
        }

        /// <summary>
        /// Sequential layout lets the struct marshal by reference to the shell's APPBARDATA; every
        /// caller sets cbSize with Marshal.SizeOf before sending.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public RECT rc;
            public IntPtr lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        // Used to resize the window to account for the application bar
        delegate void ResizeDelegate(Window appbarWindow, Rect rect);
        #endregion

        #region Variables and Imports
        // The windows that are using application bars
        private static Dictionary<Window, RegisterInfo> s_RegisteredWindowInfo = new Dictionary<Window, RegisterInfo>();

        /// <summary>
        /// Every call here ignores the return value.
        /// </summary>
        [DllImport("SHELL32", CallingConvention = CallingConvention.StdCall)]
        private static extern uint SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int RegisterWindowMessage(string msg);
        #endregion


        #region Helper Functions

        // Return the registration info or create one if it doesn't exist
        static RegisterInfo GetRegisterInfo(Window appbarWindow)
        {
            RegisterInfo registerInfo;

            // Any public entry point creates the entry on first contact, even RemoveAppBar or an
            // edge of None. Nothing here removes entries, so the snapshot reflects the window only
            // as it was at that first call.
            if (s_RegisteredWindowInfo.ContainsKey(appbarWindow))
            {
                registerInfo = s_RegisteredWindowInfo[appbarWindow];
            }
            else
            {
                registerInfo = new RegisterInfo()
                {
                    CallbackId = 0,
                    Window = appbarWindow,
                    IsRegistered = false,
                    Edge = ABEdge.Top,
                    OriginalStyle = appbarWindow.WindowStyle,
                    OriginalPosition = new Point(appbarWindow.Left, appbarWindow.Top),
                    OriginalSize = new Size(appbarWindow.ActualWidth, appbarWindow.ActualHeight),
                    OriginalResizeMode = appbarWindow.ResizeMode
                };
                s_RegisteredWindowInfo.Add(appbarWindow, registerInfo);
            }

            return registerInfo;
        }

        // Undo any modification to the window
        static void RestoreWindow(Window appbarWindow)
        {
            RegisterInfo registerInfo = GetRegisterInfo(appbarWindow);

            appbarWindow.WindowStyle = registerInfo.OriginalStyle;
            appbarWindow.ResizeMode = registerInfo.OriginalResizeMode;
            // Topmost is cleared unconditionally, whatever it was before docking.
            appbarWindow.Topmost = false;

            Rect rect = new Rect(registerInfo.OriginalPosition.X, registerInfo.OriginalPosition.Y, registerInfo.OriginalSize.Width, registerInfo.OriginalSize.Height);
            
            // async
            appbarWindow.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new ResizeDelegate(DoResize), appbarWindow, rect);
        }
        #endregion

        /// <summary>
        /// Creates an application bar that sticks to a particular edge of the screen
        /// </summary>
        public static void SetAppBar(Window appbarWindow, ABEdge edge, int _ScreenID)
        {
            RegisterInfo registerInfo = GetRegisterInfo(appbarWindow);

            registerInfo.Edge = edge;
            // Stored before the edge check, so even an undock changes the screen index seen by the
            // next ABSetPos.
            ScreenID = _ScreenID;
            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            // The window's handle must already exist; before the window's source is created,
            // Handle is zero and FromHwnd below has no source to hook.
            abd.hWnd = new WindowInteropHelper(appbarWindow).Handle;

            if (edge == ABEdge.None)
            {
                if (registerInfo.IsRegistered)
                {
                    // Unregister from the system
                    SHAppBarMessage((int)ABMsg.ABM_REMOVE, ref abd);
                    registerInfo.IsRegistered = false;
                }

                RestoreWindow(appbarWindow);
                return;
            }
            
            // Only the first call after an unregister sends ABM_NEW; later calls just move the
            // bar.
            if (!registerInfo.IsRegistered)
            {
                registerInfo.IsRegistered = true;
                // RegisterWindowMessage returns the same id for the same string within a session,
                // so re-registering keeps the id the hook compares against.
                registerInfo.CallbackId = RegisterWindowMessage("AppBarMessage");
                abd.uCallbackMessage = registerInfo.CallbackId;

                // Register as an application bar
                SHAppBarMessage((int)ABMsg.ABM_NEW, ref abd);

                // Get the HwndSource so we can add a window procedure
                HwndSource hwndSource = HwndSource.FromHwnd(abd.hWnd);
                // The hook stays on the window across re-registrations, so it is added only once.
                if (!registerInfo.IsHooked)
                    hwndSource.AddHook(new HwndSourceHook(registerInfo.WndProc));
                registerInfo.IsHooked = true;
            }

            // Chrome is removed on every call, after registration, so the window sizes exactly to
            // the bar rectangle.
            appbarWindow.WindowStyle = WindowStyle.None;
            appbarWindow.ResizeMode = ResizeMode.NoResize;
            ABSetPos(registerInfo.Edge, appbarWindow);
        }


        /// <summary>
        /// Sends ABM_REMOVE whether or not the window is registered, and leaves its style, size and
        /// hook unchanged; SetAppBar with ABEdge.None is the call that also restores the window.
        /// </summary>
        public static void RemoveAppBar(Window appbarWindow)
        {
            RegisterInfo registerInfo = GetRegisterInfo(appbarWindow);

            // Unregister from the system
            var windowsInteropHelper = new WindowInteropHelper(appbarWindow);
            IntPtr windowHandle = windowsInteropHelper.Handle;
            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = windowHandle;
            SHAppBarMessage((int)ABMsg.ABM_REMOVE, ref abd);
            registerInfo.IsRegistered = false;
        }

        /// <summary>
        /// Always run through the dispatcher; setting Visible here ends the Hidden state set in
        /// ABSetPos.
        /// </summary>
        static void DoResize(Window appbarWindow, Rect rect)
        {
            appbarWindow.Width = rect.Width;
            appbarWindow.Height = rect.Height;
            appbarWindow.Top = rect.Top;
            appbarWindow.Left = rect.Left;

            appbarWindow.Visibility = Visibility.Visible;
        }

        static void ABSetPos(ABEdge edge, Window appbarWindow)
        {
            // Fill out the rectangle our window should cover
            var windowsInteropHelper = new WindowInteropHelper(appbarWindow);
            IntPtr windowHandle = windowsInteropHelper.Handle;
            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(abd);
            abd.hWnd = windowHandle;
            // Edge is the resulting edge
            abd.uEdge = (int)edge;

            // If the window is docking fully horizontally or vertically adjust unspecified dimensions
            if (abd.uEdge == (int)ABEdge.Left || abd.uEdge == (int)ABEdge.Right)
            {
                abd.rc.top = (int)ScreenEnumerator.ScreenCoords[ScreenID].Y;
                abd.rc.bottom = (int)(abd.rc.top + ScreenEnumerator.ScreenCoords[ScreenID].Height);

                if (abd.uEdge == (int)ABEdge.Left)
                {
                    abd.rc.left = (int)ScreenEnumerator.ScreenCoords[ScreenID].X;
                    abd.rc.right = (int)(abd.rc.left + Math.Round(appbarWindow.ActualWidth));
                }
                else
                {
                    abd.rc.right = (int)(ScreenEnumerator.ScreenCoords[ScreenID].X + ScreenEnumerator.ScreenCoords[ScreenID].Width);
                    abd.rc.left = abd.rc.right - (int)Math.Round(appbarWindow.ActualWidth);
                }
            }
            else
            {
                abd.rc.left = (int)ScreenEnumerator.ScreenCoords[ScreenID].X;
                abd.rc.right = (int)(ScreenEnumerator.ScreenCoords[ScreenID].X + ScreenEnumerator.ScreenCoords[ScreenID].Width);

                if (abd.uEdge == (int)ABEdge.Top)
                {
                    abd.rc.top = (int)ScreenEnumerator.ScreenCoords[ScreenID].Y;
                    abd.rc.bottom = (int)(abd.rc.top + Math.Round(appbarWindow.ActualHeight));
                }
                else
                {
                    // Example: a screen at Y 0 with Height 1080 and a window 40 high docked to the
                    // bottom gives bottom 1080 and top 1040.
                    abd.rc.bottom = (int)(ScreenEnumerator.ScreenCoords[ScreenID].Y + ScreenEnumerator.ScreenCoords[ScreenID].Height);
                    abd.rc.top = abd.rc.bottom - (int)Math.Round(appbarWindow.ActualHeight);
                }

                // A window with no height yet would give an empty bar, so a fixed height of 64 is
                // used instead; only the top and bottom edges reach this check.
                if (abd.rc.top == abd.rc.bottom)
                {
                    Trace.WriteLine("AppBarPOS: height==0 " + appbarWindow.ActualHeight + " " + appbarWindow.ActualHeight);
                    abd.rc.top = abd.rc.bottom - 64;
                }
                Trace.WriteLine("AppBarPOS: " + abd.rc.left + " " + abd.rc.right + " " + abd.rc.top + " " + abd.rc.bottom + " : "
                    + ScreenEnumerator.ScreenCoords[ScreenID].X + " " + ScreenEnumerator.ScreenCoords[ScreenID].Y + " " + ScreenEnumerator.ScreenCoords[ScreenID].Width + " " + ScreenEnumerator.ScreenCoords[ScreenID].Height);
            }

            // Width is taken as a positive value whichever order left and right are in.
            double width;
            if (abd.rc.right > abd.rc.left)
            {
                width = abd.rc.right - abd.rc.left;
            }
            else
            {
                width = abd.rc.left - abd.rc.right;
            }

            // The window is placed from this rectangle in ScreenCoords units, before the scaling
            // below is applied.
            Rect area = new Rect(abd.rc.left, abd.rc.top, width, abd.rc.bottom - abd.rc.top);
                 
            // Adjust because WPF is in screen DPI
            abd.rc.left = (int)(abd.rc.left / ScreenEnumerator.DPIfactorX);
            abd.rc.right = (int)(abd.rc.right / ScreenEnumerator.DPIfactorX);
            abd.rc.top = (int)(abd.rc.top / ScreenEnumerator.DPIfactorX);
            abd.rc.bottom = (int)(abd.rc.bottom / ScreenEnumerator.DPIfactorX);
            // Set the final position.
            SHAppBarMessage((int)ABMsg.ABM_SETPOS, ref abd);

            // The window stays hidden until the queued DoResize moves it and shows it again.
            appbarWindow.Visibility = Visibility.Hidden;

            // Set Corrected WPF Values Async or they won't take
            appbarWindow.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new ResizeDelegate(DoResize), appbarWindow, area);
        }
    }
}
