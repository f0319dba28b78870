/*
 * A WPF user control whose Color property keeps the named Fill and Line elements painted with one
 * shared brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;

namespace SolviVia.UI {
    /// <summary>
    /// Interaction logic for LineSettingIndicator.xaml
    /// </summary>
    public partial class LineSettingIndicator : System.Windows.Controls.UserControl {
        public LineSettingIndicator() {
            // Fill and Line exist only after this call, so Color must not be used before it.
            InitializeComponent();
        }

        /// <summary>
        /// The getter reads only Fill.Fill, while the setter also writes Line's fill and stroke.
        /// </summary>
        public System.Windows.Media.Brush Color {
            get { return this.Fill.Fill; }
            set {
                this.Fill.Fill = value;
                this.Line.Fill = value;
                this.Line.Stroke = value;
            }
        }
    }
}
