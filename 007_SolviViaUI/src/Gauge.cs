namespace SolviVia.UI
{
    using System.Windows.Controls;
    using System.Windows.Media;

    public partial class Gauge : UserControl
    {
        /// <summary>
        /// Fractions of the gauge height are stored, so the segment heights can be recomputed from
        /// them when the size changes.
        /// </summary>
        private double LevelValue = 0;
        private double LevelHeight = 0;

        /// <summary>
        /// A value of 1 means the whole range is enabled, so the disabled segment starts at zero
        /// height.
        /// </summary>
        private double EnabledValue = 1;
        private double EnabledHeight = 0;

        public Gauge()
        {
            InitializeComponent();
            this.DialFill = (Brush)SharedResources.Resources["BrushesStdSolidLightBlue"];
            this.DisableFill = Brushes.DarkGray;
            this.LevelFill = Brushes.Green;

            this.DisabledLevelSegment.Stroke = Brushes.Transparent;
            this.DisabledLevelSegment.StrokeThickness = 0;

            this.LevelSegment.Stroke = Brushes.Transparent;
            this.LevelSegment.StrokeThickness = 0;

            // ActualHeight is 0 until layout has run, so both segments start at zero height here.
            this.ResetDependentValues();
        }
                
        /// <summary>
        /// Call after geometry of the gauge has been set so we can re aplly
        /// the proper heights (which are dependent on the size of the guage)
        /// </summary>
        private void ResetDependentValues()
        {
            // Feeding the stored fractions back through the setters recomputes the heights from
            // the current ActualHeight.
            this.Level = this.LevelValue;
            this.Enabled = this.EnabledValue;
        }

        /// <summary>
        /// Gets/Sets the fill for the dial
        /// </summary>
        public Brush DialFill
        {
            get
            {
                return this.Dial.Fill;
            }
            set
            {
                this.Dial.Fill = value;
            }
        }

        /// <summary>
        /// Gets/sets the level fill
        /// </summary>
        public Brush LevelFill
        {
            get
            {
                return this.LevelSegment.Fill;
            }
            set
            {
                this.LevelSegment.Fill = value;
            }
        }

        /// <summary>
        /// Gets/sets the disable fill
        /// </summary>
        public Brush DisableFill
        {
            get
            {
                return this.DisabledLevelSegment.Fill;
            }
            set
            {
                this.DisabledLevelSegment.Fill = value;
            }
        }

        public int TicCount
        {
            get
            {
                return this.Axis.TicCount;
            }
            set
            {
                this.Axis.TicCount = value;
            }
        }

        public double TicLength
        {
            get
            {
                return this.Axis.TicLengthStandard;
            }
            set
            {
                this.Axis.TicLengthStandard = value;
            }
        }

        /// <summary>
        /// Sets the percent for the level - this sets the proper height for the level segment
        /// which is what gives the appearacne of a higher level
        /// </summary>
        public double Level
        {
            get
            {
                // The stored fraction; the segment height is scaled from it by ActualHeight.
                return this.LevelValue;
            }
            set
            {
                this.LevelValue = value;
                // For example, Level 0.25 with ActualHeight 200 gives a segment 50 high. The value
                // is not clamped, and WPF rejects a negative Height.
                this.LevelHeight = this.LevelValue * this.ActualHeight;
                this.LevelSegment.Height = this.LevelHeight;

            }
        }


        /// <summary>
        /// Sets the percent for the enabled - this sets the proper height for the disabled level segment
        /// which is what gives the appearacne of gray/disabled levels
        /// </summary>
        public double Enabled
        {
            get
            {
                return this.EnabledValue;
            }
            set
            {
                this.EnabledValue = value;
                this.EnabledHeight = value * this.ActualHeight;
                // The disabled segment covers what lies beyond the enabled part. For example,
                // Enabled 0.75 with ActualHeight 200 gives EnabledHeight 150 and a disabled
                // segment 50 high.
                this.DisabledLevelSegment.Height = this.ActualHeight - this.EnabledHeight;
            }
        }

        /// <summary>
        /// Get(Set) the Axis object
        /// This class has lots of other stuff
        /// </summary>
        public Axis AxisElement
        {
            get
            {
                return this.Axis;
            }
            set
            {
                this.Axis = value;
            }
        }

        public System.Windows.VerticalAlignment Alignment
        {
            set
            {
                this.LevelSegment.VerticalAlignment = value;
                // The disabled segment is anchored at the opposite end, so the level and the
                // disabled range meet from opposite sides. Any other alignment centres it.
                if (value == System.Windows.VerticalAlignment.Bottom)
                    this.DisabledLevelSegment.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                else if (value == System.Windows.VerticalAlignment.Top)
                    this.DisabledLevelSegment.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                else
                    this.DisabledLevelSegment.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            }
            get
            {
                return this.LevelSegment.VerticalAlignment;
            }
        }
    }
}
