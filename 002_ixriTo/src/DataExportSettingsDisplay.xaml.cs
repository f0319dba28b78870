/*
 * Lets the user choose which serial ports receive output streams and applies one shared set of
 * settings to all of them: baud rate, minimum delay, and the DPT, HDG, PVRND and MTW send flags.
 * Init stores the caller's stream dictionary and the ROV, then copies the first stream's settings
 * into the controls. The Loaded handler lists the machine's ports as checkboxes. Checking a box
 * creates, opens and starts a stream from the current control values and adds it to the
 * dictionary; unchecking stops, closes and removes it. Changing a setting control afterwards
 * rewrites that setting on every stream already in the dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SolviVia.Communication;

namespace ixriTo
{
    public partial class DataExportSettingsDisplay : UserControl
    {
        /// <summary>
        /// Owned by the caller and changed in place here; keys are the string form of a port
        /// checkbox's content, the same key cb_Unchecked uses to find the stream again.
        /// </summary>
        private OutputDataStreamDictionary OutputStreams;
        /// <summary>
        /// Passed to every new stream through SetROV before it is opened.
        /// </summary>
        private SolviVia.ROV rov;

        public DataExportSettingsDisplay()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before the port checkboxes can be toggled, since cb_Checked and the Send
        /// handlers use OutputStreams directly.
        /// </summary>
        public void Init(OutputDataStreamDictionary _OutputStreams, SolviVia.ROV ROV)
        {
            // Assigned before any control is changed below, so selection-changed handlers raised
            // by these assignments already see the collection and push the values to the streams.
            OutputStreams = _OutputStreams;
            rov = ROV;

            // With no streams, the controls keep their XAML defaults.
            if (OutputStreams.Count > 0)
            {
                // The first stream stands in for all of them, because edits made through this
                // control always write the same value to every stream.
                Output_Data_Stream_NMEA0183 firstStream = (Output_Data_Stream_NMEA0183)OutputStreams.ElementAt(0).Value;

                // If the stream's rate is not in the standard list, the loop ends without a match
                // and the box keeps its current selection.
                for (int i = 0; i < CommPort.StandardBaudRate.Length; i++)
                {
                    if (CommPort.StandardBaudRate[i] == firstStream.BaudRate)
                    {
                        BaudRateBox.SelectedIndex = i;
                        break;
                    }
                }

                // The index mapping mirrors the MinDelay property below; for example, a delay of
                // 200 selects index 1, and reading MinDelay back gives 200 again.
                if (firstStream.MinDelay == 100d)
                {
                    MaxRateBox.SelectedIndex = 0;
                }
                else if (firstStream.MinDelay == 200d)
                {
                    MaxRateBox.SelectedIndex = 1;
                }
                else if (firstStream.MinDelay == 1000d)
                {
                    MaxRateBox.SelectedIndex = 2;
                }
                else if (firstStream.MinDelay == 2000d)
                {
                    MaxRateBox.SelectedIndex = 3;
                }
                else
                {
                    // Any other delay, such as 500, shows index 2. A stream added later through
                    // cb_Checked would then get 1000, not 500.
                    MaxRateBox.SelectedIndex = 2;
                }

                // Flags are only ever set to true here; a false flag leaves the checkbox in
                // whatever state the XAML gave it.
                if (firstStream.SendDPT)
                {
                    SendDPT.IsChecked = true;
                }
                if (firstStream.SendHDG)
                {
                    SendHDG.IsChecked = true;
                }
                if (firstStream.SendPVRND)
                {
                    SendPVRND.IsChecked = true;
                }
                if (firstStream.SendMTW)
                {
                    SendMTW.IsChecked = true;
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Port enumeration can be slow, so it runs only when the control is actually shown,
            // under a wait cursor.
            if (IsVisible)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                PopulateCommPorts();
                Mouse.OverrideCursor = null;
            }
        }

        private void PopulateCommPorts()
        {
            // Cleared first so that a repeated Loaded event rebuilds the list instead of
            // duplicating it.
            CommPortList.Children.Clear();

            List<CommPortName> ports = CommPort.EnumeratePorts(false);
            IEnumerable<CommPortName> sortedPorts = ports.OrderBy(port => port.PortNumber);
            List<string> portNames = new List<string>();

            foreach (CommPortName port in sortedPorts)
            {
                CheckBox cb = new CheckBox();
                portNames.Add(port.BestName);

                if (OutputStreams != null)
                {
                    // A port that already has a stream starts checked. Other ports that fail
                    // CommPort.Check are shown in red.
                    if (OutputStreams.Keys.Contains(port.BestName))
                    {
                        cb.IsChecked = true;
                    }
                    else if (!CommPort.Check(port.SimpleName))
                    {
                        cb.Foreground = Brushes.Red;
                    }
                }
                else if (!CommPort.Check(port.SimpleName))
                {
                    cb.Foreground = Brushes.Red;
                }

                // Handlers are attached only after IsChecked is set, so pre-checking a box for an
                // existing stream does not run cb_Checked and open a second stream.
                cb.Unchecked += new RoutedEventHandler(cb_Unchecked);
                cb.Checked += new RoutedEventHandler(cb_Checked);
                cb.Content = port;
                CommPortList.Children.Add(cb);
            }

            // Without a dictionary there are no streams to show for ports missing from the
            // enumeration.
            if (OutputStreams == null)
            {
                return;
            }

            // A stream whose port is no longer listed still gets a checked, dark-gray box, so the
            // user can uncheck it to stop and close that stream.
            foreach (string key in OutputStreams.Keys)
            {
                if (!portNames.Contains(OutputStreams[key].PortName.BestName))
                {
                    CheckBox missingPort = new CheckBox();
                    missingPort.Foreground = Brushes.DarkGray;
                    missingPort.Content = OutputStreams[key].PortName;
                    // Set before the handlers are attached, for the same reason as the listed
                    // ports.
                    missingPort.IsChecked = true;
                    missingPort.Unchecked += new RoutedEventHandler(cb_Unchecked);
                    missingPort.Checked += new RoutedEventHandler(cb_Checked);
                    CommPortList.Children.Add(missingPort);
                }
            }
        }

        /// <summary>
        /// Settings are read from the controls at the moment of checking, so each new stream
        /// matches what the other streams were last set to.
        /// </summary>
        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            Output_Data_Stream_NMEA0183 stream = new Output_Data_Stream_NMEA0183();
            stream.BaudRate = BaudRate;
            stream.MinDelay = MinDelay;
            stream.PortName = (CommPortName)cb.Content;
            stream.SendDPT = SendDPT.IsChecked.Value;
            stream.SendHDG = SendHDG.IsChecked.Value;
            stream.SendPVRND = SendPVRND.IsChecked.Value;
            stream.SendMTW = SendMTW.IsChecked.Value;
            stream.SetROV(rov);
            // Opened and started before it is added; the dictionary therefore only receives
            // streams that got past Open and Start.
            stream.Open();
            stream.Start();
            OutputStreams.Add(cb.Content.ToString(), stream);
        }

        private void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            // Stop, Close and Remove all look up the same key. If the box has no stream, the
            // KeyNotFoundException from the first lookup is swallowed and nothing changes.
            CheckBox cb = (CheckBox)sender;
            try
            {
                OutputStreams[cb.Content.ToString()].Stop();
                OutputStreams[cb.Content.ToString()].Close();
                OutputStreams.Remove(cb.Content.ToString());
            }
            catch (KeyNotFoundException)
            {
            }
        }

        private int BaudRate
        {
            get
            {
                // Needs a selected ComboBoxItem whose content parses as an integer, such as
                // "9600"; otherwise the parse or cast throws.
                return int.Parse(((ComboBoxItem)BaudRateBox.SelectedItem).Content.ToString());
            }
        }

        private double MinDelay
        {
            get
            {
                double delay = 1000d;
                // Indexes 0 to 3 map to 100, 200, 1000 and 2000. No selection (-1) or any other
                // index falls back to 1000.
                switch (MaxRateBox.SelectedIndex)
                {
                    case 0:
                        delay = 100d;
                        break;
                    case 1:
                        delay = 200d;
                        break;
                    case 2:
                        delay = 1000d;
                        break;
                    case 3:
                        delay = 2000d;
                        break;
                }
                return delay;
            }
        }

        private void BaudRateBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early when the event arrives before Init has supplied the dictionary.
            if (OutputStreams == null)
            {
                return;
            }
            foreach (Output_Data_Stream_Base stream in OutputStreams.Values)
            {
                stream.BaudRate = BaudRate;
            }
        }

        private void MaxRateBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OutputStreams == null)
            {
                return;
            }
            foreach (Output_Data_Stream_Base stream in OutputStreams.Values)
            {
                stream.MinDelay = MinDelay;
            }
        }

        private void SendDPT_Checked(object sender, RoutedEventArgs e)
        {
            // Each Send handler writes one flag to every stream already in the dictionary; new
            // streams take the flag from the checkbox in cb_Checked.
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendDPT = true;
            }
        }

        private void SendDPT_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendDPT = false;
            }
        }

        private void SendHDG_Checked(object sender, RoutedEventArgs e)
        {
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendHDG = true;
            }
        }

        private void SendHDG_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendHDG = false;
            }
        }

        private void SendPNAV_Checked(object sender, RoutedEventArgs e)
        {
            // These handlers toggle the SendPVRND flag.
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendPVRND = true;
            }
        }

        private void SendPNAV_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendPVRND = false;
            }
        }

        private void SendMTW_Checked(object sender, RoutedEventArgs e)
        {
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendMTW = true;
            }
        }

        private void SendMTW_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (Output_Data_Stream_NMEA0183 stream in OutputStreams.Values)
            {
                stream.SendMTW = false;
            }
        }
    }
}
