/*
 * Shows a diagnostics window around a single CommsDiagnosticsPanel and forwards refresh and data
 * calls to it. After new device data is set, the window width is adjusted to match the panel's
 * native aspect ratio.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using SolviVia;
using SolviVia.Communication;
using ixriTo;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for CommsDiagnostics.xaml
    /// </summary>
    public partial class CommsDiagnostics : Window
    {
        public CommsDiagnostics()
        {
            InitializeComponent();
        }

        public void Update()
        {
            this.CommsDiagnosticsPanel.Update();
        }

        public void Set(Protocol_PRO4_IDevice ROV, List<Protocol_PRO4_IDevice> devices)
        {
            this.CommsDiagnosticsPanel.Set(ROV, devices);
			// Keeps the current height and derives the width from it. For example, a native size
			// of 800 by 600 gives an aspect of 1.333, so a height of 450 becomes a width of 600.
			double aspect = this.CommsDiagnosticsPanel.NativeWidth / this.CommsDiagnosticsPanel.NativeHeight;
			this.Width = this.Height * aspect;
        }
    }
}
