#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AxVIDEOCAPXLib;
using System.Drawing;
using System.Diagnostics;
using SolviVia;

using System.Xml.Serialization;


namespace ixriTo
{
    /// <summary>
    /// The VideoDisplay class represents a display into which video can be
    /// rendered from a video source. The display performs video capture and recording.
    /// External text and bitmap graphics can be added to recorded video snapshots and
    /// video recordings.
    /// </summary>
    public partial class VideoDisplay : Window
    {
        /// <summary>
        /// Displays the active overlay index for this amount of time
        /// when the index is changed.
        /// </summary>
        private const int OverlayIndicatorPositionTime = 5;

        #region Data_Variables

        /// <summary>
        /// Encapsulates an amount of control of the video display. The video player is an instance
        /// of the AxVIDEOCAPXLib.AxVideoCap class. This class includes a great deal of the standard
        /// functionality for such as fixed window size, etc. The class is included in the project.
        /// It is an .Net wrapper around and ActiveX control. The ActiveX control is referenced in
        /// the project.
        /// </summary>
        private VideoDisplay_videocapx vid;

        /// <summary>
        /// A graphic to overlay on the video display. The idea being that the might show, for example,
        /// a control value or timing information on the update. A bitmap can be one form of this
        /// overlay.
        /// </summary>
        public Bitmap Overlay_bmp;

        /// <summary>
        /// The recording indicator that flashes while a video recording is being made.
        /// </summary>
        private VideoRecordingIndicator RecordingIndicator;

        /// <summary>
        /// The VideoDisplay window is closed.
        /// </summary>
        public bool IsClosed;

        /// <summary>
        /// Remaining count for how long to display the current overlay index when that index is changed.
        /// </summary>
        private int ShowOverlayPosition;

        /// <summary>
        /// Parameters for controlling the video display. Setting them applies
        /// each parameter to the display.
        /// </summary>
        public VideoDisplayParameters videoParameters
        {
            get { return _videoParameters; }
            set
            {
                // The new object is stored first, so each setter below writes back into it and
                // reads its own values from it. VideoEncoderIndex therefore tests the incoming
                // CurrentEncoder, even though CurrentEncoder is applied after it.
                _videoParameters = value;
                // Requires an attached video component: the Deinterlace, AudioCapture and
                // CurrentEncoder setters use vid without a null check. FixedSize also resizes the
                // display from MaintainAspectRatio, which already holds the new value.
                FixedSize = videoParameters.FixedSize;
                MaintainAspectRatio = videoParameters.MaintainAspectRatio;
                Deinterlace = videoParameters.Deinterlace;
                AudioCapture = videoParameters.AudioCapture;
                AudioDeviceIndex = videoParameters.AudioDeviceIndex;
                VideoEncoderIndex = videoParameters.VideoEncoderIndex;
                CurrentEncoder = videoParameters.CurrentEncoder;
            }
        }

        /// <summary>
        /// An array of text and it's display location to overlay into the video image clip.
        /// </summary>
        private String[] ManualOverlayText = new string[8];

        /// <summary>
        /// Contains parameters that control overlaying, including text and bitmaps.
        /// </summary>
        public ixriTo.VideoDisplay.OverlayParameters overlayParameters = new OverlayParameters();

        /// <summary>
        /// Contains parameters for controlling the video display.
        /// </summary>
        private VideoDisplayParameters _videoParameters = new VideoDisplayParameters();

        /// <summary>
        /// Index for the current manual overlay text to change when editing.
        /// </summary>
        private int _OverlayIndex = 1;

        #endregion Data_Variables

        #region Construction

        /// <summary>
        /// The constructor for the VideoDisplay instance.
        /// </summary>
        public VideoDisplay()
        {
            // Must exist before FixedSize is set below, because that setter writes
            // vid.PreviewScale and SetSize reads vid.AspectRatio.
            vid = new VideoDisplay_videocapx();  

            // So the InitializeComponent can attach the video
            // display to the Window.Child and set it's initial
            // size.
            this.InitializeComponent();

            // By default, we use fixed size. This call
            // has the side effect or setting the Window.Child
            // for the video display and initializing it's size.
            FixedSize = true;
                
            // The indicator is its own window attached to this one. It is shown here, and the
            // recording methods only start and stop it.
            RecordingIndicator = new VideoRecordingIndicator();
            RecordingIndicator.Attach(this);
            RecordingIndicator.Show();

            // Clear all the text overlays.
            for(int i = 0; i < ManualOverlayText.Length; i++)
            {
                // Empty rather than null: DoStandardOverlay skips null entries without advancing
                // its overlay index, which would shift every later overlay to another slot.
                ManualOverlayText[i] = "";
            }


        }//End - VideoDispaly




