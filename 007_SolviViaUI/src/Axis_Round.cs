using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolviVia.UI
{
    /// <summary>
    /// The round form of Axis: tics on an arc from StartAngle to EndAngle, drawn in the same
    /// 300 by 300 space as AnulusSegment (outer radius 150, angle 0 at the left, growing
    /// clockwise) and scaled to the control's size.
    ///
    /// scale maps an axis value to its angle from StartAngle, so with the default 0..180 arc
    /// scale.Transform(Max) is 180.
    /// </summary>
    public class Axis_Round : UserControl
    {
        double startAngle = 0, endAngle = 180;
        int ticCnt = 5;
        double ticLength = 15;
        Brush ticBrush = Brushes.Black;
        Point center = new Point(150, 150);
        Canvas canvas = new Canvas();

        public Scale scale = new Scale();

        public Axis_Round()
        {
            Content = canvas;
            scale.SetRange(endAngle - startAngle);
            SizeChanged += (s, e) => canvas.RenderTransform = new ScaleTransform(ActualWidth / 300, ActualHeight / 300);
            SetTics();
        }

        /// <summary>
        /// Major tics of TicLengthStandard at TicCount even steps, and a minor tic of half that
        /// length between each pair.
        /// </summary>
        private void SetTics()
        {
            canvas.Children.Clear();
            if (ticCnt < 2)
                return;
            double div = (endAngle - startAngle) / (ticCnt - 1);
            for (int i = 0; i < ticCnt; i++)
            {
                AddTic(startAngle + i * div, ticLength, 2);
                if (i < ticCnt - 1)
                    AddTic(startAngle + (i + 0.5) * div, ticLength / 2.0, 1);
            }
        }

        private void AddTic(double angle, double length, double thickness)
        {
            Transform rotate = new RotateTransform(angle, center.X, center.Y);
            Point outer = rotate.Transform(new Point(0, center.Y));
            Point inner = rotate.Transform(new Point(length, center.Y));
            Line l = new Line();
            l.X1 = outer.X; l.Y1 = outer.Y;
            l.X2 = inner.X; l.Y2 = inner.Y;
            l.Stroke = ticBrush;
            l.StrokeThickness = thickness;
            canvas.Children.Add(l);
        }

        public double StartAngle
        {
            get { return startAngle; }
            set { startAngle = value; scale.SetRange(endAngle - startAngle); SetTics(); }
        }

        public double EndAngle
        {
            get { return endAngle; }
            set { endAngle = value; scale.SetRange(endAngle - startAngle); SetTics(); }
        }

        public double TicLengthStandard
        {
            get { return ticLength; }
            set { ticLength = value; SetTics(); }
        }

        public int TicCount
        {
            get { return ticCnt; }
            set { ticCnt = value; SetTics(); }
        }

        public double Min
        {
            get { return scale.Min; }
            set { scale.Min = value; }
        }

        public double Max
        {
            get { return scale.Max; }
            set { scale.Max = value; }
        }
    }
}
