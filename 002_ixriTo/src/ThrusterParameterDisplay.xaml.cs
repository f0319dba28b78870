/*
 * Wraps a labelled panel of three sliders, a readout label and an overlay element as plain
 * properties, so callers read and write slider values and labels without touching the named XAML
 * elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for ThrusterParameterDisplay.xaml
    /// </summary>
    public partial class ThrusterParameterDisplay : UserControl
    {
        public ThrusterParameterDisplay()
        {
            InitializeComponent();
        }

        public string PanelLabel
        {
            get{return _PanelLabel.Content.ToString(); }
            set{ _PanelLabel.Content = value;}
        }

        public bool IsFauxEnable
        {
            // The panel counts as enabled whenever the overlay is not Visible, so both Hidden and
            // Collapsed read as enabled.
            get{ return FauxDisable.Visibility != Visibility.Visible;}
            // Enabling hides the overlay rather than collapsing it, which keeps its layout space;
            // disabling shows the overlay over the panel.
            set{if (value) FauxDisable.Visibility = Visibility.Hidden; else  FauxDisable.Visibility = Visibility.Visible;}
        }

        public double SlewRate
        {
            get{return SlewRateSlider.Value;}
            set{SlewRateSlider.Value = value;}
        }

        public double Deadband
        {
            get{return DeadbandSlider.Value;}
            set{DeadbandSlider.Value = value;}
        }

        public double MaxLimit
        {
            get { return MaxLimitSlider.Value; }
            set { MaxLimitSlider.Value = value; }
        }

        /// <summary>
        /// Write-only; the value is shown with two decimals, so 3.14159 appears as "3.14".
        /// </summary>
        public double MaxLimitActual
        {
            set { MaxLimitActualLabel.Content = value.ToString("F2"); }
        }
    }
}
