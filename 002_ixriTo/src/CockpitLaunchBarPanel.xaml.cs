/*
 * A user control that acts as a launch bar. On construction it hides the hull mode indicator and
 * fills the external application panel with the buttons ExternalApplicationManager supplies. Its
 * click handlers forward to CockpitDisplayManager to open screens or set instrument opacity, or
 * pass the imagery data directory to Process.Start.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

namespace ixriTo {
    /// <summary>
    /// Interaction logic for CockpitLaunchBarPanel.xaml
    /// </summary>
    public partial class Cockpit_launchpad_panel : UserControl  {

        public Cockpit_launchpad_panel() {
            InitializeComponent();

            ShipHullModeIndicator.Visibility = Visibility.Hidden;

            // The buttons are added in the order GetButtons yields them.
            foreach (Button button in ExternalApplicationManager.GetButtons()) {
                ExternalApplicationPanel.Children.Add(button);
            }
        }

        void ShowEngineRoom_Click(object sender, RoutedEventArgs e) {
            CockpitDisplayManager.ShowEngineRoom();
        }

        void UserSettings_Click(object sender, RoutedEventArgs e) {
            CockpitDisplayManager.ShowUserSettings(-1);
        }

        void Maintenance_Click(object sender, RoutedEventArgs e) {
            CockpitDisplayManager.ShowMaintenanceSystem();
        }

        void Instruments_Visible_Click(object sender, RoutedEventArgs e) {
            CockpitDisplayManager.SetInstrumentOpacity(1.0);
        }
        
        void Instruments_Transparent_Click(object sender, RoutedEventArgs e) {
            // Sets a partial opacity of 0.4, between the fully visible 1.0 and the -1 of the
            // not-visible handler.
            CockpitDisplayManager.SetInstrumentOpacity(0.4);
        }
        
        void Instruments_NotVisible_Click(object sender, RoutedEventArgs e) {
            CockpitDisplayManager.SetInstrumentOpacity(-1);
        }

        void LaunchDataExplorer_Click(object sender, RoutedEventArgs e) {
            // Nothing here catches an exception from Process.Start, so a failure escapes the click
            // handler.
            Process.Start(Cockpit.DirectoryPathDataImagery);
        }

    }
}
