/*
 * Names four standard font sizes, with values 8, 16, 24 and 48.
 */
using System.Windows;

namespace SolviVia.UI
{
    public enum StdFontSizes
    {
        Tiny = 8,
        Small = 16,
        Medium = 24,
        Big = 48
    }
}
