using System.Windows;
using System.Windows.Controls;
using SolviVia.UI;
using SolviVia;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for PIDErrorDisplay.xaml
    /// </summary>
    public partial class PIDErrorDisplay : UserControl
    {
        public PIDErrorDisplay()
        {
            InitializeComponent();
        }

        public void Set(double p, double i, double d, double rawout)
        {
            // The "f3" format is fixed-point with three decimals, so 1.23456 shows as "1.235" and
            // 2 shows as "2.000".
            this.PError.Content = p.ToString("f3");
            this.IError.Content = i.ToString("f3");
            this.DError.Content = d.ToString("f3");
            this.RawOut.Content = rawout.ToString("f3");
        }
    }
}
