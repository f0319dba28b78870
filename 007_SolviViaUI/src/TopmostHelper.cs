using System.Collections.Generic;
using System.Windows;

namespace SolviVia.UI
{
    /// <summary>
    /// Lets one window show above the application's always-on-top windows (launch bar,
    /// instruments): Clear takes Topmost off the others, Reset gives it back.
    /// </summary>
    public static class TopmostHelper
    {
        static List<Window> cleared = new List<Window>();

        public static void Clear(Window keep)
        {
            foreach (Window w in Application.Current.Windows)
            {
                if (w != keep && w.Topmost)
                {
                    w.Topmost = false;
                    cleared.Add(w);
                }
            }
        }

        public static void Reset()
        {
            foreach (Window w in cleared)
                w.Topmost = true;
            cleared.Clear();
        }
    }
}
