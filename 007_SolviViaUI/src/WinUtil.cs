/*
 * Wraps a few user32 calls so WPF code can read and move the pointer, read window rectangles and
 * post window messages, and adds helpers for running a console program, searching the visual tree,
 * copying a directory tree and turning Plug and Play error codes into text. The helpers keep no
 * state between calls. Pointer reads come back in WPF units scaled by ScreenEnumerator's DPI
 * factors, while pointer writes and window rectangles use device pixels, so callers must convert
 * when they mix them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SolviVia.UI
{
    /// <summary>
    /// Windows helpers shared by the suite: pointer, window placement and messages, process
    /// output, visual tree search, directory copy and Plug and Play device classes.
    /// </summary>
    public static class WinUtil
    {
        #region Win32
        /// <summary>
        /// Sequential layout makes the two 32-bit fields marshal in declared order, as the native
        /// point structure expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct POINT
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Right and Bottom are edge coordinates, not width and height, which is why
        /// GetWindowPosition subtracts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        static extern bool SetCursorPos(int X, int Y);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// hWndInsertAfter takes one of the HWND_ handles below or another window's handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The special insert-after handles of SetWindowPos: top of the order, above all
        /// non-topmost windows, and back below topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_TOP = new IntPtr(0);
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        /// <summary>
        /// Sent with PostMessage, the close request is queued and the call returns without waiting
        /// for the window to close.
        /// </summary>
        public const uint WM_CLOSE = 0x0010;
        #endregion

        /// <summary>
        /// Pointer position on the desktop in WPF units (device pixels times the DPI factor), the
        /// units of Window.Left and Top.
        /// </summary>
        public static Point MouseCoord()
        {
            POINT p;
            GetCursorPos(out p);
            // With a factor of 0.8 on both axes, a pointer at device pixel (200,100) is returned
            // as (160,80).
            return new Point(p.X * ScreenEnumerator.DPIfactorX, p.Y * ScreenEnumerator.DPIfactorY);
        }

        /// <summary>
        /// Moves the pointer to a screen point in device pixels, as Visual.PointToScreen gives.
        /// </summary>
        public static void MouseCoordSet(double x, double y)
        {
            // The casts truncate toward zero, so 12.9 becomes 12, and no DPI factor is applied,
            // unlike MouseCoord.
            SetCursorPos((int)x, (int)y);
        }

        /// <summary>
        /// Acts as a click on the button: raises its Click event.
        /// </summary>
        public static void SimulateButtonPress(Button button)
        {
            // Only handlers of the routed Click event run, bubbling from the button upward; the
            // button's OnClick is not called, so a bound Command is not executed.
            button.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, button));
        }

        /// <summary>
        /// The window's outer rectangle in device pixels.
        /// </summary>
        public static Rect GetWindowPosition(IntPtr hWnd)
        {
            RECT r;
            GetWindowRect(hWnd, out r);
            // A rectangle with Left 100, Top 50, Right 400, Bottom 250 becomes Rect(100, 50, 300,
            // 200).
            return new Rect(r.Left, r.Top, r.Right - r.Left, r.Bottom - r.Top);
        }

        /// <summary>
        /// Runs a program without a window, waits for it and returns what it wrote to standard
        /// output.
        /// </summary>
        public static string RunProcess(string fileName, string arguments)
        {
            ProcessStartInfo si = new ProcessStartInfo(fileName, arguments);
            // Shell execution must be off for standard output to be redirected; standard error is
            // not redirected.
            si.UseShellExecute = false;
            si.RedirectStandardOutput = true;
            si.CreateNoWindow = true;
            using (Process p = Process.Start(si))
            {
                // Reading to the end before waiting keeps the child from blocking on a full output
                // pipe, which waiting first could turn into a deadlock.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Every descendant of parent in the visual tree that is a T, depth first.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            // A null parent yields nothing instead of throwing.
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                // A match is yielded before its own descendants, and the search still goes below
                // it, so nested T's are all returned, parents first.
                if (child is T)
                    yield return (T)child;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Copies a directory tree, leaving out the directories listed in ExcludeDirs (full
        /// paths) and everything below them. Existing files are overwritten.
        /// </summary>
        public class CopyDir
        {
            /// <summary>
            /// Entries are compared after GetFullPath and trimming trailing separators, ignoring
            /// case, so relative entries resolve against the current directory.
            /// </summary>
            public List<string> ExcludeDirs = new List<string>();

            public void Copy(string sourceDir, string targetDir)
            {
                // The check runs at every level of recursion, so an excluded directory anywhere in
                // the tree is skipped with its subtree; if sourceDir itself is excluded, not even
                // the target directory is created.
                foreach (string ex in ExcludeDirs)
                    if (string.Equals(Path.GetFullPath(ex).TrimEnd('\\', '/'), Path.GetFullPath(sourceDir).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                        return;

                // Creating a directory that already exists does nothing, so copying into an
                // existing tree merges into it.
                Directory.CreateDirectory(targetDir);
                foreach (string file in Directory.GetFiles(sourceDir))
                    File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
                foreach (string dir in Directory.GetDirectories(sourceDir))
                    Copy(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// Device setup class GUIDs as Win32_PnPEntity.ClassGUID reports them.
        /// </summary>
        public static class WMI_GUID
        {
            /// <summary>
            /// Compared as text against ClassGUID, so the braces and letter case must match what
            /// WMI reports.
            /// </summary>
            public const string COMMPORT = "{4D36E978-E325-11CE-BFC1-08002BE10318}";
            public const string AUDIO_VIDEO = "{4D36E96C-E325-11CE-BFC1-08002BE10318}";
            public const string HID = "{745A17A0-74D3-11D0-B6FE-00A0C90F57DA}";
        }

        /// <summary>
        /// The text of a Win32_PnPEntity ConfigManagerErrorCode.
        /// </summary>
        public static string Win32_PnPEntity_ConfigManagerErrorString(int code)
        {
            // Codes 0 to 31 have their own text, 25 and 26 sharing one; any other code, negative
            // ones included, gives a message with the number, so 40 yields "Unknown error code
            // 40.".
            switch (code)
            {
                case 0: return "This device is working properly.";
                case 1: return "This device is not configured correctly.";
                case 2: return "Windows cannot load the driver for this device.";
                case 3: return "The driver for this device might be corrupted, or your system may be running low on memory or other resources.";
                case 4: return "This device is not working properly. One of its drivers or your registry might be corrupted.";
                case 5: return "The driver for this device needs a resource that Windows cannot manage.";
                case 6: return "The boot configuration for this device conflicts with other devices.";
                case 7: return "Cannot filter.";
                case 8: return "The driver loader for the device is missing.";
                case 9: return "This device is not working properly because the controlling firmware is reporting the resources for the device incorrectly.";
                case 10: return "This device cannot start.";
                case 11: return "This device failed.";
                case 12: return "This device cannot find enough free resources that it can use.";
                case 13: return "Windows cannot verify this device's resources.";
                case 14: return "This device cannot work properly until you restart your computer.";
                case 15: return "This device is not working properly because there is probably a re-enumeration problem.";
                case 16: return "Windows cannot identify all the resources this device uses.";
                case 17: return "This device is asking for an unknown resource type.";
                case 18: return "Reinstall the drivers for this device.";
                case 19: return "Failure using the VxD loader.";
                case 20: return "Your registry might be corrupted.";
                case 21: return "System failure: Try changing the driver for this device. If that does not work, see your hardware documentation. Windows is removing this device.";
                case 22: return "This device is disabled.";
                case 23: return "System failure: Try changing the driver for this device. If that doesn't work, see your hardware documentation.";
                case 24: return "This device is not present, is not working properly, or does not have all its drivers installed.";
                case 25: return "Windows is still setting up this device.";
                case 26: return "Windows is still setting up this device.";
                case 27: return "This device does not have valid log configuration.";
                case 28: return "The drivers for this device are not installed.";
                case 29: return "This device is disabled because the firmware of the device did not give it the required resources.";
                case 30: return "This device is using an Interrupt Request (IRQ) resource that another device is using.";
                case 31: return "This device is not working properly because Windows cannot load the drivers required for this device.";
                default: return "Unknown error code " + code + ".";
            }
        }
    }
}
