/*
 * Draws a ring segment as path geometry laid out in a fixed 300 by 300 space centred at (150,150).
 * SetPath takes points on the centre's horizontal line and rotates them about the centre by the
 * start and end angles, which gives the ends of an outer arc and of an inner arc that lies
 * thickness units further in. Setting StartAngle, EndAngle or Thickness rebuilds the geometry, and
 * a size change scales the 300 unit drawing to the control's actual size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolviVia.UI
{
    /// <summary>
    /// Interaction logic for AnulusSegment.xaml
    /// </summary>
    public partial class AnulusSegment : UserControl
    {
        /// <summary>
        /// Angles are in degrees, as RotateTransform takes them; the defaults of 0 and 180 give a
        /// half ring from (0,150) to (300,150) when margin is 0.
        /// </summary>
        double startAngle = 0, endAngle = 180;
        double thickness = 25;
        Point center = new Point(150, 150);
        /// <summary>
        /// Read only while SetPath runs, so assigning it has no effect until an angle or the
        /// thickness is set again.
        /// </summary>
        public double margin;
        
        public AnulusSegment()
        {
            InitializeComponent();

            SetPath();
        }
        
        void SetPath()
        {
            Point start = new Point(thickness / 2, center.Y);
            Transform transform = new RotateTransform(startAngle, center.X, center.Y);
            start = transform.Transform(start);

            Point end = new Point(thickness / 2, center.Y);
            Transform transform2 = new RotateTransform(endAngle, center.X, center.Y);
            end = transform2.Transform(end);

            // Outer ends sit margin units in from the left edge before rotation; with margin 0 and
            // the defaults, start is (0,150) and end is (300,150).
            start = new Point(margin, center.Y);
            start = transform.Transform(start);
            end = new Point(margin, center.Y);
            end = transform2.Transform(end);


            PathFigure.StartPoint = start;
            PathOutside.Point = end;
            // The outer radius is the full 150 half-size, so the arc meets points placed at x = 0.
            PathOutside.Size = new Size(center.X, center.Y);

            // The inner ends sit at x = thickness with radius 150 - thickness; the edge line runs
            // to the inner point at the end angle and the inner arc returns to the start angle.
            // The default thickness of 25 gives (275,150), then (25,150).
            start = new Point(thickness, center.Y);
            start = transform2.Transform(start);
            end = new Point(thickness, center.Y);
            end = transform.Transform(end);
            PathOutsideLine.Point = start;
            PathInside.Point = end; 
            PathInside.Size = new Size(center.X - thickness, center.Y - thickness);
            // A span over 180 degrees needs the long arc: 0 to 270 sets it, while exactly 180
            // leaves it false.
            bool bLarge = (endAngle - startAngle) > 180 ? true : false;
            PathOutside.IsLargeArc = bLarge;
            PathInside.IsLargeArc = bLarge;
            // The inner arc sweeps opposite to the outer one, so the outline travels back along
            // the ring.
            if (endAngle < StartAngle)
            {
                PathOutside.SweepDirection = SweepDirection.Counterclockwise;
                PathInside.SweepDirection = SweepDirection.Clockwise;
            }
            else
            {
                PathOutside.SweepDirection = SweepDirection.Clockwise;
                PathInside.SweepDirection = SweepDirection.Counterclockwise;
            }

        }
        public double StartAngle
        {
            get { return startAngle; }
            set { startAngle = value; SetPath(); }
        }
        public double EndAngle
        {
            get { return endAngle; }
            set { endAngle = value; SetPath(); }
        }
        public Brush Fill
        {
            get { return Path.Fill; }
            set { Path.Fill = value; }
        }
        public double Thickness
        {
            get { return thickness; }
            set { thickness = value; SetPath(); }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The drawing is 300 units wide, so for example an ActualWidth of 150 gives an x scale
            // of 0.5.
            Transform transform = new ScaleTransform(this.ActualWidth / 300, this.ActualHeight / 300);
			if( this.Parent.GetType() == typeof(System.Windows.Controls.Viewbox))
				Path.RenderTransform = transform;
			else
				Path.LayoutTransform = transform;
        }
    }
}
