using System.Windows;
using System.Windows.Controls;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Settings panel for DepthGauge: the axis range and tic count that the gauge keeps in its
    /// CustomConfig ("Gauge Range Minimum", "Gauge Range Maximum", "Gauge Axis Tic Count").
    /// </summary>
    public partial class DepthGaugeSettings : UserControl
    {
        DepthGauge gauge;

        public DepthGaugeSettings(DepthGauge gauge)
        {
            InitializeComponent();
            this.gauge = gauge;
            RangeMinimum.Text = gauge.Axis.Min.ToString();
            RangeMaximum.Text = gauge.Axis.Max.ToString();
            TicCount.Text = gauge.Axis.TicCount.ToString();
        }

        /// <summary>
        /// The values go to the axis in the order LoadConfig uses. The tic count comes last, as its
        /// setter redraws the tics and labels. SaveConfig stores them in CustomConfig. Text that
        /// does not parse applies nothing.
        /// </summary>
        void Apply_Click(object sender, RoutedEventArgs e)
        {
            double min, max;
            int tics;
            if (!double.TryParse(RangeMinimum.Text, out min) ||
                !double.TryParse(RangeMaximum.Text, out max) ||
                !int.TryParse(TicCount.Text, out tics))
                return;
            gauge.Axis.Min = min;
            gauge.Axis.Max = max;
            gauge.Axis.TicCount = tics;
        }
    }
}
