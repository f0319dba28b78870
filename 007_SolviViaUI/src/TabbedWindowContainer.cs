/*
 * Moves the content of one or more windows into tabs of this single window, each tab headed by its
 * source window's title; size, placement, style and topmost come from the first window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SolviVia;

namespace SolviVia.UI
{
    /// <summary>
    /// Interaction logic for TabbedWindowContainer.xaml
    /// </summary>
    public partial class TabbedWindowContainer : Window
    {
        public TabbedWindowContainer()
        {
            InitializeComponent();
        }

        public void Add(params Window[] w)
        {
            // Adds 25 to each dimension, so an 800 by 600 window gives 825 by 625; an empty array
            // throws here.
            Width = w[0].Width+25;
            Height= w[0].Height+25;
            WindowStartupLocation = w[0].WindowStartupLocation;
            WindowStyle = w[0].WindowStyle;
            ResizeMode = w[0].ResizeMode;
            Topmost = w[0].Topmost;

            foreach (Window W in w)
            {
                TabItem ti = new TabItem();
                FrameworkElement fe = (FrameworkElement)(W).Content;
                // Detaches the content first, because a WPF element can have only one logical
                // parent.
                W.Content = null;
                TextBlock tb = new TextBlock();
                tb.Text = W.Title;
                tb.FontSize = 18;
                tb.Foreground = Brushes.White;
                ti.Header = tb;
                ti.Content = fe;
                TabControl.Items.Add(ti);
            }


        }

    }
}
