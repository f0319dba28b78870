using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

using System.Collections.Generic;
using System.Windows.Threading;


using SolviVia.Communication;

namespace ixriTo {
    /// <summary>
    /// Interaction logic for DataImportChannelSetting.xaml
    /// </summary> 
    public partial class DataImportChannelSetting : UserControl {

        /// <summary>
        /// Backs Detail; false means collapsed at HeightClosed.
        /// </summary>
        private bool detailState;

        /// <summary>
        /// Collapsed height equals the 40-unit header row in the XAML, so only status, port name
        /// and function stay visible.
        /// </summary>
        private double HeightClosed = 40;
        private double HeightFull = 200;
        /// <summary>
        /// This file only ever sets this to true; once set, Function_SelectionChanged no longer
        /// tries to open the port.
        /// </summary>
        private bool _BadStream;

        public Input_Data_Stream_Base inputStream;
        private InputDataStreamDictionary InputStreamDictionary;

        DispatcherTimer UpdateTimer;

        private string _simpleName;


        public DataImportChannelSetting() {
            InitializeComponent();

            this.Height = HeightClosed;
            detailState = false;
            SetShowDetailButton();

            
            // Index 0 of FunctionBox is the "none" function for IsAvailable, DisplayStatus and
            // Function_SelectionChanged: the XAML holds it as "Unused", the function of a fresh
            // Input_Data_Stream_Base, and InputDataStreamTypes.functions follow it. It starts
            // selected, so DisplayStatus finds the channel available before Init gives it a stream.
            foreach (string str in InputDataStreamTypes.functions) {

                ComboBoxItem comboBoxItem = new ComboBoxItem();
                
                comboBoxItem.Content = str;
                FunctionBox.Items.Add(comboBoxItem);
            }
            FunctionBox.SelectedIndex = 0;

            DisplayStatus();

            UpdateTimer = new DispatcherTimer();
            // A one-second poll with the two-second threshold in DisplayStatus means amber shows
            // two to three seconds after the last received data.
            UpdateTimer.Interval = new TimeSpan(0, 0, 1);
            UpdateTimer.Tick += new EventHandler(UpdateTimer_Tick);
            UpdateTimer.Start();
        }


        /// <summary>
        /// Sets a colour only when the channel is not available; when available, the indicator
        /// keeps whatever was last assigned.
        /// </summary>
        private void DisplayStatus() {

            if (!IsAvailable) {

                if (!BadStream) {
                    // For example, 3 s since the last data gives amber and 1.5 s gives green.
                    if ((DateTime.Now - inputStream.LastRxTime).TotalSeconds > 2) {
                        StatusIndicator.Background = Brushes.DarkGoldenrod; //Drop Packets.
                        return;
                    }

                    StatusIndicator.Background = Brushes.Green; //In Use Receiving Data.
                    return;
                }
                else if (FunctionBox.SelectedIndex == 0) {
                    StatusIndicator.Background = Brushes.DarkGray; //Available Receiving No Data.
                    return;
                }
                else {
                    StatusIndicator.Background = Brushes.Red; //In Use, Receiving No Data.
                    return;
                }
            }
        }

        void UpdateTimer_Tick(object sender, EventArgs e) {
            DisplayStatus();

        }

        // Initializes this channel with pertinent data.
        public void Init(CommPortName name, InputDataStreamDictionary _InputStreamDictionary) {
            InputStreamDictionary = _InputStreamDictionary;

            // Reuses the stream already registered under this port's simple name, so the control
            // shows and edits that stream rather than a fresh one.
            if (InputStreamDictionary.Keys.ToList().Contains(name.SimpleName)) {
                inputStream = InputStreamDictionary[name.SimpleName];
                StatusIndicator.Background = Brushes.Green;
            }

            // The PortName setter below writes into inputStream.PortName, so a stream must exist
            // before it runs.
            if (inputStream == null) {
                inputStream = new Input_Data_Stream_Base();
                inputStream.PortName = name;
            }

            // These setters select items by matching; a value with no match leaves the current
            // selection unchanged.
            Designator = inputStream.Designation;
            DataStreamType = inputStream.Type;
            this.BaudRate = inputStream.BaudRate;

            this.PortName = name;
            // Set last because selecting an item raises Function_SelectionChanged, which reads the
            // baud rate and port name set above. If the index does not change, no event is raised.
            this.Function = inputStream.Function;

        }

