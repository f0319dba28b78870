/*
 * Animates a pulse of brightness across the ellipses in waitingGraphic. A DoubleAnimation drives
 * WaitGraphicIndex from 0 to the ellipse count and back, forever. Each change recolours every
 * ellipse by its distance from that index. Brightness falls off as a Gaussian, so nearby ellipses
 * shine and the rest fade down to a minimum alpha.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace SolviVia.UI
{
    public partial class PleaseWaitDisplay : System.Windows.Controls.UserControl
    {
        #region Constructor
        public PleaseWaitDisplay()
        {
            InitializeComponent();

            // Must follow InitializeComponent, since the end value is waitingGraphic's child
            // count. delay is the time for one sweep in each direction.
            this.waitingAnimation = new DoubleAnimation( 0, this.waitingGraphic.Children.Count, new Duration( TimeSpan.FromSeconds(delay) ) );
            this.waitingAnimation.AutoReverse = true;
            this.waitingAnimation.RepeatBehavior = RepeatBehavior.Forever;

            this.BeginAnimation( PleaseWaitDisplay.WaitGraphicIndexProperty, waitingAnimation );
        }
        #endregion

        #region Private fields
        private double delay = 1.5;
        /// <summary>
        /// Width of the bright band; larger values light more neighbours.
        /// </summary>
        private double graphicSpread = 0.1;
        DoubleAnimation waitingAnimation;
        /// <summary>
        /// Alpha never drops below this, so every ellipse stays faintly visible.
        /// </summary>
        byte minAlpha = 15;
        Color indicatorColor = Color.FromArgb(255, 255, 255, 255);
        #endregion
        #region DependencyProperties

        public static readonly DependencyProperty WaitGraphicIndexProperty = DependencyProperty.Register(
            "WaitGraphicIndex",
            typeof(double),
            typeof(PleaseWaitDisplay), new
            FrameworkPropertyMetadata(
              0.0,
              new PropertyChangedCallback(OnWaitGraphicIndexChanged)));
        #endregion
        #region Properties
        public double WaitGraphicIndex
        {
            get
            {
                return (double)GetValue(WaitGraphicIndexProperty);
            }
            set
            {
                SetValue(WaitGraphicIndexProperty, value);
            }
        }
        #endregion

        private static void OnWaitGraphicIndexChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            PleaseWaitDisplay gc = (PleaseWaitDisplay)source;
            int cnt = gc.waitingGraphic.Children.Count;
            // Truncated, so the highlight steps from ellipse to ellipse.
            int iEllipse = (int)(gc.WaitGraphicIndex);
            for (int i = 0; i < cnt; i++)
            {
                // Every child of waitingGraphic must be an Ellipse, or this cast throws.
                Ellipse el = (Ellipse)gc.waitingGraphic.Children[i];
                // S = 255·exp(-(d/cnt)²/graphicSpread), where d is the distance from the index.
                // With 10 ellipses and a spread of 0.1, d = 0 gives 255, d = 1 about 231, and d =
                // 3 about 104.
                double S = 255 * Math.Exp(-((i - iEllipse) / (float)cnt * (i - iEllipse) / (float)cnt / gc.graphicSpread));

                if (S > 255) S = 255;
                if (S < 0) S = 0;

                byte red = (byte)(S * gc.indicatorColor.R / 255);
                byte green = (byte)(S * gc.indicatorColor.G / 255);
                byte blue = (byte)(S * gc.indicatorColor.B / 255);
                byte alpha = (byte)(S * gc.indicatorColor.A / 255);
                if (alpha < gc.minAlpha)
                    alpha = gc.minAlpha;
                el.Fill = new SolidColorBrush(
                    Color.FromArgb(alpha, red, green, blue)
                    );
            }
        }
    }
}
