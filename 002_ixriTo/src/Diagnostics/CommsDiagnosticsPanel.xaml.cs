/*
 * Builds a square grid of diagnostic panes: one for the ROV and one for each additional device.
 * Set sizes the grid, places the panes and adds to the control's native size. Update then
 * refreshes every pane, and the Reset button resets communications on the device list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SolviVia.Communication;

namespace ixriTo.Diagnostics
{
    public partial class CommsDiagnosticsPanel : UserControl
    {
        private Protocol_PRO4_IDevice _ROV;
        /// <summary>
        /// Kept so Reset_Click can reach the devices after Set.
        /// </summary>
        private List<Protocol_PRO4_IDevice> _Devices;

        public CommsDiagnosticsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set adds to these values rather than assigning them, so they grow with each call.
        /// </summary>
        public double NativeWidth { get; set; }

        public double NativeHeight { get; set; }

        public void Set(Protocol_PRO4_IDevice ROV, List<Protocol_PRO4_IDevice> devices)
        {
            _ROV = ROV;
            _Devices = devices;

            int gridSize;
            if (devices == null)
            {
                gridSize = 1;
            }
            else
            {
                // The grid is the smallest square that holds the ROV plus all devices; with 4
                // devices, sqrt(5) ≈ 2.24 rounds up to 3, giving 9 cells for 5 panes.
                gridSize = (int)Math.Ceiling(Math.Sqrt(1 + devices.Count));
            }

            for (int i = 0; i < gridSize; i++)
            {
                RowDefinition rowDefinition = new RowDefinition();
                ColumnDefinition columnDefinition = new ColumnDefinition();
                Devices.RowDefinitions.Add(rowDefinition);
                Devices.ColumnDefinitions.Add(columnDefinition);
            }

            int row = 0;
            int column = 0;

            CommsDiagnostic_DevicePane rovPane = new CommsDiagnostic_DevicePane();
            rovPane.Set(ROV);
            Grid.SetRow(rovPane, row);
            Grid.SetColumn(rovPane, column);
            Devices.Children.Add(rovPane);
            // The ROV always takes cell (0,0). If there are no devices the grid is 1x1, and the
            // column moved past the edge here is never used.
            column++;

            // Each column adds its pane width plus 32; for example, a 3-wide grid of 200-wide
            // panes adds 696.
            NativeWidth += gridSize * rovPane.Width + gridSize * 32;
            NativeHeight += gridSize * rovPane.Height;

            if (devices != null)
            {
                foreach (Protocol_PRO4_IDevice device in devices)
                {
                    CommsDiagnostic_DevicePane pane = new CommsDiagnostic_DevicePane();
                    // Panes fill rows left to right and wrap when the column reaches gridSize;
                    // with 4 devices in a 3x3 grid they land at (0,1), (0,2), (1,0) and (1,1).
                    Grid.SetRow(pane, row);
                    Grid.SetColumn(pane, column);
                    Devices.Children.Add(pane);
                    column++;
                    if (column >= gridSize)
                    {
                        column = 0;
                        row++;
                    }
                    pane.HorizontalAlignment = HorizontalAlignment.Stretch;
                    pane.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                    pane.Set(device);
                }
            }
        }

        public void Update()
        {
            // Every child of Devices is cast to a device pane.
            foreach (CommsDiagnostic_DevicePane pane in Devices.Children)
            {
                pane.Update();
            }
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            if (_Devices == null)
            {
                return;
            }
            // Only the devices passed to Set are reset; the ROV stored in _ROV is not included.
            foreach (Protocol_PRO4_IDevice device in _Devices)
            {
                device.ResetCommunications();
            }
        }
    }
}
