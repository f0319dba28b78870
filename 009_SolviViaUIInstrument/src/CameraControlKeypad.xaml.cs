/*
 * Loads the control's XAML layout; vrMainCameraSettings subscribes to its Up, Down, Left and Right
 * buttons.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Interaction logic for CameraControlKeypad.xaml
    /// </summary>
    public partial class CameraControlKeypad : UserControl
    {


        public CameraControlKeypad()
        {
            InitializeComponent();
        }


         
    }
}
