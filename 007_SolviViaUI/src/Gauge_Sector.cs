/*
 * Draws a sector-shaped gauge from layered child parts: a dial, a round axis, a level segment that
 * grows from the start angle, and a disabled segment that covers the end of the arc back to a
 * cut-off angle. Level and Enabled are fractions of the arc. Each setter turns its fraction into
 * an angle between startAngle and endAngle and pushes that angle into its segment. Changing either
 * end angle replays the stored fractions through ResetDependentValues, so both boundaries keep
 * their relative position on the new arc.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolviVia.UI
{
    public partial class Gauge_Sector : UserControl
    {
        #region Private Member Variables     
                     
        private double startAngle=-45, endAngle=45, thickness=25;
        private Point center=new Point(150,150);
        /// <summary>
        /// levelValue and enabledValue hold the last fractions set, not the values read back.
        /// LevelAngle and DisabledAngle can be set directly without touching them, and the next
        /// StartAngle or EndAngle change then restores the stored fractions.
        /// </summary>
        private double levelValue; //value between 0 and 1
        private double enabledValue=1;
        #endregion
        #region Public Methods

        public Gauge_Sector()
        {
            InitializeComponent();

            DialFill = (Brush)SharedResources.Resources["BrushesStdSolidLightBlue"];
            DisableFill = Brushes.DarkGray;
            LevelFill = Brushes.Green;

            // With no stroke, the segments draw only their fill.
            DisabledLevelSegment.Path.Stroke = Brushes.Transparent;
            DisabledLevelSegment.Path.StrokeThickness = 0;
            LevelSegment.Path.Stroke = Brushes.Transparent;
            LevelSegment.Path.StrokeThickness = 0;
            // With the defaults, Level 0 puts the level end at startAngle and Enabled 1 puts the
            // disabled end at endAngle, so both segments start with zero sweep.
            ResetDependentValues();
            LevelSegment.margin=1;
            DisabledLevelSegment.margin = 1;

        }       

        /// <summary>
        /// Reapplies the stored fractions after an end angle changes, so that LevelAngle and
        /// DisabledAngle follow the new range.
        /// </summary>
        private void ResetDependentValues()
        {
            Level=levelValue;
            Enabled = enabledValue;
        }

        #endregion
        #region Public Properties

        public double StartAngle
        {
            get
            {
                return startAngle;
            }
            set
            {
                startAngle = value;
                // Only the level segment is anchored at startAngle; the disabled segment is
                // anchored at endAngle in EndAngle's setter.
                LevelSegment.StartAngle = Dial.StartAngle = Axis.StartAngle = startAngle;
                ResetDependentValues();
            }
        }

        public double EndAngle
        {
            get
            {
                return endAngle;
            }
            set
            {
                endAngle = value;
                DisabledLevelSegment.StartAngle = Dial.EndAngle = Axis.EndAngle = endAngle;
                ResetDependentValues();
            }
        }

        public double Thickness
        {
            get
            {
                return thickness;
            }
            set
            {
                thickness = value;
                // Segments are one unit thinner than the dial. This also overwrites any TicLength
                // set earlier, because both properties write TicLengthStandard.
                LevelSegment.Thickness = DisabledLevelSegment.Thickness = thickness-1;
                Dial.Thickness = Axis.TicLengthStandard = thickness;
            }
        }

        public Brush DialFill
        {
            get
            {
                return Dial.Path.Fill;
            }
            set
            {
                Dial.Path.Fill = value;
            }
        }

        public Brush LevelFill
        {
            get
            {
                return LevelSegment.Path.Fill;
            }
            set
            {
                LevelSegment.Path.Fill = value;
            }
        }

        public Brush DisableFill
        {
            get
            {
                return DisabledLevelSegment.Path.Fill;
            }
            set
            {
                DisabledLevelSegment.Path.Fill = value;
            }
        }

        public int TicCount
        {
            get
            {
                return Axis.TicCount;
            }
            set
            {
                Axis.TicCount = value;
            }
        }

        public double TicLength
        {
            get
            {
                return Axis.TicLengthStandard;
            }
            set
            {
                Axis.TicLengthStandard = value;
            }
        }

        public double Level
        {
            get
            {
                // The fraction is read back from the segment's angle, e.g. LevelAngle 0 on -45..45
                // gives (0+45)/90 = 0.5.
                return (LevelAngle - startAngle) / (endAngle - startAngle);
            }
            set
            {
                levelValue = value;
                LevelAngle = startAngle + levelValue*(endAngle-startAngle);          
              }
        }

        public double Enabled
        {
            get
            {
                return (DisabledAngle - startAngle)/(endAngle - startAngle);
            }
            set
            {
                enabledValue = value;
                // Same mapping as Level, written from the end. For example, 0.75 on -45..45 gives
                // 45 - 0.25*90 = 22.5, so the disabled segment spans 22.5 to 45, the last quarter
                // of the arc.
                DisabledAngle = endAngle - (1 - value)*(endAngle-startAngle);
                       }
        }

        public double LevelAngle
        {
            get
            {
                return LevelSegment.EndAngle;
            }
            set
            {
                LevelSegment.EndAngle = value;
            }
        }

        public double DisabledAngle
        {
            get
            {
                return DisabledLevelSegment.EndAngle;
            }
            set
            {
                DisabledLevelSegment.EndAngle = value;
            }
        }

        public Axis_Round AxisElement
        {
            get
            {
                return Axis;
            }
            // Later StartAngle, EndAngle, Thickness and tic setters write to whichever axis is
            // assigned here.
            set
            {
                Axis = value;
            }

        }

        #endregion    
    }
}
