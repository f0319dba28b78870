/*
 * A status pane shows one device's communication statistics and colours itself by the link's
 * health. Set binds the device, fills the name and shows the relay port and relay counters only
 * for relay adapters. Update must come after Set, since it reads the stored device; it is meant to
 * be called repeatedly to refresh every figure. Update then picks one background and text colour
 * scheme, taking the first state that matches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SolviVia.Communication;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for CommsDiagnostic_DevicePane.xaml
    /// </summary>
    public partial class CommsDiagnostic_DevicePane : UserControl
    {
        /// <summary>
        /// Null until Set runs; Update dereferences it without checking.
        /// </summary>
        Protocol_PRO4_IDevice device;
        public CommsDiagnostic_DevicePane()
        {
            InitializeComponent();
        }

        public void Set(Protocol_PRO4_IDevice _device)
        {
            device = _device;

            DeviceName.Content = device.DeviceName;

            // Matches only the adapter type itself or a class deriving directly from it; a class
            // two levels down fails both tests and gets the hidden relay layout.
            if(device.GetType() == typeof(Protocol_PRO4_InterfaceAdapter)
                ||device.GetType().BaseType == typeof(Protocol_PRO4_InterfaceAdapter))//RELAY
            {
                RelayPortLabel.Visibility = Visibility.Visible;
                RelayPort.Visibility = Visibility.Visible;
                TotalRelayTXLabel.Visibility = Visibility.Visible;
                TotalRelayTX.Visibility = Visibility.Visible;
                TotalRelayRXLabel.Visibility = Visibility.Visible;
                TotalRelayRX.Visibility = Visibility.Visible;

                Protocol_PRO4_InterfaceAdapter relay = (Protocol_PRO4_InterfaceAdapter)device;
                // The label wording follows the port kind: network address or serial comm port.
                if (relay.PortName.IsNetAddress)
                {
                    RelayPortLabel.Content = "Relay Net Port";
                }
                else
                {
                    RelayPortLabel.Content = "Relay Comm Port";
                }

                // The short port name fits the pane, and the full name stays reachable through the
                // tooltip.
                RelayPort.Content = relay.PortName.SimpleName;
                RelayPort.ToolTip = relay.PortName.BestName;
            }
            else
            {
                // Hidden rather than Collapsed, so the pane keeps the same layout for relay and
                // non-relay devices.
                RelayPortLabel.Visibility = Visibility.Hidden;
                RelayPort.Visibility = Visibility.Hidden;
                TotalRelayTXLabel.Visibility = Visibility.Hidden;
                TotalRelayTX.Visibility = Visibility.Hidden;
                TotalRelayRXLabel.Visibility = Visibility.Hidden;
                TotalRelayRX.Visibility = Visibility.Hidden;
            }
        }

        void SetForground(Brush brush, Brush name_brush)
        {
            // The loop casts every child of Pane to Label, so Pane must hold only Labels or the
            // cast throws.
            foreach (Label l in Pane.Children)
            {
                if (l == DeviceName)
                {
                    l.Foreground = name_brush;
                }
                else
                {
                    l.Foreground = brush;
                }
            }
        }

        public void Update()
        {
            double turnover;
            turnover = device.CommStatistics.TimeBetweenTransmissions;
            // Zero is left as zero to avoid dividing by zero, so an idle link shows "0 Hz".
            if(turnover !=0)
            {
                // Milliseconds between sends becomes a rate: 40 mS gives 1 / 0.04 = 25 Hz.
                turnover = 1.0 / (turnover / 1000);
            }

            TimeBetweenTransmissions.Content = (int)device.CommStatistics.TimeBetweenTransmissions+" mS ("+((int)Math.Round(turnover)).ToString()+" Hz)";
            CurrentTurnAroundTime.Content = (int)device.CommStatistics.CurrentTurnAroundTime + " mS";

            // Time since the last reply, formatted as hours:minutes:seconds.milliseconds.
            RXAge.Content = (DateTime.Now - device.CommStatistics.LastReceptionTime).ToString(@"hh\:mm\:ss\.fff");

            MissedPackets.Content = device.CommStatistics.TotalMissedResponseCount;
            TotalTX.Content = device.CommStatistics.CountTX;
            TotalRX.Content = device.CommStatistics.CountRX;

            Protocol_PRO4_InterfaceAdapter relay;
            // Same relay test as in Set, so relay counters refresh only when the relay labels are
            // visible.
            if (device.GetType() == typeof(Protocol_PRO4_InterfaceAdapter)
                || device.GetType().BaseType == typeof(Protocol_PRO4_InterfaceAdapter))//RELAY
            {
                relay = (Protocol_PRO4_InterfaceAdapter)device;
                TotalRelayTX.Content = relay.TotalRelayCountTx;
                TotalRelayRX.Content = relay.TotalRealyCountRx;
            }

            // Each check returns early, so the order sets the priority: disconnected (red) beats
            // disabled (gray), which beats no traffic yet, which beats slow traffic.
            if (!device.IsConnected)
            {
                SetForground(Brushes.White, Brushes.Cyan);
                Pane.Background = Brushes.Red;
                return;
            }

            if (device.CommsDisabled)
            {
                Pane.Background = Brushes.Gray;
                SetForground(Brushes.White, Brushes.Cyan);
                return;
            }

            if (device.CommStatistics.CountTX == 0 && device.CommStatistics.CountRX == 0)
            {
                SetForground(Brushes.Black, Brushes.Gray);
                Pane.Background = Brushes.DarkSlateGray;
                return;
            }

            // More than 250 mS between transmissions, below 4 Hz, marks the link as slow.
            if (device.CommStatistics.TimeBetweenTransmissions > 250)
            {
                SetForground(Brushes.Black, Brushes.Blue);
                Pane.Background = Brushes.Yellow;
                return;
            }


            SetForground(Brushes.White, Brushes.Cyan);
            Pane.Background = Brushes.Transparent;            
        }
    }
}
