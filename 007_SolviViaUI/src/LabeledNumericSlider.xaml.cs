using System;
using System.IO;
using System.Windows.Markup;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows;

namespace SolviVia.UI
{
    /// <summary>
    ///     Class for Label Numeric Sliders, controls for changing gain and zoom levels. 
    /// </summary>
    public partial class LabeledNumericSlider : UserControl
    {
        /// <summary>
        ///     Default constructor, subscribes Slider_ValueChanged to change event of Slider 
        /// </summary>
        public LabeledNumericSlider()
        {
            InitializeComponent();
            // SliderChanged receives the old and new values from the slider's own change event.
            Slider.ValueChanged += Slider_ValueChanged;
        }

        /// <summary>
        ///     Delegate method for SliderChanged Event
        /// </summary>
        private void Slider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<double> e )
        {
            // The event fires only when there are subscribers.
            if (SliderChanged != null)
                SliderChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        ///     Delegate call for the slider change event
        /// </summary>
        public event Action<double, double> SliderChanged;
        
        /// <summary>
        /// ///     Sets and gets the text field for the label of the slider, this becomes the label on the beginning and left hand side of the slider.
        /// </summary>
        public string LabelText
        {
            get
            {
                // Label content stays null until LabelText is set, so read this only after
                // assigning it.
                return Label.Content.ToString();
            }
            set
            {
                Label.Content = value;
            }
        }

        /// <summary>
        /// ///     Sets and Gets the column definition width for the label on the left hand side of the slider
        /// </summary>
        /// <see cref="LabelColumnDef"/>
        public double LabelWidth
        {
            get
            {
                // This returns the laid-out width, not the value that was set, so it reads 0
                // before the first layout pass.
                return LabelColumnDef.ActualWidth;
            }
            set
            {
                LabelColumnDef.Width = new GridLength(value);
            }
        }


        /// Width of the numeric label box next to the slider
        /// <summary>
        /// ///     Sets and Gets the column definition width for the numeric label box next to the slider
        /// </summary>
        /// <see cref="TextBoxColumnDef"/>
        public double TextBoxWidth
        {
            get
            {
                // Like LabelWidth, this reads the laid-out width, not the assigned one.
                return TextBoxColumnDef.ActualWidth;
            }
            set
            {
                TextBoxColumnDef.Width = new GridLength(value);
            }
        }


        /// <summary>
        /// ///     Sets and gets the width of the Slider portion of this control.
        /// </summary>
        /// <see cref="SliderColumnDef"/>
        public double SliderWidth
        {
            get
            {
                return SliderColumnDef.ActualWidth;
            }
            set
            {
                SliderColumnDef.Width = new GridLength(value);
            }
        }

        double _SliderScale;

        /// <summary>
        /// ///     Sets and gets the scale factor of the slider, allows slider to resize itself without changing the dimensions of the entire control.
        /// </summary>
        public double SliderScale
        {
            get
            {
                // This reads 0 until set, while the slider keeps its natural size.
                return _SliderScale;
            }
            set
            {
                _SliderScale = value;
                // A layout transform also changes the space the slider takes in its column. A
                // value of 0.5 halves both its width and its height.
                Slider.LayoutTransform = new ScaleTransform(_SliderScale, _SliderScale);
            }
        }

        /// <summary>
        /// ///     Sets and gets the Visibility of the slider, Can be used to hide or reveal the slider in the labeled numeric slider.
        /// </summary>
        public System.Windows.Visibility SliderVisibillity
        {
            get
            {
                return Slider.Visibility;
            }
            set
            {
                Slider.Visibility = value;
            }
        }


        /// <summary>
        ///     Sets and gets the value of the slider. Used to default to a value other than minimum when creating
        ///     a new labeled numeric slider.
        /// </summary>
        public double Value
        {
            // The slider clamps this to the range from Minimum to Maximum, so set the range first
            // when defaulting to a value outside the current one.
            get
            {
                return Slider.Value;
            }
            set
            {
                Slider.Value = value;
            }

        }
        /// <summary>
        /// ///     Sets and gets the minimum value of the slider
        /// </summary>
        public double Minimum
        {
            get
            {
                return Slider.Minimum;
            }
            set
            {
                Slider.Minimum = value;
            }
        }

        /// <summary>
        /// ///     Sets and gets the text formatting for the numeric label box
        /// </summary>
        public string TextFormat
        {
            get
            {
                Binding b = BindingOperations.GetBinding(TextBox, System.Windows.Controls.TextBox.TextProperty);
                // StringFormat is null until TextFormat is set, because the markup binding has no
                // format.
                return b.StringFormat;
            }
            set
            {
                // The binding is replaced as a whole rather than edited, because a binding in use
                // cannot be changed. The new one binds to Slider directly, and "F1" shows 2.47 as
                // "2.5".
                BindingOperations.ClearBinding(TextBox, System.Windows.Controls.TextBox.TextProperty);
                Binding b = new Binding();
                b.Source = Slider;
                b.Path = new PropertyPath("Value");
                b.StringFormat = value; 
                TextBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, b);
            }
        }

        /// <summary>
        /// ///     Sets and gets the maximum value of the slider
        /// </summary>
        public double Maximum
        {
            get
            {
                return Slider.Maximum;
            }
            set
            {
                Slider.Maximum = value;
            }
        }

        /// <summary>
        /// ///     Sets and gets the tick frequency of the slider
        /// </summary>
        public double TickFrequency
        {
            get
            {
                return Slider.TickFrequency;
            }
            set
            {
                Slider.TickFrequency = value;
            }
        }
    }
}
