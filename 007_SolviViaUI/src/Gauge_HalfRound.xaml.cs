using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolviVia.UI
{
    /// <summary>
    /// Interaction logic for Gauge_HalfRound.xaml
    /// </summary>
    public partial class Gauge_HalfRound : UserControl
    {
        /// <summary>
        /// This holds the same color as the markup gradient stop, and the getter returns this field
        /// rather than reading the visuals.
        /// </summary>
        Color numericTextColor = Colors.Cyan;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Gauge_HalfRound()
        {
            InitializeComponent();
            // By default the readout has two decimals, so 3.14159 shows as "3.14".
            NumericFormat = "f2";
        }

        /// <summary>
        /// Rotates the needle to the given angle
        /// </summary>
        public void RotateNeedle(double angle)
        {
            // Both needle parts turn about the point (150, 150), which is the gauge's pivot in
            // control coordinates.
            Needle.RenderTransform = new RotateTransform(angle, 150, 150);
            NeedleTip.RenderTransform = new RotateTransform(angle, 150, 150);

        }
        /// <summary>
        /// Set Text Color to Incandesent of the Selected Color
        /// </summary>
        public Color NumericTextColor
        {
            get
            {
                return numericTextColor;
            }
            set
            {
                numericTextColor = value;
                GradientIlluminationColor.Color = numericTextColor;
                NumericValue.Foreground = new SolidColorBrush(numericTextColor);
            }
        }

        /// <summary>
        /// Set the Unit Label
        /// </summary>
        public string UnitsLabel
        {
            get {
                return (string)_UnitsLabel.Content;            
            }
            set
            {
                _UnitsLabel.Content = value;
            }
        }

        /// <summary>
        /// Set Minimum
        /// </summary>
        public double Min
        {
            get { return axis.Min; }
            set { axis.Min = value; }

        }

        /// <summary>
        /// Set Maximum
        /// </summary>
        public double Max
        {
            get { return axis.Max; }
            set { axis.Max = value; }
        }

        /// <summary>
        /// Numeric String Format
        /// </summary>
        public string NumericFormat { get; set; }

        double _value;

        /// <summary>
        /// Set Current Value
        /// </summary>
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                // The angle is computed only at assignment, so set Min and Max before Value.
                // Changing them later does not move the needle.
                RotateNeedle(axis.scale.Transform(value));
                NumericValue.Content = value.ToString(NumericFormat);
            }
        }

        /// <summary>
        /// Set visibility of Red Zone
        /// </summary>
        public Visibility RedZoneVisiblity
        {
            get
            {
                return RedZone.Visibility;
            }

            set
            {
                RedZone.Visibility = value;
            }
        }

        double _RedZoneValue;

        /// <summary>
        /// Set the value for the Red Zone cut off
        /// </summary>
        public double RedZoneValue
        {
            get
            {
                return _RedZoneValue;
            }
            set
            {
                _RedZoneValue = value;

                // The needle angle from the axis scale is in degrees. It is mirrored about 180 and
                // converted to radians. A scale angle of 90 gives x1 = 150 and y1 = 0. A scale
                // angle of 0 gives x1 = 0 and y1 = 160.
                double angle = 180 - axis.scale.Transform(value);
                angle *= Math.PI / 180;

                double x1 = 150 + 150 * Math.Cos(angle);
                double y1 = 160 * (1 - Math.Sin(angle));

                Console.WriteLine("C: " + (180 - axis.scale.Transform(value)) + " " + x1 + " " + y1);

                // Only the end point of the arc moves here. As with Value, set Min and Max before
                // this.
                RedZoneArc.Point = new Point(x1, y1);
            }
        }

        /// <summary>
        /// Set the number of tics
        /// </summary>
        public int TicCount
        {
            get { return axis.TicCount; }
            set { axis.TicCount = value; }
        }
    }
}
