/*
 * A user control whose code does nothing beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace ixriTo
{
    public partial class CompassSettingsDisplay : UserControl
    {
        public CompassSettingsDisplay()
        {
            InitializeComponent();
        }
    }
}
