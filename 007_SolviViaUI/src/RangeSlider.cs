/*
 * Declares the handler signature for range selection change events.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace SolviVia.UI
{
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);
}
