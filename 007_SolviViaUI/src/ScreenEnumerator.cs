using System.Windows;
using System.Windows.Forms;

namespace SolviVia.UI
{
    public static class ScreenEnumerator
    {
        public static int primary; // index of the primary monitor
        public static Rect[] ScreenCoords;
        public static Rect VirtualScreen;

        // Monitor output is in GDI Device Units.
        // As such, WPF Windows and parameters are in the wrong coordinate system!
        // This is a global ratio in those two coordinates system.
        public static double DPIfactorX = 1.0;
        public static double DPIfactorY = 1.0;


        // Put this window back on the desktop
        //
        public static void BoundToDesktop(ref Rect r)
        {
            if (r.Right < VirtualScreen.Left)
            {
                r.X = VirtualScreen.Left;
            }
            if (r.Bottom < VirtualScreen.Top)
            {
                r.Y = VirtualScreen.Top;
            }
            if (r.Left > VirtualScreen.Right)
            {
                r.X = VirtualScreen.Right - r.Width;
            }
            if (r.Top > VirtualScreen.Bottom)
            {
                r.Y = VirtualScreen.Bottom - r.Height;
            }


        }

        /// <summary>
        /// Runs once on first use. Call Update again after the monitor layout changes.
        /// </summary>
        static ScreenEnumerator()
        {
            Update();
        }
 
        public static void Update()
        {
            ScreenCoords = new Rect[SystemInformation.MonitorCount];
            int i = 0;
            VirtualScreen.X = SystemInformation.VirtualScreen.Left;
            VirtualScreen.Y = SystemInformation.VirtualScreen.Top;
            VirtualScreen.Width = SystemInformation.VirtualScreen.Width;
            VirtualScreen.Height = SystemInformation.VirtualScreen.Height;

            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.Primary)
                {
                    primary = i;

                    // Get the GDI device multiplier factors.
                    // Setting a windows position should be converted using the primary monitor

                    DPIfactorX = SystemParameters.PrimaryScreenWidth / screen.Bounds.Width;
                    DPIfactorY = SystemParameters.PrimaryScreenHeight / screen.Bounds.Height;
                }
                ScreenCoords[i] = new Rect();
                ScreenCoords[i].X = screen.WorkingArea.X;
                ScreenCoords[i].Y = screen.WorkingArea.Y;
                ScreenCoords[i].Width = screen.WorkingArea.Width;
                ScreenCoords[i].Height = screen.WorkingArea.Height;
                i++;
            }
            for (i = 0; i < ScreenCoords.Length; i++)
            {
                ScreenCoords[i].X *= DPIfactorX;
                ScreenCoords[i].Y *= DPIfactorY;
                ScreenCoords[i].Width *= DPIfactorX;
                ScreenCoords[i].Height *= DPIfactorY;

            }
        }
    }

   
}
