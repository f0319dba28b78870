/*
 * Settings panel that binds to a VideoDisplay through Attach. Attach fills the audio device list,
 * hides the MP4 choice when Allow_MP4 is false and checks the radio button matching
 * CurrentEncoder. After that, selection and Checked events write the user's choices back to the
 * same VideoDisplay. Update is meant to be called repeatedly and shows a short running average of
 * AudioLevel, so Attach must run before the first Update.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace ixriTo
{
    /// <summary>
    /// Interaction logic for VideoCaptureSettingsDisplay.xaml
    /// </summary>
    public partial class VideoCaptureSettingsDisplay : UserControl
    {
        /// <summary>
        /// Set only by Attach; the handlers that check it for null do nothing until then.
        /// </summary>
        VideoDisplay videoDisplay;

        /// <summary>
        /// Holds at most five recent level samples; the constructor argument sets Capacity, which
        /// Update uses as the window size.
        /// </summary>
        List<double> level = new List<double>(5);

        public VideoCaptureSettingsDisplay()
        {

            InitializeComponent();
        }

        void DeviceSettings_Click(object sender, RoutedEventArgs e)
        {
            if (videoDisplay != null)
                videoDisplay.ShowDeviceDialog();
        }

        public void Attach(VideoDisplay MainVideoDisplay)
        {
            videoDisplay = MainVideoDisplay;

            foreach (var item in videoDisplay.AudioDevices)
            {
                AudioDevices.Items.Add(item);
                Console.WriteLine(item);
            }
            // The list position is the device index plus one, so device index -1 selects position
            // 0; AudioDevices_SelectionChanged subtracts the one again.
            AudioDevices.SelectedIndex = 1 + videoDisplay.AudioDeviceIndex;

            if (!MainVideoDisplay.Allow_MP4)
            {
                MP4Select.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Setting IsChecked raises the matching Checked handler, which writes the same encoder
            // back to videoDisplay.
            switch (videoDisplay.CurrentEncoder)
            {
                case VideoDisplay.EncoderType.WMV:
                    WMVSelect.IsChecked = true;
                    break;
                case VideoDisplay.EncoderType.AVI:
                    AVISelect.IsChecked = true;
                    break;
                case VideoDisplay.EncoderType.MP4:
                    MP4Select.IsChecked = true;
                    break;
                default:
                    break;
            }
        }



        void AdvancedSettings_Click(object sender, RoutedEventArgs e)
        {
            VideoCaptureAdvancedSettingsDisplay VideoCaptureAdvancedSettingsDisplay = new VideoCaptureAdvancedSettingsDisplay();
            VideoCaptureAdvancedSettingsDisplay.Attach(videoDisplay);
            VideoCaptureAdvancedSettingsDisplay.Topmost = true;
            VideoCaptureAdvancedSettingsDisplay.Owner = System.Windows.Window.GetWindow(this);
            VideoCaptureAdvancedSettingsDisplay.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            VideoCaptureAdvancedSettingsDisplay.ShowDialog();
        }









        private void MP4Select_Checked(object sender, RoutedEventArgs e)
        {
            videoDisplay.CurrentEncoder = VideoDisplay.EncoderType.MP4;
        }

        private void AVISelect_Checked(object sender, RoutedEventArgs e)
        {
            videoDisplay.CurrentEncoder = VideoDisplay.EncoderType.AVI;
        }

        private void WMVSelect_Checked(object sender, RoutedEventArgs e)
        {
            videoDisplay.CurrentEncoder = VideoDisplay.EncoderType.WMV;
        }

        public void Update()
        {

            // Sliding average: with samples 10, 20, 30, 40 and 50 the bar shows 30; the next
            // sample, 60, drops the 10 and the bar shows 40.
            if (level.Count == level.Capacity)
                level.RemoveAt(0);
            level.Add(videoDisplay.AudioLevel);

            AudioLevel.Value = level.Average();
        }

        private void AudioDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (videoDisplay != null)
                videoDisplay.AudioDeviceIndex = AudioDevices.SelectedIndex - 1;
        }
    } // end of class VideoCaptureSettingsDisplay
} // end of namespace ixriTo
