using System.Windows.Controls;
using System.Windows.Media;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Heading hold marker on the rim of CompassRound. The marker sits at the held heading
    /// (Value) as seen on the face, which CompassRound turns by -Heading about (150,150):
    /// grey while hold is off, yellow while the pilot overrides it, green while it holds.
    /// </summary>
    public partial class AutoHeadingIndicator : UserControl
    {
        double heading;
        double value;
        bool active;
        bool manualOverride;

        public AutoHeadingIndicator()
        {
            InitializeComponent();
            Redraw();
        }

        public double Heading
        {
            get { return heading; }
            set { heading = value; Redraw(); }
        }

        /// <summary>
        /// The held heading in degrees.
        /// </summary>
        public double Value
        {
            get { return value; }
            set { this.value = value; Redraw(); }
        }

        public bool Active
        {
            get { return active; }
        }

        public bool ManualOverride
        {
            get { return manualOverride; }
            set { manualOverride = value; Redraw(); }
        }

        /// <summary>
        /// On engaging, the held heading starts at the current heading, so the vehicle holds the
        /// way it points.
        /// </summary>
        public void ToggleLockEngage()
        {
            if (!active)
                value = heading;
            active = !active;
            Redraw();
        }

        void Redraw()
        {
            Marker.RenderTransform = new RotateTransform(value - heading, 150, 150);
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
