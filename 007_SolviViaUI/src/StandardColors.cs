/*
 * Fixed WPF colors shared across the UI: four RGB shades of blue and yellow, plus named system
 * colors for the indicators, the foreground and pop-up backgrounds. Each getter returns a new
 * Color struct, so a caller cannot change the shared value.
 */
using System.Windows.Media;

namespace SolviVia.UI
{
    public static class StandardColors
    {
        /// <summary>
        /// FromRgb sets alpha to 255, so these shades are fully opaque.
        /// </summary>
        public static System.Windows.Media.Color StdLightBlue { get { return System.Windows.Media.Color.FromRgb(113, 193, 242); } }
        public static System.Windows.Media.Color StdYellow { get { return System.Windows.Media.Color.FromRgb(255, 204, 0); } }
        public static System.Windows.Media.Color StdDarkBlue { get { return System.Windows.Media.Color.FromRgb(19,75,111) ; } }
        public static System.Windows.Media.Color StdDarkestBlue { get { return System.Windows.Media.Color.FromRgb(0,32,64); } }
        /// <summary>
        /// The indicator pair uses the named Cyan and Blue, a bright and a dark variant.
        /// </summary>
        public static System.Windows.Media.Color BrightIndicator { get { return System.Windows.Media.Colors.Cyan; } }
        public static System.Windows.Media.Color DarkIndicator { get { return System.Windows.Media.Colors.Blue; } }
        public static System.Windows.Media.Color StdForeground { get { return System.Windows.Media.Colors.White; } }
        public static System.Windows.Media.Color StdPopUpBackground { get { return System.Windows.Media.Colors.LightBlue; } }
    }
}
