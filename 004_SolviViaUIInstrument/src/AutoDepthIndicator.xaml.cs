using System.Windows.Controls;
using System.Windows.Media;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Depth hold marker beside DepthGauge's axis. DepthGauge places it at the held depth and
    /// drags it with the mouse. It shows the held depth: grey while hold is off, yellow while
    /// the pilot overrides it, green while it holds.
    /// </summary>
    public partial class AutoDepthIndicator : UserControl
    {
        double value;
        bool active;
        bool manualOverride;

        public AutoDepthIndicator()
        {
            InitializeComponent();
            Redraw();
        }

        /// <summary>
        /// The held depth, in display units.
        /// </summary>
        public double Value
        {
            get { return value; }
            set { this.value = value; Redraw(); }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; Redraw(); }
        }

        public bool ManualOverride
        {
            get { return manualOverride; }
            set { manualOverride = value; Redraw(); }
        }

        void Redraw()
        {
            ValueText.Text = value.ToString("f2");
            if (!active)
            {
                Marker.Fill = Brushes.Gray;
                Marker.Opacity = 0.5;
            }
            else
            {
                Marker.Fill = manualOverride ? Brushes.Yellow : Brushes.Chartreuse;
                Marker.Opacity = 1.0;
            }
        }
    }
}
