/*
 * Shows and edits the settings of a protocol interface adapter. Update copies an adapter object's
 * baud rates, RS485 flag, relay port, length and count limits, timeout and two on/off flags into
 * the controls. Set parses the controls back into the same object. Combo boxes are matched by item
 * text, and yes/no choices by index 1 for true and 0 for false. The relay port list is filled once
 * in the constructor, and its names are mapped back to port objects through portList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO.Ports;
using SolviVia.Communication;

namespace renneRel
{
    public partial class ProtocolAdapterSettings : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// This is kept so Set can turn the chosen display name back into its CommPortName object.
        /// </summary>
        List<CommPortName> portList;

        public ProtocolAdapterSettings()
        {
            InitializeComponent();
            PopulateCommPorts();

        }
        private void PopulateCommPorts()
        {
            RelayCommPort.Items.Clear();
            portList = CommPort.EnumeratePorts(false);

            // Ports are listed by PortNumber, not by name.
            var order = from port in portList
                        orderby port.PortNumber ascending
                        select port;

            foreach (CommPortName port in order)
            {
                RelayCommPort.Items.Add(port.BestName);

            }

        }

        public void Update(SolviVia.Communication.Protocol_PRO4_InterfaceAdapter pam)
        {
            // Any adapter type other than the mux shows only the relay port and relay baud rate.
            // Everything is hidden first, and then those four controls are shown.
            if (pam.DeviceType != (byte)SolviVia.Device.DeviceTypes.DEVICE_PROTOCOL_ADAPTER_MUX)
            {
                foreach (FrameworkElement fe in ControlGrid.Children)
                {
                    fe.Visibility = Visibility.Hidden;
                }
                RelayCommPortLabel.Visibility = Visibility.Visible;
                RelayBaudRate.Visibility = Visibility.Visible;
                RelayBaudRateBox.Visibility = Visibility.Visible;
                RelayCommPort.Visibility = Visibility.Visible;
            }
            else
            {


                foreach (FrameworkElement fe in ControlGrid.Children)
                {
                    fe.Visibility = Visibility.Visible;
                }

            }

            





            // Each rate is found by item text, which Set parses back. A rate not in the list
            // leaves the selection unchanged.
            foreach (ComboBoxItem item in this.DeviceBaudRateBox.Items)
            {
                // Matching is by exact text, so the item's content must read the same as the
                // rate's ToString().
                if (item.Content.ToString() == pam.DeviceBaudRate.ToString())
                {
                    this.DeviceBaudRateBox.SelectedItem = item;
                    break;
                }
            }
            // Index 1 means RS485 and index 0 means not. Set reads the same indices back.
            if (pam.DeviceUsesRS485)
            {
                this.DeviceRS485.SelectedIndex = 1;
            }
            else
            {
                this.DeviceRS485.SelectedIndex = 0;
            }
            foreach (ComboBoxItem item in this.RelayBaudRateBox.Items)
            {
                if (item.Content.ToString() == pam.BaudRate.ToString())
                {
                    this.RelayBaudRateBox.SelectedItem = item;
                    break;
                }
            }
            // With no port stored, the first sorted port is shown.
            if (pam.PortName == null)
            {
                RelayCommPort.SelectedIndex = 0;
            }
            else
            {
                // There is no break here, so if names repeat the last match wins. If no name
                // matches, the previous selection stays.
                foreach (string port in RelayCommPort.Items)
                {
                    if (port == pam.PortName.BestName)
                    {
                        this.RelayCommPort.SelectedItem = port;
                    }
                }
            }
            // These fields are plain text boxes. Set parses them, so whatever is shown here must
            // remain parseable.
            this.MaxInputLength.Text = pam.MaxLength_input.ToString();
            this.MaxOutputLength.Text = pam.MaxLength_output.ToString();
            this.MaxTxCount.Text = pam.MaxTxCount.ToString();
            this.ExpectedResponseLength.Text = pam.ExpectedResponseLength.ToString();
            this.MaxRXCount.Text = pam.MaxRxCount.ToString();
            this.CommsTimeout.Text = pam.CommsTimeout.ToString();

            if (pam.ImmediateOutput)
            {
                this.ImmediateOutput.SelectedIndex = 1;
            }
            else
            {
                this.ImmediateOutput.SelectedIndex = 0;
            }
            if (pam.HostInitiatedComms)
            {
                this.HostInitiatedComms.SelectedIndex = 1;
            }
            else
            {
                this.HostInitiatedComms.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The values are written to pam in order. If a parse throws, the fields assigned before it
        /// stay changed. A box that is empty or not a number throws FormatException, and a value
        /// outside the target type throws OverflowException.
        /// </summary>
        public void Set(SolviVia.Communication.Protocol_PRO4_InterfaceAdapter pam)
        {
            // This throws if no rate item is selected, because SelectedItem is then null.
            pam.DeviceBaudRate = int.Parse(((ComboBoxItem)this.DeviceBaudRateBox.SelectedItem).Content.ToString());
            if (this.DeviceRS485.SelectedIndex == 1)
            {
                pam.DeviceUsesRS485 = true;
            }
            else
            {
                pam.DeviceUsesRS485 = false;
            }
            pam.BaudRate = int.Parse(((ComboBoxItem)this.RelayBaudRateBox.SelectedItem).Content.ToString());

            // If no listed port has the selected name, pam.PortName keeps its earlier value.
            for (int i = 0; i < portList.Count; i++)
            {
                if (portList[i].BestName == (string)this.RelayCommPort.SelectedItem)
                {
                    pam.PortName = portList[i];
                    break;
                }
            }

            pam.MaxLength_input = int.Parse(this.MaxInputLength.Text);
            pam.MaxLength_output = int.Parse(this.MaxOutputLength.Text);
            // The byte fields accept 0 to 255. For example, "256" throws OverflowException.
            pam.MaxTxCount = byte.Parse(this.MaxTxCount.Text);
            // The uint fields reject negative text such as "-1".
            pam.ExpectedResponseLength = uint.Parse(this.ExpectedResponseLength.Text);
            pam.MaxRxCount = byte.Parse(this.MaxRXCount.Text);

            if (this.ImmediateOutput.SelectedIndex == 1)
            {
                pam.ImmediateOutput = true;
            }
            else
            {
                pam.ImmediateOutput = false;
            }
            if (this.HostInitiatedComms.SelectedIndex == 1)
            {
                pam.HostInitiatedComms = true;
            }
            else
            {
                pam.HostInitiatedComms = false;
            }
            // The timeout is written last, so a bad timeout leaves every other field already
            // updated.
            pam.CommsTimeout = uint.Parse(this.CommsTimeout.Text);

        }


    }


}
