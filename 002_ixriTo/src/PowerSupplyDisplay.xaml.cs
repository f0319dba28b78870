using System.Windows.Controls;

namespace ixriTo
{
    /// <summary>
    /// Interaction logic for PowerSupplyDisplay.xaml
    /// </summary>
    public partial class PowerSupplyDisplay : UserControl
    {
        public PowerSupplyDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Voltages come from the ROV in millivolts, the 12V current in milliamps, the power
        /// available in percent and the tether drop in volts.
        /// </summary>
        public void SetPowerSupplyValues(double tetherV, double v12, double i12, double powerAvailable, double tetherDrop)
        {
            TetherVoltage.Content = (tetherV / 1000).ToString("f1") + " V";
            Voltage12v.Content = (v12 / 1000).ToString("f2") + " V";
            Current12v.Content = i12.ToString("f0") + " mA";
            PowerAvailable.Content = powerAvailable.ToString("f0") + " %";
            TetherDrop.Content = tetherDrop.ToString("f1") + " V";
        }
    }
}