        #endregion Contruction


        #region DisplayVideo

        /// <summary>
        /// Detach and close the video display.
        /// </summary>
        public void DetachVideoWindow()
        {
            // Repeated calls do nothing. Afterwards vid is null, so members that use vid without a
            // check throw until AttachVideoDisplay runs.
            if (vid != null)
            {
                System.Diagnostics.Trace.WriteLine("Detaching video window.");
                vid.Disconnect();
                System.Diagnostics.Trace.WriteLine("Video window disconnected.");
                vid = null;
                VideoWindow.Child = null;
            }
        }//End - DetachVideoWindow

        /// <summary>
        /// This created a new video display instance. This appears to be necessary when switching
        /// between different PC video capture devices, or when reconnecting after the original
        /// device is disconnected. Otherwise, video may not be displayed or may become distorted.
        /// </summary>
        public void AttachVideoDisplay()
        {
            // The stored videoParameters are not applied to the new instance here; assigning
            // videoParameters again pushes them to it.
            vid = new VideoDisplay_videocapx();
            VideoWindow.Child = vid;
            vid.Show();
        }


        #endregion

        #region Video_Display_Size_Related

        /// <summary>
        /// This determines if the video display is FixedSize, which means it will not automatically change
        /// size. In this case actions taken to change the size of the display, for example, by resizing the
        /// containing window, will atain have the desired effect.
        /// </summary>
        public bool FixedSize
        {
            get { return videoParameters.FixedSize; }
            set
            {
                videoParameters.FixedSize = value;
                if (videoParameters.FixedSize)
                {
                    
                    // For fixed size, use a 4:3 aspect ratio and a block of
                    // 640 x 480 pixels. We set the window size for an
                    // actual 640 x 480 video and then set the size of the
                    // video display according to the window frame size.
                    vid.PreviewScale = false;
                    // The extra 6 x 64 pixels over the 640 x 480 video leave room for the frame
                    // and the controls row. SizeToContent then sizes the window from its content.
                    Width = 646;
                    Height = 544;
                    SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                    ResizeMode = System.Windows.ResizeMode.NoResize;
                    // SetSize trims to the source aspect ratio: with 4:3 the result stays 640 x
                    // 480, and with 16:9 it becomes 640 x 360.
                    SetSize(640, 480);
                }
                else
                {

                    // To allow size to change, set the changed window
                    // to manual positioning and we will position the
                    // video window within that bounding window.
                    SizeToContent = System.Windows.SizeToContent.Manual;
                    vid.PreviewScale = true;
                    ResizeMode = System.Windows.ResizeMode.CanResize;
                    // Uses the laid-out grid size, which is zero before the first layout pass;
                    // Window_SizeChanged corrects it afterwards.
                    SetSize();
                }//End - if the display can be resized
            }//End - set
        }//End - FixedSize

        /// <summary>
        /// This flag indicates if the aspect ratio should be maintained, which is mostly important if
        /// FixedSize is not true as it determines if the video will be distorted when the containing
        /// window changes size.
        /// </summary>
        public bool MaintainAspectRatio
        {
            get { return videoParameters.MaintainAspectRatio; }
            set
            {
                videoParameters.MaintainAspectRatio = value;
                
                // Before the window is shown the grid has no layout size, so resizing is left to
                // Window_SizeChanged.
                if (this.IsVisible)
                    SetSize();

            } // end set
        }

        /// <summary>
        /// This flag determines if the video image is to be treated as interlaced, which prooduces certain
        /// artifacts that are more noticable with quick moving objects.
        /// </summary>
        public bool Deinterlace
        {
            get
            {
                // The live component value wins; the stored value answers only when no component
                // is attached.
                if (vid != null)
                    return vid.Deinterlace;
                else
                    return videoParameters.Deinterlace;
            }
            set
            {
                // Set the local parameter for persistance and the 
                // video component.
                videoParameters.Deinterlace = vid.Deinterlace = value;
            } // end set
        }

