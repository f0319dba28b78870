/*
 * A WPF user control whose Text property reads and writes the text of its TextLabel element.
 */
using System.Windows.Controls;

namespace SolviVia.UI
{
    public partial class FlagIndicator : UserControl
    {
        public FlagIndicator()
        {
            this.InitializeComponent();
        }
        public string Text
        {
            get{ return TextLabel.Text; }
            set{ TextLabel.Text = value; }
        }
    }
}
