using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolviVia.UI
{
    /// <summary>
    /// This class allows you to fill in tics and labels on any type of 2-d 
    /// X-Y axis in the control.  The basic idea is:
    /// 
    ///     Set Max and Min
    ///     Set Orientation
    ///     Set TicAlignment
    ///     Set Tic Count
    /// 
    /// The axis class automatically computes the spacing between the tics based
    /// on the height and width of the enclosing canvas.
    /// 
    /// By default the class creates 3 types of lines: Standard, Minor and MinorMinor.   
    /// The standard tics are always shown (assuming the length and brush are not 0).
    /// Minor tics are displayed at a half-tic interval between standards and 
    /// MinorMinor tics are displayed at a quarter-tic interval. 
    /// 
    /// There is also a control for a "Axis Line" which runs from top-to-bottom or 
    /// left to right at the specified location.
    /// 
    /// Label alignments:
    /// 
    /// Left_Top:  Labels are placed at the label margin (or 0) from the top or left
    /// 
    /// Center :=  Labels are centered on the canvas
    /// 
    /// Right_Bottom:  Labels are placed at the label margin (or their own size) 
    ///                from the bottom or right
    /// 
    /// Usage:
    ///  
    ///    Axis axisY = new Axis();
    ///                       
    ///    axisY.Orientation = Axis.OrientationDirection.Vertical;
    ///    axisY.TicAlignment = Axis.Alignment.Right_Bottom;
    ///    axisY.LabelAlignment = Axis.Alignment.Left_Top;
    ///    axisY.UseFixedDiv = false;
    ///    axisY.AxisLineAlignment = Axis.Alignment.Center; 
    ///    axisY.TicLengthStandard = 15;   
    ///    axisY.ShowLabels = true;
    ///    
    ///    axisY.Min = 0;                  
    ///    axisY.Max = 100;
    /// 
    /// axisY.ResetTicsAndLabels();     // call this once at the end of all the changes
    /// 
    /// </summary>
    public partial class Axis : UserControl
    {
        /// <summary>
        /// With ticCnt 5 there are 5 major, 4 minor and 8 minor-minor lines. Below 2 the spacing
        /// divides by zero, and below 1 array sizes go negative.
        /// </summary>
        int ticCnt = 5;
        /// <summary>
        /// NaN means no margin is set. Left_Top labels then sit at 0, and Right_Bottom labels sit
        /// their own width or height from the far edge.
        /// </summary>
        double labelMargin = double.NaN;

        public enum OrientationDirection
        {
            Vertical,
            Horizontal
        }


        public enum Alignment
        {
            Left_Top,
            Center,
            Right_Bottom
        }


        double ticLength = 15;       // length of the tick
        double ticMinorLength = 9;       // length of the tick
        double ticMinorMinorLength = 5;       // length of the tick

        Brush ticBrush = Brushes.Black;

        bool showLabels = true;

        Alignment ticAlignment = Alignment.Left_Top;
        Alignment axisLineAlignment = Alignment.Left_Top;
        Alignment labelAlignment = Alignment.Left_Top;

        public OrientationDirection orientation = OrientationDirection.Vertical;

        bool usefixedDiv = false;

        double fixedDiv = 100.0;

        Line axisLine;
        Line[] ticMarkMajor = null;
        Line[] ticMarkMinor = null;
        Line[] ticMarkMinorMinor = null;
        TextBlock[] label = null;

        // linear scale on the width/height of the tics
        Scale scale = new Scale();

        public Axis()
        {
            InitializeComponent();
            CreateTics();
        }

        /// <summary>
        /// tics is passed by ref so the caller's field gets the new array. Lines get no coordinates
        /// here; SetTickMarks positions them.
        /// </summary>
        private void CreateTics(int ticCount, ref Line[] tics, double length, double thickness)
        {
            tics = new Line[ticCount];
            for (int i = 0; i < ticCount; i++)
            {
                Line l = new Line();
                l.Fill = ticBrush;
                l.Stroke = ticBrush;
                l.StrokeThickness = thickness;
                tics[i] = l;
                this.canvas.Children.Add(l);
            }
        }

        public void CreateTics()
        {
            // Old lines must leave the canvas before the fields are replaced, or they would stay
            // drawn with no reference to them.
            RemoveTics();
            CreateTics(ticCnt, ref ticMarkMajor, ticLength, 2);
            CreateTics(ticCnt - 1, ref ticMarkMinor, ticMinorLength, 1);
            CreateTics(2 * (ticCnt - 1), ref ticMarkMinorMinor, ticMinorMinorLength, 1);
        }

        private void CreateLabels()
        {
            if (showLabels)
            {
                // The array matches the major ticks, but only indices 1 to ticCnt-2 are filled.
                // The end ticks stay null and SetTicLines skips them, so the first and last ticks
                // get no label.
                label = new TextBlock[ticCnt];
                for (int i = 1; i < label.Length - 1; i++)
                {
                    label[i] = new TextBlock();
                    // The index is placeholder text; the vertical layout replaces it with the
                    // scale value at the tick.
                    label[i].Text = i.ToString();
                    this.canvas.Children.Add(label[i]);
                }
            }
            else
                label = null;
        }

        private void RemoveLabels()
        {
            if (label != null)
                foreach (TextBlock t in label)
                    this.canvas.Children.Remove(t);
        }

        public void RemoveTics()
        {
            if (ticMarkMajor != null)
                foreach (Line l in ticMarkMajor)
                    this.canvas.Children.Remove(l);
            if (ticMarkMinor != null)
                foreach (Line l in ticMarkMinor)
                    this.canvas.Children.Remove(l);
            if (ticMarkMinorMinor != null)
                foreach (Line l in ticMarkMinorMinor)
                    this.canvas.Children.Remove(l);
        }


        public double S2WTransform(double p)
        {
            // Converts a pixel position to an axis value. W2STransform does the reverse.
            return scale.Inverse(p);
        }

        public double W2STransform(double w)
        {
            return scale.Transform(w);
        }

        private double GetStartPos(Axis.Alignment align, double refDimension, double length)
        {
            switch (align)
            {
                case Alignment.Left_Top:
                    return 0;
                case Alignment.Center:
                    // Example: Center with refDimension 40 and length 15 starts at 12.5.
                    return refDimension / 2.0 - length / 2.0;
                case Alignment.Right_Bottom:
                    return refDimension - length;
            }

            return 0;
        }


        private void SetAxisLine()
        {
            // The old line is removed first so repeated calls do not stack lines.
            if (axisLine != null)
                this.canvas.Children.Remove(axisLine);
            axisLine = new Line();
            axisLine.Stroke = ticBrush;
            axisLine.Fill = ticBrush;
            axisLine.StrokeThickness = 2;
            this.canvas.Children.Add(axisLine);

            double pos;
            if (orientation == OrientationDirection.Vertical)
            {
                // A length of 1 keeps a Right_Bottom axis line one pixel inside the far edge.
                pos = GetStartPos(axisLineAlignment, this.canvas.ActualWidth, 1);
                axisLine.X1 = pos;
                axisLine.X2 = pos;
                axisLine.Y1 = 0;
                axisLine.Y2 = this.canvas.ActualHeight;
            }
            else
            {
                pos = GetStartPos(axisLineAlignment, this.canvas.ActualHeight, 1);
                axisLine.X1 = 0;
                axisLine.X2 = this.canvas.ActualWidth;
                axisLine.Y1 = pos;
                axisLine.Y2 = pos;
            }
        }

        /// <summary>
        /// Set the tic lengths using the input... x and y (eg, panning origin)
        /// div:  the spacing between tics
        /// length: the length of the tic
        /// </summary>
        /// <param name="tic"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="div"></param>
        /// <param name="length"></param>
        private void SetTicLines(Line[] tic, double x, double y, double div,
            double length, TextBlock[] txt)
        {
            double startOffset,startPixelPos, position, margin;
            int i;
            if (orientation == OrientationDirection.Vertical)
            {
                i = 0;
                foreach (Line l in tic)
                {
                    l.X1 = x;
                    l.X2 = l.X1 + length;
                    l.Y1 = y;
                    l.Y2 = y;
                    // Each tick is placed div pixels below the previous one, starting at y.
                    y += div;

                    if (txt != null && txt[i] != null)
                    {
                        // Subtracting half the label height centres the label vertically on its
                        // tick.
                        startPixelPos = l.Y1 - txt[i].ActualHeight / 2.0;
                        margin = LabelMargin;

                        // set the string display to the value at the position of the tick input value
                        txt[i].Text = this.scale.Inverse(l.Y1).ToString("F0");

                        txt[i].Arrange(new Rect(0,0,0,0));

                        Canvas.SetTop(txt[i], startPixelPos);

                        position = 0;
                        if (labelAlignment == Alignment.Left_Top)
                        {
                            if (double.IsNaN(margin))
                                margin = 0;
                            position = margin;
                        }
                        else if (labelAlignment == Alignment.Right_Bottom)
                        {
                            if (double.IsNaN(margin))
                                margin = txt[i].ActualWidth;

                            position = canvas.ActualWidth - margin;
                        }
                        else if (labelAlignment == Alignment.Center)
                        {
                            // Center ignores LabelMargin and centres each label horizontally.
                            margin = txt[i].ActualWidth / 2.0;
                            position = canvas.ActualWidth / 2.0 - margin;
                        }

                        Canvas.SetLeft(txt[i], position);
                    }
                    i++;
                }
            }
            else
            {
                int i2 = 0;
                foreach (Line l in tic)
                {
                    l.X1 = x;
                    l.X2 = x;
                    l.Y1 = y;
                    l.Y2 = l.Y1 + length;
                    x += div;
                    if (txt != null && txt[i2] != null)
                    {
                        // Each label is one division wide with centred text, so it spans half a
                        // spacing on either side of its tick.
                        txt[i2].Width = div;
                        txt[i2].TextAlignment = TextAlignment.Center;
                        startOffset = l.X1 - txt[i2].Width / 2.0;
                        Canvas.SetLeft(txt[i2], startOffset);

                        position = 0;
                        margin = LabelMargin;

                        // Center alignment has no branch here, so such labels sit at top 0.
                        if (labelAlignment == Alignment.Left_Top)
                        {
                            if (double.IsNaN(margin))
                                margin = 0;
                            position = margin;
                        }
                        else if (labelAlignment == Alignment.Right_Bottom)
                        {
                            if (double.IsNaN(margin))
                                margin = txt[i2].ActualHeight;

                            position = canvas.ActualHeight - margin;
                        }

                        Canvas.SetTop(txt[i2], position);
                    } 
                    i2++;
                }
            }
        }

        private void SetTicLines(Line[] tic, double x, double y, double div, double length)
        {
            SetTicLines(tic, x, y, div, length, null);
        }

        public Alignment TicAlignment
        {
            get { return ticAlignment; }
            set
            {
                ticAlignment = value;
                // Setters that affect layout redraw immediately. Min, Max and LabelMargin do not,
                // so call ResetTicsAndLabels after changing them.
                SetTickMarks();
                SetAxisLine();
            }
        }

        public Alignment AxisLineAlignment
        {
            get { return axisLineAlignment; }
            set
            {
                axisLineAlignment = value;
                SetAxisLine();
            }
        }

        public Alignment LabelAlignment
        {
            get { return labelAlignment; }
            set
            {
                labelAlignment = value;
                SetTickMarks();
                SetAxisLine();
            }
        }

        public double LabelMargin
        {
            get { return labelMargin; }
            set
            {
                // No redraw happens here; the new margin is used on the next SetTickMarks.
                labelMargin = value;
            }
        }


        public OrientationDirection Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                SetAxisLine();
                SetTickMarks();
            }
        }

        public bool ShowLabels
        {
            get { return showLabels; }
            set
            {
                showLabels = value;
                RemoveLabels();
                CreateLabels();
                SetTickMarks();
                SetAxisLine();

            }
        }

        public bool UseFixedDiv
        {
            get { return usefixedDiv; }
            set
            {
                usefixedDiv = value;
                SetTickMarks();
                SetAxisLine();
            }
        }

        /// <summary>
        /// the fixed tic spacing - in pixels...the axis line will read the canvas width or height 
        /// and set the number of tics if UseFixedDiv == true using the fixed tic spacing
        /// </summary>
        public double FixedDivision
        {
            get { return fixedDiv; }
            set
            {
                fixedDiv = value;
                SetTickMarks();
                SetAxisLine();
            }

        }

        /// <summary>
        /// the min value of the axis.. used to determine the label step value and the tic step value
        /// </summary>
        public double Min
        {
            get { return scale.Min; }
            set { scale.Min = value; }
        }

        /// <summary>
        /// the max value of the axis.. used to determine the label step value and the tic step value
        /// </summary>
        public double Max
        {
            get { return scale.Max; }
            set { scale.Max = value; }
        }


        /// <summary>
        ///  the total number of tics >= 3 eg at least one at the start, center and end of axis
        /// </summary>
        public int TicCount
        {
            get { return ticCnt; }
            set
            {
                // Removal must happen before ticCnt changes, since it walks the existing arrays.
                RemoveTics();
                RemoveLabels();
                ticCnt = value;
                CreateTics();
                CreateLabels();
                SetTickMarks();
                SetAxisLine();
            }
        }

        /// <summary>
        /// the color of the tic lines
        /// </summary>
        public Brush TicBrush
        {
            get { return ticBrush; }
            set
            {
                ticBrush = value;
                RemoveTics();
                RemoveLabels();
                CreateTics();
                CreateLabels();
                SetTickMarks();
                SetAxisLine();
            }
        }

        /// <summary>
        /// the length of the tick Usually Length1, Length2 = .5*Length1, Length3 = .25*Length1
        /// </summary>
        public double TicLengthStandard
        {
            get { return ticLength; }
            set
            {
                ticLength = value;
                // Minor ticks are always half and minor-minor ticks a quarter of the standard
                // length, e.g. 16 gives 8 and 4.
                ticMinorLength = value / 2.0;
                ticMinorMinorLength = value / 4.0;
                RemoveTics();
                // The recreated lines have no coordinates until the next SetTickMarks or resize.
                CreateTics();
            }
        }

        private void canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetAxisLine();
            if (usefixedDiv)
            {
                if (orientation == OrientationDirection.Horizontal)
                    ticCnt = (int)Math.Ceiling(canvas.ActualWidth / fixedDiv) + 1;
                else
                    ticCnt = (int)Math.Ceiling(canvas.ActualHeight / fixedDiv) + 1;

                RemoveTics();
                RemoveLabels();
                CreateTics();
                CreateLabels();
            }
            // The scale range follows the canvas length along the axis so that factor stays in
            // pixels per unit.
            scale.SetRange(orientation == OrientationDirection.Horizontal ? canvas.ActualWidth : canvas.ActualHeight);
            SetTickMarks();
        }

       

        private void SetTickMarks()
        {
            double div, startOffset, center;

            if (orientation == OrientationDirection.Vertical)
            {
                // Example: height 200 with 5 ticks gives div 50. Majors fall at 0, 50, ... 200,
                // minors at 25, 75, ... and minor-minors at 12.5, 37.5, ... with a step of 25.
                div = this.canvas.ActualHeight / (ticCnt - 1);
                if (usefixedDiv)
                    div = fixedDiv;

                startOffset = GetStartPos(ticAlignment, this.canvas.ActualWidth, ticLength);
                center = 0;
                SetTicLines(ticMarkMajor, startOffset, center, div, ticLength, label);

                startOffset = GetStartPos(ticAlignment, this.canvas.ActualWidth, ticMinorLength);
                center = div / 2;
                SetTicLines(ticMarkMinor, startOffset, center, div, ticMinorLength);

                startOffset = GetStartPos(ticAlignment, this.canvas.ActualWidth, ticMinorMinorLength);
                center = div / 4;
                // Halving the step after starting at div/4 puts a minor-minor tick midway between
                // each major and minor tick.
                div = div / 2;
                SetTicLines(ticMarkMinorMinor, startOffset, center, div, ticMinorMinorLength);
            }
            else
            {
                div = this.canvas.ActualWidth / (ticCnt - 1);
                if (usefixedDiv)
                    div = fixedDiv;
                startOffset = GetStartPos(ticAlignment, this.canvas.ActualHeight, ticLength);
                center = 0;
                // For horizontal axes the arguments swap: the position along the axis goes in x
                // and the alignment offset in y.
                SetTicLines(ticMarkMajor, center, startOffset, div, ticLength, label);

                startOffset = GetStartPos(ticAlignment, this.canvas.ActualHeight, ticMinorLength);
                center = div / 2;
                SetTicLines(ticMarkMinor, center, startOffset, div, ticMinorLength);

                startOffset = GetStartPos(ticAlignment, this.canvas.ActualHeight, ticMinorMinorLength);
                center = div / 4;
                div = div / 2;
                SetTicLines(ticMarkMinorMinor, center, startOffset, div, ticMinorMinorLength);
            }
        }

        /// <summary>
        /// Resets the tics and labels... call this at the end of all changes before running
        /// </summary>
        public void ResetTicsAndLabels()
        {
            SetAxisLine();
            SetTickMarks();        
        }


    }

    /// <summary>
    /// Linear Scale Class
    /// </summary>
    public class Scale
    {
        double min = 1;
        double max = 10;

        /// <summary>
        /// factor is pixels per axis unit and equals range / (max - min). Max equal to Min makes it
        /// infinite or NaN.
        /// </summary>
        public double factor = 1;
        public double range;

        /// <summary>
        /// When Up is true, Min maps to pixel 0. When false, Min maps to pixel range and values
        /// grow toward 0.
        /// </summary>
        public bool Up = true;

        public void SetRange(double Range)
        {
            range = Range;
            // Until SetRange gets a nonzero range, factor is 0 and Inverse divides by zero.
            factor = range / (max - min);
        }

        public double Transform(double v)
        {
            if (Up)
                return (v - min) * factor;
            else
                return range - (v - min) * factor;
        }

        public double Inverse(double v)
        {
            // This is the exact inverse of Transform for the same Up setting. Example: min 0,
            // factor 2, v 50 gives 25.
            if (Up)
                return min + v / factor;
            else
                return min + (range - v) / factor;
        }

        public double Min
        {
            get { return min; }
            set
            {
                min = value;
                // Changing Min or Max recomputes factor against the current pixel range.
                SetRange(range);
            }
        }

        public double Max
        {
            get { return max; }
            set
            {
                max = value;
                SetRange(range);
            }
        }


    }
}
