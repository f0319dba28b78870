/*
 * Draws a row of rectangular lamps inside Panel and lights a leading run of them, either from a
 * percentage (Value) or from a count (ValueInt). Lit lamps get OnBrush and the rest get OffBrush.
 * MakeIndicator builds the lamps; the constructor starts with ten, and IndicatorCount rebuilds the
 * row and applies IndividualWidth. A click on a lamp is passed on through IndicatorMouseDown as a
 * 1-based position.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SolviVia.UI
{
    /// <summary>
    /// Interaction logic for IndicatorStrip.xaml
    /// </summary>
    public partial class IndicatorStrip : UserControl
    {
        /// <summary>
        /// Only stored; lamps already lit keep their old fill until the next Value or ValueInt
        /// assignment.
        /// </summary>
        public Brush OnBrush
        {
            get { return _OnBrush; }
            set { _OnBrush = value; }
        }
        public Brush OffBrush
        {
            get { return _OffBrush; }
            set { _OffBrush = value; }
        }

        private double _IndividualWidth = 10;
        private Brush _OnBrush = Brushes.GreenYellow;
        private Brush _OffBrush = Brushes.Silver;

        /// <summary>
        /// One element per lamp, in the same order as in Panel, with its id equal to its index.
        /// </summary>
        IndicatorElement[] indicator;

        public event Action<int> IndicatorMouseDown;

        public IndicatorStrip()
        {
            this.InitializeComponent();
            MakeIndicator(10);
        }
        
            /// <summary>
            /// Panel is cleared first because MakeIndicator only appends. Width is set here because
            /// MakeIndicator leaves it at the default.
            /// </summary>
            public int IndicatorCount
        {
            get 
            {
                return indicator.Length;
            }
            set
            {
                if (Panel.Children.Count > 0)
                {
                    Panel.Children.Clear();
                }
                MakeIndicator(value);

                foreach (IndicatorElement e in indicator)
                {
                    e.Width = _IndividualWidth;
                }
            }
        }


        public double IndividualWidth
        {
            get
            {
                return _IndividualWidth;
            }
            set
            {
                _IndividualWidth = value;
                foreach (IndicatorElement e in indicator)
                {
                    e.Width = _IndividualWidth;
                }
            }
        }



        
            /// <summary>
            /// Replaces the array but adds to Panel without removing anything, so a rebuild must
            /// clear Panel first, as IndicatorCount does.
            /// </summary>
            public void MakeIndicator(int len)
            {
                indicator = new IndicatorElement[len];
                for (int i = 0; i < indicator.Length; i++)
                {
                    indicator[i] = new IndicatorElement(i);
                    indicator[i].rect.Fill = OffBrush;
                    indicator[i].rect.Stroke = Brushes.Silver;
                    indicator[i].rect.StrokeThickness = 1;
                    indicator[i].MouseDown += new MouseButtonEventHandler(IndicatorStrip_MouseDown);

                    Panel.Children.Add(indicator[i]);
                }
            }

        /// <summary>
        /// Adds one to the zero-based id, so the leftmost lamp reports 1. Nothing is raised when no
        /// handler is attached.
        /// </summary>
        void IndicatorStrip_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IndicatorElement t = (IndicatorElement) sender;
            if( IndicatorMouseDown != null )
            {
                IndicatorMouseDown(t.id + 1);
            }
        }

        private class IndicatorElement : UserControl
        {

            public System.Windows.Shapes.Rectangle rect;
            public int id;

            public IndicatorElement(int i)
            {
                id = i;
                rect = new System.Windows.Shapes.Rectangle();
                this.AddChild(rect);
            }
        }

        public double Value
        {
            set
            {
                // Percentage of the lamp count, truncated: with 10 lamps, 55 gives 5.5 and lights
                // 5. Zero or less lights none, and 100 or more lights all.
                int litCount = (int)((value / 100) * indicator.Length);
                for (int i = 0; i < indicator.Length; i++)
                {
                    if (i < litCount)
                    {
                        indicator[i].rect.Fill = OnBrush;
                    }
                    else
                    {
                        indicator[i].rect.Fill = OffBrush;
                    }
                }
            }
        }

        public uint ValueInt
        {
            set
            {
                // A count above the lamp count leaves every fill unchanged. Otherwise the first
                // value lamps turn on and the rest off, so 0 clears the strip.
                if (value <= indicator.Length)
                {
                    for (uint i = 0; i < value; i++)
                    {
                        indicator[i].rect.Fill = OnBrush;
                    }
                    for (uint i = value; i < indicator.Length; i++)
                    {
                        indicator[i].rect.Fill = OffBrush;
                    }
                }
            }
        }
    }
}
