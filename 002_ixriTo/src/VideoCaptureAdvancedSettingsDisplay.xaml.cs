/*
 * A settings window edits a video display's deinterlacing, resizing, aspect ratio and encoder
 * choice. Attach loads the display's current values into the controls. Each click or selection
 * handler then writes its control's value straight back to the display. Encoder combo indices run
 * one above the display's encoder index, so combo entry 0 stands for index -1.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ixriTo
{
    public partial class VideoCaptureAdvancedSettingsDisplay : Window
    {
        /// <summary>
        /// Null until Attach runs, and the handlers use it unchecked.
        /// </summary>
        VideoDisplay videoDisplay = null;

        public VideoCaptureAdvancedSettingsDisplay()
        {
            InitializeComponent();
        }


        public void Attach(VideoDisplay VideoDisplay)
        {
            videoDisplay = VideoDisplay;

            Deinterlace.IsChecked = videoDisplay.Deinterlace;
            AllowResize.IsChecked = !videoDisplay.FixedSize;
            MaintainAspectRatio.IsChecked = videoDisplay.MaintainAspectRatio;

            if (videoDisplay != null)
            {
                // Encoder names are appended after any items already in the combo, which keeps the
                // one-place offset.
                foreach (String s in videoDisplay.VideoEncoders)
                {
                    Encoder.Items.Add(s);
                }
                // For example, encoder index 2 selects entry 3, and -1 selects entry 0.
                if (videoDisplay.VideoEncoderIndex > -1)
                {
                    Encoder.SelectedIndex = videoDisplay.VideoEncoderIndex + 1;
                }
                else
                {
                    Encoder.SelectedIndex = 0;
                }
                // The encoder choice is editable only for the AVI encoder type, the one that uses the chosen codec.
                if (videoDisplay.CurrentEncoder != VideoDisplay.EncoderType.AVI)
                {
                    Encoder.IsEnabled = false;
                }
                else
                {
                    Encoder.IsEnabled = true;
                }
                // With entry 0 chosen there is no encoder whose options can be shown.
                if (Encoder.SelectedIndex == 0)
                {
                    EncoderSettings.IsEnabled = false;
                }
            }
        }

        private void Deinterlace_Click(object sender, RoutedEventArgs e)
        {
            videoDisplay.Deinterlace = Deinterlace.IsChecked.Value;
        }

        private void EncoderSettings_Click(object sender, RoutedEventArgs e)
        {
            videoDisplay.ShowEncoderOptions();
        }

        private void Encoder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips work while the settings button does not exist yet.
            if (EncoderSettings != null)
            {
                if (Encoder.SelectedIndex == 0)
                {
                    EncoderSettings.IsEnabled = false;
                }
                else
                {
                    EncoderSettings.IsEnabled = true;
                }

                // Undoes the offset, so entry 3 stores 2 and entry 0 stores -1.
                videoDisplay.VideoEncoderIndex = Encoder.SelectedIndex - 1;
            }
        }

        private void AllowResize_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox means "allow resize", which is the inverse of the display's FixedSize
            // flag.
            videoDisplay.FixedSize = !AllowResize.IsChecked.Value;
        }

        private void MaintainAspectRatio_Click(object sender, RoutedEventArgs e)
        {
            videoDisplay.MaintainAspectRatio = MaintainAspectRatio.IsChecked.Value;
        }
    }
}