        /// <summary>
        /// This fills the video display window to the size contained within the containing window.
        /// </summary>
        public bool FullScreen
        {
            get
            {
                // Requires an attached component.
                return vid.FullScreen;
            }
            set 
            {
                vid.FullScreen = value;
            }
        }

        
        /// <summary>
        /// Finish initializing the VideoDisplay upon it's being loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hosting the ActiveX control can throw COMException. vid is then null, so
                // null-checked members become no-ops while the others throw.
                VideoWindow.Child = vid;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                vid = null;
            }
        } // end Window_Loaded

        /// <summary>
        /// Resize the video window to fix our containing window via our containing <see cref="VideoDisplay"/>.
        /// </summary>
        /// <param name="w">Width of our containing video window.</param>
        /// <param name="h">Height of our containing video window.</param>
        public void SetSize(double w, double h)
        {
            // With MaintainAspectRatio the result is the largest box of the source ratio that fits
            // inside w x h. Example, ratio 4:3: 600 x 600 gives 600 x 450, and 800 x 500 gives
            // 666.7 x 500.
            double ar = vid.AspectRatio;

            if (MaintainAspectRatio)
            {
                if (w < h * ar)
                    h = w / ar;
                else
                    w = h * ar;
            }

            Console.WriteLine("VideoDisplay SetSize: " + w + " " + h + " " + ar);
            System.Diagnostics.Trace.WriteLine("VideoDisplay SetSize: " + w + " " + h + " " + ar);

            VideoWindow.Width = w;
            VideoWindow.Height = h;
        } // end SetSize(width,height)

        /// <summary>
        /// Sets our size to the containing size variables of our containing video window.
        /// </summary>
        public void SetSize()
        {
            // Uses the width of the whole grid but the height of the video row only, so the
            // controls row is excluded.
            SetSize(Grid.ActualWidth, VideoWindowGridRow.ActualHeight);
        }

        /// <summary>
        /// Control our size change if we are set to allow that. We use this to control our aspect ratio,
        /// if need be, and sync our title bar and window controls with the rest of our contents.
        /// </summary>
        /// <param name="sender">Who sent the size change.</param>
        /// <param name="e">Arguments related to the size change.</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs in fixed mode too, sizing the video to the grid rather than to 640 x 480.
            SetSize();
        }

        #endregion Video_Display_Size_Related


        #region Overlay_Methods

        /// <summary>
        /// After display the given text on the display at the given location. Reference can be found at
        /// http://support.microsoft.com/kb/200893.
        /// </summary>
        /// <param name="index">Corresponds to an instance of the overlay object, more or less its position, in the list of overlays.</param>
        /// <param name="caption"></param>
        /// <param name="x">This is the X location, within the given coordinate space of the screen buffer. An X value of 0 puts the left side of the overlay at the left side of the screen. Other values can put the text beyond the edge of the screen.</param>
        /// <param name="y">This is the Y location as above.</param>
        public void TextOverlay(int index, string caption, int x, int y)
        {
      		// With no component attached, the text is dropped silently.
      		if (vid != null)
				vid.TextOverlay(index, caption, x, y);
        } // end TextOverlay

        /// <summary>
        /// Uses the strem buffer to overlay the bitmap on the screen as a last step before
        /// sending the video to the output stream buffer. The standard video display does not
        /// suport this only our customization. This will appear underneath the video, so if
        /// the bitmap isn't mostly transparent it will block the video. See http://support.microsoft.com/kb/200893
        /// for reference and on how to color some portion of the bitmap transparent.
        /// </summary>
        /// <param name="bitmap">An bitmap to overlay on the video.</param>
        /// <param name="x">X location of the overlay.</param>
        /// <param name="y">Y location of the overlay.</param>
        /// <param name="alpha">How transparentl the image appears.</param>
        public void SetBitmapOverlay(System.Drawing.Bitmap bitmap, int x, int y, byte alpha)
        {
            // Skipped silently without a component. The bitmap must not be null.
            if( vid != null)
			    vid.BitmapOverlay((int) bitmap.GetHbitmap(), x, y, 65280, alpha);

        } // end SetBitmapOverlay

        /// <summary>
        /// Overlay the video display with the current bitmap.
        /// </summary>
        private void SetBitmapOverlay()
        {
            if( Overlay_bmp != null)
            {
                // The bottom right corner sits 10 px inside a 640 x 480 frame, so a 100 x 40
                // bitmap goes to (530, 430). Bitmap_opacity is expected in 0 to 1; 0.40 becomes
                // alpha 102.
                SetBitmapOverlay(Overlay_bmp, 
                                (630 - Overlay_bmp.Width), 
                                (470 - Overlay_bmp.Height),
                                (byte)(overlayParameters.Bitmap_opacity * 255));
            }
        } // end SetBitmapOverlay

        /// <summary>
        /// Creates a default bitmap overlay that will appear at the bottom right of the video
        /// with text related to the company at which this update system is used. This function
        /// is included temporarily for development framework illustration purposes.
        /// </summary>
        /// <param name="filename">The name of the image file that we want to load and display as an overlay.</param>
        /// <param name="opacity">How opaque, 0 (invisible) - 1 (no change), we want the overlay to appear.</param>
        public void DoStandardOverlayBitmap(String filename, double opacity)
        {
            // Prepare and load the image for
            // the overlay.
            try
            {
                // A missing or unreadable file, or an image that is not a Bitmap, is caught below.
                // The previous Overlay_bmp and opacity then stay as they were.
                Overlay_bmp = (System.Drawing.Bitmap)
                                System.Drawing.Bitmap.FromFile(filename);
            }
            catch
            {
                System.Diagnostics.Trace.WriteLine("Could not open video overlay file: " + filename);
                return;
            }

            if (Overlay_bmp != null)
            {

                overlayParameters.Bitmap_opacity = opacity;
                // The bitmap is loaded even while overlays are off; OverlayButton_Click shows it
                // when they are turned back on.
                if (overlayParameters.Global_on == true)
                    SetBitmapOverlay();
            }
        

        
        
        } // end DoStandardOverlayBitmp(s, d)

        /// <summary>
        /// This creates a default bitmap overlay that will appear at the bottom right of the video
        /// with data retlated to the company that is using this update component. This function is
        /// included temporarily for development framework illustration purposes.
        /// </summary>
        public void DoStandardOverlayBitmap()
        {
            DoStandardOverlayBitmap(overlayParameters.BitmapFileName, overlayParameters.Bitmap_opacity);
        } // end DoStandardOverlayBitmap

        /// <summary>
        /// This clears the image overlay that appears on the video display.
        /// </summary>
        public void ClearOverlayBitmap()
        {
			// Requires an attached component.
			vid.ClearBitmpOverlay();
        
        } // nend ClearOverlayBitmap()

        /// <summary>
        /// This creates the text overlays on the video diaply. The Datetime_Format parameter pre-exists in the default 
        /// configuration but can be changed, please reference the Format parameter for .NET localizable string formats.
        /// For example, g is the general format and the default string is "g". Under other locale this could become date,
        /// time, month..., etc.
        /// 
        /// Some text is overlayed on the video display.
        /// </summary>
        public void DoStandardOverlay(SolviVia.ROV rov, String externalString)
        {
            // Overlays use even indices only. The 14 written here (date, 8 manual lines, external
            // text, heading, depth, temperature, position) take 0 to 26, the same range
            // OverlayButton_Click clears.
            const int spacer = 2;
            int y = 10;
            int x = 10;
            int index = 0;
            int lineheight = 28;
            // Layout on a 480-line frame: date at y 10 and manual lines at 38 to 234. External
            // text follows at 358, then heading 386, depth 414 and temperature 442, leaving 10 px
            // below the last line.
            int count = 3;

            // When overlays are off nothing is redrawn; existing text is cleared by
            // OverlayButton_Click.
            if (overlayParameters.Global_on == false)
                return;

            String dtstr;
            string str;
            DateTime now = DateTime.Now;


            // A null Datetime_format, the default, yields the general date and time pattern.
            dtstr = now.ToString(overlayParameters.Datetime_format);
            TextOverlay(index, dtstr, x, y);
            index += spacer;

            // Manual overlay String
            for (int i = 0; i < ManualOverlayText.Length; i++)
            {
                y += lineheight;
                if (ManualOverlayText[i] != null )
                {
                    // The marker counts down once per call that draws the selected slot, so
                    // OverlayIndicatorPositionTime counts calls of this method, not seconds.
                    if (ShowOverlayPosition > 0 && i == (OverlayIndex - 1))
                    {
                        TextOverlay(index, "**" + ManualOverlayText[i], x, y);
                        ShowOverlayPosition--;
                    }
                    else
                    {
                        TextOverlay(index, ManualOverlayText[i], x, y);
                    }
                        index += spacer;
                }
            }



            // Move us to the right amount.
            y = 480 - (count * lineheight) - 10;

            // The external text sits one line above the three-line block of heading, depth and
            // temperature.
            y -= lineheight;
            TextOverlay(index, externalString, x, y);
            index += spacer;
            

     
            
            y += lineheight;
            // The heading is padded to three digits and one decimal, so 45.67 becomes "045.7".
            str = "H: " + rov.navigation.Yaw.ToString("000.0") + ' ' + '\u00B0';
            TextOverlay(index, str, x, y);
            index += spacer;

            y += lineheight;

            str = "D: " + SolviVia.Util.PhysicalUnits.Length(rov.navigation.Depth).ToString("F2") + ' ' + SolviVia.Util.PhysicalUnits.Length_Symbol;
            TextOverlay(index, str, x, y);
            index += spacer;

            y += lineheight;
            str = "Temp: " + SolviVia.Util.PhysicalUnits.Temp(rov.watertemp).ToString("F1") + ' ' + SolviVia.Util.PhysicalUnits.Temp_Symbol;
            TextOverlay(index, str, x, y);
            index += spacer;

            x = 300;
            // Position goes on the top line at x 300. When the fix is invalid this slot is not
            // rewritten, so text drawn in it earlier is not replaced here.
            if (rov.navigation.GeoPos.Valid == true)
                TextOverlay(index, "Pos: " + rov.navigation.GeoPos, x, 10);
            index += spacer;

        } // end DoStandardOverlay


        /// <summary>
        /// Create a JPEG snap shot from the current video input. This includes the instantaneous video image.
        /// </summary>
        /// <param name="fname">The file in which to store the video snapshot.</param>
        public void SnapImage(String fname)
        {
            // Requires an attached component.
            vid.SnapShot(fname);

        } // end SnapImage(...)

        #endregion Overlay_Methods

        #region RecordingMethods

        /// <summary>
        /// Accessor for the current recording file name.
        /// </summary>
        public string CurrentRecordingName { get; set; }

        /// <summary>
        /// Start recording video with the given file format.
        /// </summary>
        /// <param name="fname">The file name without an extension in which to record.</param>
        /// <returns>False when capture could not start; the name and indicator are then left unset.</returns>
        public bool StartRecording(String fname)
        {

            // Requires an attached component. The indicator start is queued on the application
            // dispatcher, so it reaches the UI thread whichever thread calls this, after this
            // method returns.
            if (!vid.StartRecording(fname))
                return false;
            CurrentRecordingName = fname;
            // Turn on the recording indicator to let users know that recording is in process. The indicator
            // is part of a separate window so we don't have to worry about sizing changes necessitating the
            // indicator might appear 'lost'.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(RecordingIndicator.Start));
            return true;
        } // end StartRecording(...)

        /// <summary>
        /// Stops the recording process, saving the recording to the currently set recording file path.
        /// </summary>
        public void StopRecording()
        {
            // The name is cleared before the component stops. The indicator stop is queued the
            // same way as its start.
            CurrentRecordingName = null;
            vid.StopRecording();
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(RecordingIndicator.Stop));


        } //end StopRecording


        #endregion RecordingMethods


        #region InputMethods

        /// <summary>
        /// Check if our window is closing and close conditions, so we do so nicely.
        /// </summary>
        /// <param name="sender">Sency of the event.</param>
        /// <param name="e">Information pertaining to the closing event - does it form properly, etc.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing this window ends the whole application. The component is disconnected and
            // released before Shutdown, and IsClosed is set only once that is done.
            Trace.WriteLine("Video display closing.");
            Trace.Indent();
            DetachVideoWindow();
            
            Trace.WriteLine("Video window detatched.");
            IsClosed = true;

            Trace.WriteLine("Shutting down current application.");
            Trace.Unindent();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Clears the current manual overlay text when escape is pressed in the video window.
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="e">Event arguements.</param>
        private void VideoWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ManualOverlayText[OverlayIndex - 1] = "";
            }
            e.Handled = false;
        }

        #endregion InputMethods

        #region Overlays

        public enum EncoderType { AVI, WMV, MP4 };

        /// <summary>
        /// Contains parameters that control display overlays including text and bitmaps.
        /// </summary>
        [SerializableAttribute()]
        [XmlRootAttribute("VideoOverlayParameters")]
        public class OverlayParameters
        {
            /// <summary>
            /// File name like BitmapFileName.
            /// </summary>
            public String CustomBitmapFileName = "";

            /// <summary>
            /// File name for our overlay bitmap.
            /// </summary>
            public System.String BitmapFileName
            {
                get
                {
                    // A null or empty custom name falls back to videoOverlay.png, a relative path
                    // resolved against the current directory when loaded.
                    if( CustomBitmapFileName == null)
                        return "videoOverlay.png";
                    else if( CustomBitmapFileName.Length == 0)
                        return "videoOverlay.png";
                    else return CustomBitmapFileName;

                }

            } // end BitmapFileName


            /// <summary>
            /// Do our overlays show.
            /// </summary>
            public Boolean Global_on = true;
            /// <summary>
            /// Which of our overlays show.
            /// </summary>
            public Boolean[] Overlay_on = new bool[13];
            /// <summary>
            /// The opacity parameter for the overlaid bitmap.
            /// </summary>
            public double Bitmap_opacity = .40;

            /// <summary>
            /// Null by default; DoStandardOverlay then uses the general pattern.
            /// </summary>
            public String Datetime_format;

            /// <summary>
            /// Overlay_on has 13 entries, all on. Its length also sets how many text slots
            /// OverlayButton_Click clears.
            /// </summary>
            public OverlayParameters()
            {
                for (int i = 0; i < Overlay_on.Length; i++)
                    Overlay_on[i] = true;

            }

        } // end OverlayParameters

        /// <summary>
        /// Contains parameters that control the video display. This class is included
        /// so that these parameters are easily serialized for upgrade persistence. The
        /// parameters in this class are only needed by the VideoDisplay class.
        /// </summary>
        [SerializableAttribute()]
        [XmlRootAttribute("VideoDisplayParameters")]
        public class VideoDisplayParameters
        {
            public VideoDisplayParameters() 
            { }

            public bool FixedSize = true;
            public bool MaintainAspectRatio = true;
            public bool Deinterlace = true;

            /// <summary>
            /// Set index >= 0 to select an audio device from the available
            /// audio devices. If set < 0, the default audio device is use.
            /// </summary>
            public int AudioDeviceIndex = -1;

            /// <summary>
            /// Set to -1 to select the default encoder associated with the encoder
            /// type (CurrentEncoder).
            /// </summary>
            public int VideoEncoderIndex = -1;
            public EncoderType CurrentEncoder = EncoderType.WMV;

            /// <summary>
            /// Should we capture audio. Audio can always be disable by setting the
            /// the audio input device above to -1.
            /// </summary>
            public bool AudioCapture = true;
        } // end VideoDisplayParameters


        #endregion Overlays

        #region textOverlay

        /// <summary>
        /// This set which text overlay is being written to. The overlays can be ascessed with the up 
        /// and down arrows.
        /// </summary>
        private int OverlayIndex
        {
            get { return _OverlayIndex; }
            set
            {
                // The valid range is 1 to the slot count (8). Other values are ignored, so Up at 1
                // and Down at 8 leave the index where it is.
                if (value > 0 && value <= ManualOverlayText.Length)
                {
                    _OverlayIndex = value;
                    UserOverlayIndex.Text = _OverlayIndex.ToString();
                }
                
            }
        }

        #endregion textOverlay

        #region EventStuff

        /// <summary>
        /// This is called when there is some action with the TextOverlay box.
        /// Need to think about what can and can not be typed into the box or
        /// what we should call this edit box.
        /// </summary>
        /// <param name="sender">The originator of the event.</param>
        /// <param name="e">Event arguements.</param>
        private void TextOverlayBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return commits the box text to the selected slot; the overlay shows it on the
                // next DoStandardOverlay call.
                ManualOverlayText[OverlayIndex - 1] = TextOverlayBox.Text;
            }

            if (e.Key == Key.Escape)
            {
                // Shift+Escape clears every slot. Plain Escape clears only the selected one, which
                // the line below does in both cases.
                if (Keyboard.IsKeyDown(Key.RightShift) ||
                    Keyboard.IsKeyDown(Key.LeftShift))
                {
                    for(int i = 0; i < ManualOverlayText.Length; i++)
                        ManualOverlayText[i] = "";
                    TextOverlayBox.Text = "";
                }
                ManualOverlayText[OverlayIndex - 1] = TextOverlayBox.Text = "";
            }

        } // end TextOverlayBox_KeyDown

        /// <summary>
        /// Okay this changes the overlay too soon, that is there is the chance
        /// that the textbox hasn't been updated to reflect the prior box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextOverlayBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handled in PreviewKeyDown, before the TextBox sees the key. The order matters: save
            // the box to the old slot, move, then load the new slot. At either end the index does
            // not move, so the same slot is saved and reloaded.
            if (e.Key == Key.Up)
            {
                ManualOverlayText[OverlayIndex - 1] = TextOverlayBox.Text;
                OverlayIndex--;
                TextOverlayBox.Text = ManualOverlayText[OverlayIndex - 1];
                ShowOverlayPosition = OverlayIndicatorPositionTime;
            }
            
            if (e.Key == Key.Down)
            {
                ManualOverlayText[OverlayIndex - 1] = TextOverlayBox.Text;
                OverlayIndex++;
                TextOverlayBox.Text = ManualOverlayText[OverlayIndex - 1];
                ShowOverlayPosition = OverlayIndicatorPositionTime;
            }

        } // end TextOverlayBox_PreviewKeyDown

        /// <summary>
        /// OverlayButton is the user interface switch to globaly turn overlays on/off.
        /// It is ties to the bitmap and text overlay flags.
        /// </summary>
        /// <param name="sender">Object initializing the event.</param>
        /// <param name="e">Event Arguments.</param>
        private void OverlayButton_Click(object sender, RoutedEventArgs e)
        {
            overlayParameters.Global_on = !overlayParameters.Global_on;

            // Turning overlays off requires an attached component. Turning them on restores only
            // the bitmap; text returns on the next DoStandardOverlay call.
            if (overlayParameters.Global_on == false)
            {
                vid.ClearBitmpOverlay();
                // (13 + 1) * 2 = 28, so even indices 0 to 26 are cleared: the 14 text slots
                // DoStandardOverlay uses.
                for (int i = 0; i < (overlayParameters.Overlay_on.Length + 1) * 2; i+= 2)
                    vid.ClearTextOverlay(i);
            }
            else
                SetBitmapOverlay();
        }

        /// <summary>
        /// Clears the manual overlay string
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserOverlayIndex_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A double-click clears all slots. The text box keeps its text, so Return would commit
            // it again.
            if (e.ClickCount >= 2)
            {
                for (int i = 0; i < ManualOverlayText.Length; i++)
                    ManualOverlayText[i] = "";
            }
        }

        #endregion EventStuff

        #region Audio

        public void ShowDeviceDialog()
        {
            if (vid != null)
            {
                var onTop = Topmost;
                Topmost = true;
                vid.ShowProcAmp();
                Topmost = onTop;

            }
        }

        public void ShowEncoderOptions() 
        {
            if (vid != null)
            {
                var onTop = Topmost;
                Topmost = true;
                vid.ShowEncoderOptions();
                Topmost = onTop;

            }
        }

        public List<string> VideoEncoders
        {
            get
            {
                if (vid == null)
                {
                    return null;
                }
                return vid.VideoEncoders;
            }
        }

        /// <summary>
        /// Use -1 to set the default device for IVideoCaptureFilter.
        /// </summary>
        public int VideoEncoderIndex
        {
            // MP4 reads the MP4 codec index; AVI and WMV both read the AVI one.
            get
            {
                if (vid == null) 
                {
                    return -1;
                }
                else if (CurrentEncoder == EncoderType.MP4)
                    return vid.mp4_video_codex;
                else
                    return vid.AVI_video_codex;
            
            }
            set
            {
                // Always stored, but pushed to the component only when the encoder is AVI.
                videoParameters.VideoEncoderIndex = value;
                if (vid != null)
                {
                    if (CurrentEncoder == EncoderType.AVI)
                    {
                        vid.AVI_video_codex = value;
                        
                    }
                }
                        
            }
        }

        /// <summary>
        /// Get or set the current encoder to use AVI, WMV or MP4.
        /// </summary>
        public EncoderType CurrentEncoder
        {
            get { return videoParameters.CurrentEncoder; }
            set
            {
                videoParameters.CurrentEncoder = value;
                // Requires an attached component. The encoder set here decides which codec
                // VideoEncoderIndex reads.
                switch (videoParameters.CurrentEncoder)
                {
                    case EncoderType.AVI: vid.EncoderSet_AVI(); break;
                    case EncoderType.MP4: vid.EncoderSet_MP4(); break;
                    case EncoderType.WMV: vid.EncoderSet_WMV(); break;
                }
            }
        }

        /// <summary>
        /// Read only attribute indicating if the WMV format is available for use.
        /// </summary>
        public bool Allow_WMV { get { return true; } }

        /// <summary>
        /// Read only attribute indicating if the AVI format is available for use.
        /// </summary>
        public bool Allow_AVI { get { return true; } }

        /// <summary>
        /// Read only attribute indicating if user defined codecs for the AVI format is available for use.
        /// </summary>
        public bool Allow_AVI_UserSpecifiedCodec { get { return true; } }

        /// <summary>
        /// Read only attribute indicating if the MP4 format is available for use.
        /// </summary>
        public bool Allow_MP4 {
            get
            {
                if (vid == null) 
                {
                    return false;
                }
                // MP4 counts as available only when some encoder name contains "3ivx", compared
                // case-sensitively.
                foreach (var encodeName in vid.VideoEncoders)
                {
                    if (encodeName.Contains("3ivx"))
                        return true;
                }
                return false;
            }
        }

        public bool VideoSignalPresent
        {
            // Requires an attached component.
            get { return vid.VideoSignalPresent; }
        }

        /// <summary>
        /// Toggle if capturing audio is on or off. If set to -1 for the audio device index
        /// no audio could ever be captured, as no device is available.
        /// </summary>
        public bool AudioCapture
        {
            // Reads the component, not the stored value. The getter and the setter both require an
            // attached component.
            get { return vid.CaptureAudio; }
            set
            {
                videoParameters.AudioCapture = value;
                vid.CaptureAudio = videoParameters.AudioCapture;

                // Update the GUI to show if audio is captured or not (muted, etc.)
                // in the audio capture 
                if (vid.CaptureAudio)
                    AudioCaptureButtonImage.Source = (BitmapImage)FindResource("AudioOn");
                else
                    AudioCaptureButtonImage.Source = (BitmapImage)FindResource("AudioOff");
            }
        }//End - Audio_Mux

        /// <summary>
        /// Get a list of the local audio devices. Normally, a future call will be made to set the device from this collection to change the device used for an audio
        /// capture.
        /// </summary>
        public List<string> AudioDevices
        {
            get 
            {
                if (vid != null) return vid.AudioDevices;
                return null;
            }
        }

        /// <summary>
        /// To set the active audio input device, set this property to the
        /// index within AudioDevices for the desired input device.
        /// </summary>
        public int AudioDeviceIndex
        {
            get
            {
                if (vid != null) return vid.AudioDeviceIndex;
                return -1;
            }
            set
            {
                videoParameters.AudioDeviceIndex = value;
                if (vid != null)
                {
                    // If we are out of range, use the default input
                    // device.
                    if (videoParameters.AudioDeviceIndex < vid.AudioDevices.Count)
                        vid.AudioDeviceIndex = videoParameters.AudioDeviceIndex;
                    else
                    {
                        MessageBox.Show("Could not use selected audio device, reverting to default device.", "Audio Error");
                        vid.AudioDeviceIndex = -1;
                    }

                }

            }
        }//End - Read_Audio_Device
        
        /// <summary>
        /// Read the current audio level being sent to the computer's audio device.
        /// </summary>
        public int AudioLevel
        {
            get 
            { 
                return vid.AudioLevel; 
            }
        }

        /// <summary>
        /// This button toggles audio capture on or off.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AudioButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles from the component's live state; the setter also swaps the button image.
            AudioCapture = !AudioCapture;
        }


        #endregion Audio

    } // end class VideoDisplay
} // end namespace