        // Sets the simpleName as stored in preferences and updates appropriate label.
        public CommPortName PortName {
            set {
                CommPortNameLabel.Content = value.BestName;
                _simpleName = value.SimpleName;
                CommPortSimpleNameLabel.Content = _simpleName;
                inputStream.PortName.SimpleName = _simpleName;
            }
        }

        // Gets and sets designator
        public string Designator {
            get {
                return DesignatorName.Text;
            }
            set {
                DesignatorName.Text = value;
            }
        }

        // Gets availability (for listing in setup)
        public bool IsAvailable {
            get {
                // Available means function index 0 and a port that has not failed to open.
                return !BadStream && (FunctionBox.SelectedIndex == 0);
            }
        }

        // Gets the function as stored in preferences and updates comboBox.
        public string Function {

            set {
                // Exact, case-sensitive comparison with the item text.
                for (int i = 0; i < FunctionBox.Items.Count; i++) {
                    if (((ComboBoxItem)FunctionBox.Items[i]).Content.ToString() == value) {
                        FunctionBox.SelectedIndex = i;
                        break;
                    }
                } 
            }
        }

        // Gets the baud rate as stored in preferences and updates ComboBox.
        public int BaudRate {
            set {
                // BaudRateBox items must line up with CommPort.StandardBaudRate, because the array
                // index found here becomes SelectedIndex and is read back as an array index in
                // Function_SelectionChanged.
                for (int i = 0; i < CommPort.StandardBaudRate.Length; i++) {
                    if (CommPort.StandardBaudRate[i] == value) {
                        BaudRateBox.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        // Gets the type as stored in preferences and updates ComboBox.
        public string DataStreamType {
            set {
                for (int i = 0; i < TypeBox.Items.Count; i++) {
                    if (((ComboBoxItem)TypeBox.Items[i]).Content.ToString() == value) {
                        TypeBox.SelectedIndex = i;
                        break;
                    }
                }
            }
        }


        #region show / hide detail
        // Determines the two states of this control (detail, no_detail).
        private bool Detail {
            get {
                return detailState;
            }
            set {

                detailState = value;

                DoubleAnimation animation = new DoubleAnimation();
                
                if (detailState) {
                    animation.To = HeightFull;
                }
                else {
                    animation.To = HeightClosed;
                }
                // BeginAnimation on HeightProperty takes over from the Height assigned in the
                // constructor.
                animation.Duration = TimeSpan.FromMilliseconds(200);
                // Once the height change finishes, dl_Completed brings the whole control into
                // view.
                animation.Completed += new EventHandler(dl_Completed);
                this.BeginAnimation(HeightProperty, animation);

                // Runs after detailState is assigned because it reads Detail to choose the icon.
                SetShowDetailButton();
            }
        }

        //Changes the collapse/expand bitmap and causes a height adjustment for the detail state
        private void SetShowDetailButton() {

            // The constructor calls this while Detail is false, so Parent is only read once
            // expanded. At that point the control must sit directly in a Panel.
            if (Detail) {
                DetailsButtonImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("IconUp");
                ((Panel)Parent).BringIntoView();
            }
            else {
                DetailsButtonImage.Source = (System.Windows.Media.Imaging.BitmapImage)FindResource("IconDown");
            }
        }

        public bool BadStream {
            get {
                return _BadStream;
            }

            set {
                _BadStream = value;
                // If bad stream, its harmles, but can't be useful, mark as in use , but bad.

                if (_BadStream) {
                    StatusIndicator.Background = Brushes.Red;
                }
            }
        }
        #endregion

        private void dl_Completed(object sender, EventArgs e) {
            this.BringIntoView();
        }

        private void DetailsButton_Click(object sender, RoutedEventArgs e) {
            Detail = !Detail;
        }

        private void UserControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Detail = !Detail;
        }
        
        private void Function_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            int function = FunctionBox.SelectedIndex;

            // Closes the open port before the function changes so it can be reopened with the new
            // settings.
            if ((inputStream != null) && (inputStream.port.IsOpen)) {
                inputStream.Close();
            }

            if (function == 0) { // In NONE state.

                if (BadStream) {
                    FunctionLabel.Content = "Could Not Open Port";
                    StatusIndicator.Background = Brushes.Red;
                }
                else {
                    FunctionLabel.Content = "Available";
                    StatusIndicator.Background = null;
                }

                if (inputStream != null) {
                    // Going back to "none" removes the port from the shared dictionary so it no
                    // longer counts as used.
                    InputStreamDictionary.Remove(inputStream.PortName.SimpleName);
                }
            }
            else {
                // BaudRateBox is read below, so setup is skipped while it is null.
                if (BaudRateBox != null) {

                    string functionStringValue = ((ComboBoxItem)FunctionBox.Items[function]).Content.ToString();
                    FunctionLabel.Content = functionStringValue;

                    // Init it.
                    if (inputStream != null) {

                        if (inputStream.Function != functionStringValue) {

                            // Has function changed, and the instance type needs to be a different type Input_Data_Stream_X.
                            
                            inputStream = new Input_Data_Stream_NMEA0183_Device_PositioningSystem(inputStream);
                            inputStream.port.ReceivedData += port_ReceivedData;

                            // Does the InputStreamDictionary already contain this serial port?  If yes, then remove it so we can replace it.
                            if (InputStreamDictionary.ContainsKey(inputStream.PortName.SimpleName)) {
                                InputStreamDictionary.Remove(inputStream.PortName.SimpleName);
                            }
                            InputStreamDictionary.Add(inputStream.PortName.SimpleName, inputStream);


                            // Relink any new input stream with any devices or flowcharts that need it.
                            Cockpit.LinkInputStreams();
                        }
                        else {
                            // We changed selection but have the same function. Still, make sure we know this serial port is now used add back to dictionary.
                            if (!InputStreamDictionary.ContainsKey(inputStream.PortName.SimpleName))
                                InputStreamDictionary.Add(inputStream.PortName.SimpleName, inputStream);
                        }

                        inputStream.Function = functionStringValue;
                        // Needs a baud selection whose index lies within StandardBaudRate.
                        inputStream.BaudRate = CommPort.StandardBaudRate[BaudRateBox.SelectedIndex];


                        // A port marked bad is not opened again here. A failed open marks it bad,
                        // which also makes IsAvailable false.
                        if (!BadStream && inputStream.Open()) {
                            StatusIndicator.Background = Brushes.Green; //In Use.
                        }
                        else {
                            BadStream = true;
                            FunctionLabel.Content = "Could Not Open Port";
                            StatusIndicator.Background = Brushes.Red; //Problem with setup
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text is kept only while the display is visible.
        /// </summary>
        void AppendText(string str) {

            if (RawDisplay.IsVisible) {
                // Past 500 characters the box is cleared, not trimmed, so it holds about 500
                // characters plus one chunk.
                if (RawDisplay.Text.Length > 500) { 
                    RawDisplay.Clear();
                }

                RawDisplay.AppendText(str);
                invokes++;
                // Scrolls on every 51st append, then resets the count.
                if (invokes > 50) {
                    RawDisplay.ScrollToEnd();
                    invokes = 0;
                }
            }
        }

        int invokes = 0;

        void port_ReceivedData(object sender, CommPort.DataReceivedArgs dataArg) {

            // Output to RawDisplay.
            string s = System.Text.ASCIIEncoding.ASCII.GetString(dataArg.buffer);
            // Bytes above 127 decode as '?'. BeginInvoke hands the text to the dispatcher thread
            // without waiting for it.
            Application.Current.Dispatcher.BeginInvoke(new Action<string>(AppendText), s);
        }

        private void BaudRateBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Update Input_Stream
            if (inputStream != null) {
                // Parses the displayed item text, so items must be plain integers.
                inputStream.BaudRate = int.Parse(((ComboBoxItem)BaudRateBox.SelectedItem).Content.ToString());
            }
        }

        private void DesignatorName_TextChanged(object sender, TextChangedEventArgs e) {
            // Update Input_Stream
            if (inputStream != null) {
                inputStream.Designation = Designator;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) {
            // Stopped so the dispatcher no longer holds the control; Loaded starts it again.
            UpdateTimer.Stop();
            if (inputStream != null) {
                // Detaches so the port stops calling into a control that is no longer shown.
                inputStream.port.ReceivedData -= port_ReceivedData;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            UpdateTimer.Start();
            if (inputStream != null) {
                // Removing first leaves exactly one subscription after repeated Loaded events;
                // removing an absent handler does nothing.
                inputStream.port.ReceivedData -= port_ReceivedData;
                inputStream.port.ReceivedData += port_ReceivedData;
            }
        }

    }
}
