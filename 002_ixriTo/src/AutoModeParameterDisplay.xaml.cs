/*
 * A user control that shows a label through PanelLabel and can be covered by the FauxDisable
 * element. Setting IsFauxEnable to true hides the cover and setting it to false shows it.
 */
using SolviVia;
using System.Windows;
using System.Windows.Controls;

namespace ixriTo
{
    public partial class AutoModeParamterDisplay : UserControl
    {
        public AutoModeParamterDisplay()
        {
            InitializeComponent();
        }

        public string PanelLabel
        {
            get { return _PanelLabel.Content.ToString(); }
            set { _PanelLabel.Content = value; }
        }

        /// <summary>
        /// Reads true whenever the cover is Hidden or Collapsed, so only a Visible cover counts as
        /// disabled.
        /// </summary>
        public bool IsFauxEnable
        {
            get
            {
                return FauxDisable.Visibility != System.Windows.Visibility.Visible;
            }
            set
            {
                if (value == true) { FauxDisable.Visibility = Visibility.Hidden; }
                else { FauxDisable.Visibility = System.Windows.Visibility.Visible; }
            }
        }
    }
}
