/*
 * Windows Forms control that wraps an ActiveX video capture control. On construction it chooses a
 * capture device and MP4 codec indices, and afterwards it exposes preview, recording, overlay,
 * encoder and audio settings as thin members over that control. Construction stops early when the
 * component fails to load, when the static DoNotAttachVideo is set, or when no video device
 * exists; the last case sets the static NoVideoDevices, which AudioDeviceIndex reads before
 * reconnecting. The codec indices found at construction feed EncoderSet_MP4, while EncoderSet_AVI
 * uses the index last stored through AVI_video_codex. ExternalApplication is a separate
 * XML-serializable record of a program, with its running process kept out of serialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using WindowsMicrophoneMuteLibrary;

namespace ixriTo
{
    public class VideoDisplay_videocapx : UserControl
    {
        /// <summary>
        /// Static, so it affects every instance constructed afterwards; it has to be set before
        /// construction to skip device setup.
        /// </summary>
        public static bool DoNotAttachVideo;
        public static bool NoVideoDevices = false;
        /// <summary>
        /// Re-entry guards: each is true only while its dialog call is in progress, so a second
        /// call made meanwhile returns at once.
        /// </summary>
        private bool encoderDlgFlag;
        private bool ProcAmpDlgFlag;

        private System.ComponentModel.IContainer components;
        private AxVIDEOCAPXLib.AxVideoCapX axVideoCap;

       private  WindowsMicMute mute = new WindowsMicMute();
        private bool captureAudio = true;

        /// <summary>
        /// Indices of the last codecs whose names contain "3ivx MPEG-4", found by the constructor;
        /// they stay -1 when none matched.
        /// </summary>
        public int mp4_video_codex = -1;
        public int mp4_audio_codex = -1;

        /// <summary>
        /// Starts at -1 and changes only through AVI_video_codex.
        /// </summary>
        private int _AVI_video_codex = -1;

        public VideoDisplay_videocapx()
        {

           

            try
            {
                InitializeComponent();
            }

            catch
            {

                MessageBox.Show("The video display component could not be intialized\nThis is most likely due to an incorrect or missing OCX.", "Video Display Error");
                // Returning here leaves the rest of construction undone, so the device is never
                // connected.
                return;

            }
            try
            {
                if (DoNotAttachVideo)
                {
                    return;
                }

                // A count of zero sets the shared NoVideoDevices flag, which also makes
                // AudioDeviceIndex skip reconnecting.
                int n = axVideoCap.GetVideoDeviceCount();
                if (n == 0)

                {
                    NoVideoDevices = true;
                    return;
                }
            

                int i;

                // Picks the first device whose name contains one of these substrings; if none
                // matches, the control keeps its own default device index.
                for (i = 0; i < n; i++)
                {
                    string s = axVideoCap.GetVideoDeviceName(i);
                    if (s.Contains("2860") || s.Contains("2861") || s.Contains("PVR-TV"))
                    {
                        axVideoCap.VideoDeviceIndex = i;
                        break;
                    }

                }

                
            


                // Size tracking is hooked only once a device exists, because every early return
                // above skips this line.
                SizeChanged += new EventHandler(VideoDisplay_videocapx_SizeChanged);
                axVideoCap.PreviewAudio = false;
                axVideoCap.Connected = true;



                axVideoCap.VideoRenderer = VIDEOCAPXLib.vcxVideoRendererEnum.vcxVRendererVmr7;
                axVideoCap.PreviewScale = true;
                // Goes through the property, so true maps to the DXVA deinterlace mode.
                Deinterlace = true;
                axVideoCap.UseVideoFilter = VIDEOCAPXLib.vcxUseVideoFilterEnum.vcxGUseVideoFilterMuxOnly;
                axVideoCap.VideoCodecIndex = -1;



                int k = axVideoCap.GetVideoCodecCount();
                // There is no break, so when several codecs match, the highest index wins.
                for (i = 0; i < k; i++)
                {
                    if (axVideoCap.GetVideoCodecName(i).Contains("3ivx MPEG-4"))
                    {
                        mp4_video_codex = i;
                    }
                }

                k = axVideoCap.GetAudioCodecCount();
                for (i = 0; i < k; i++)
                {
                    if (axVideoCap.GetAudioCodecName(i).Contains("3ivx MPEG-4"))
                    {
                        mp4_audio_codex = i;
                    }
                }
                axVideoCap.AudioCodecIndex = -1;

                axVideoCap.AudioDeviceIndex = -1;
                axVideoCap.CaptureAudio = true;
                axVideoCap.ProfileIndex = 13;

                // Preview is switched on last, after the device, renderer and codec settings are
                // in place.
                axVideoCap.Preview = true;


            }
            catch (Exception e)
            {
                // Any failure after the component loaded is shown to the user and leaves the
                // control constructed but possibly unconnected.
                MessageBox.Show("The video device could not be opened.\n" + e.Message, "Video Error");
            }

        }

        /// <summary>
        /// The caps string is a list of "w,h,q" entries separated by '|'. The entry with the
        /// largest w*h wins. For example, "720,480,.." (345600) beats "640,480,.." (307200).
        /// Entries that fail to parse as integers are skipped. That size is applied; if no entry
        /// parses, maxWidth and maxHeight stay 0 and the format is left as it is.
        /// </summary>
        public void SetMaxResolution()
        {
            string c = axVideoCap.GetVideoCaps2();
            Console.WriteLine("CAPS: " + c);
            string[] options = c.Split(new char[] { '|' });
            int maxRes = 0;
            int maxHeight = 0;
            int maxWidth=0;
            foreach (string item in options)
            {
                try
                {
                    Trace.WriteLine("VideoCaps: " + item);
                    string[] res = item.Split(new char[] { ',' });
                    int w = Int32.Parse(res[0]);
                    int h = Int32.Parse(res[1]);
                    int q = Int32.Parse(res[2]);
                    int p = w * h;

                    if (p > maxRes)
                    {
                        maxRes = p;
                        maxWidth = w;
                        maxHeight = h;
                    }
                }
                catch (FormatException)
                {
                    Console.WriteLine("F");
                }

            }
            Console.WriteLine("C: " + maxWidth + " " + maxHeight);
            if (maxRes > 0)
                axVideoCap.SetVideoFormat(maxWidth, maxHeight);
            // Reads back the format the device actually uses into maxWidth and maxHeight, so the
            // second log line shows the applied size rather than the chosen one.
            axVideoCap.GetVideoFormat(ref maxWidth, ref maxHeight);
            Console.WriteLine("C: " + maxWidth + " " + maxHeight);
        }

        public int AudioLevel
        {
            get
            {
                return axVideoCap.GetAudioLevel();
            }
        }




        /// <summary>
        /// Only stores the flag and calls MuteAll with the opposite value; it does not change the
        /// capture control's own CaptureAudio setting, which the constructor and AudioDeviceIndex
        /// set to true.
        /// </summary>
        public bool CaptureAudio
        {
            get
            {
                return captureAudio;
            }
            set
            {
                if (value)
                {

                    captureAudio = true;
                    mute.MuteAll(false);
                    
                }
                else
                {
                    captureAudio = false;

                    mute.MuteAll(true);
                }


            }

        }



        public void ShowEncoderOptions()
        {
            if (encoderDlgFlag)
                return;
            encoderDlgFlag = true;
            // The codec dialog opens only when a codec is selected; at -1 the call just sets and
            // clears the flag.
            if (axVideoCap.VideoCodecIndex > -1)
                axVideoCap.ShowVideoCodecDlg();
            encoderDlgFlag = false;
        }

        public bool Deinterlace
        {
            get 
            {
                // Reads true only for the DXVA mode; any other mode, including one set outside
                // this property, reads false.
                return (axVideoCap.UseDeinterlace == VIDEOCAPXLib.vcxUseDeinterlaceEnum.vcxGUseDeinterlaceDxva);
            }
            set
            {
                if (value)
                {
                    axVideoCap.UseDeinterlace = VIDEOCAPXLib.vcxUseDeinterlaceEnum.vcxGUseDeinterlaceDxva;
                }
                else
                {
                    axVideoCap.UseDeinterlace = VIDEOCAPXLib.vcxUseDeinterlaceEnum.vcxGUseDeinterlaceDisable;
                }
            }
        }

        public bool PreviewScale
        {
            get { return axVideoCap.PreviewScale; }
            set { axVideoCap.PreviewScale = value; }
        }


        /// <summary>
        /// Restarts playback whenever it ends, so player output loops.
        /// </summary>
        private void axVideoCap_PlayerEnd(object sender, EventArgs e)
        {
            axVideoCap.PlayerStart();
        }



        public double AspectRatio
        {
            get
            {
                // A zero dimension returns 4:3 instead of dividing by zero; otherwise, for
                // example, 720 by 480 gives 1.5.
                if (axVideoCap.VideoHeight == 0 || axVideoCap.VideoWidth == 0)
                    return (4.0 / 3.0);
                return ((double)axVideoCap.VideoWidth / (double)axVideoCap.VideoHeight);
            }

        }

        private void VideoDisplay_videocapx_SizeChanged(object sender, EventArgs e)
        {

            

            // Keeps both the ActiveX control and its player at the full size of this control.
            double w = this.Width;
            double h = this.Height;

            axVideoCap.Width = (int)w ;
            axVideoCap.Height = (int)h;

            Trace.WriteLine("Vid Cap Size: " + w + " " + h);
            axVideoCap.PlayerSetSize((int)w, (int)h);
        }

        /// <summary>
        /// Uses two overlay slots, giving a drop shadow: index holds a black copy offset one pixel
        /// right and down, and index + 1 holds the white text at x, y. Callers must keep index + 1
        /// free for this.
        /// </summary>
        public void TextOverlay(int index, string caption, int x, int y)
        {
            axVideoCap.SetTextOverlay(index, caption, x + 1, y + 1, "Tohoma Bold", 14, 0x0, -1);
            axVideoCap.SetTextOverlay(index + 1, caption, x, y, "Tohoma Bold", 14, 0xFFFFFF, -1);
        }

        /// <summary>
        /// Each TextOverlay call blanks two slots, so this blanks index, index + 1 and index + 2.
        /// </summary>
        public void ClearTextOverlay(int index)
        {
            TextOverlay(index, "", 0, 0);
            TextOverlay(index + 1, "", 0, 0);
        }


        public void BitmapOverlay(int bitmaphandle, int x, int y, int colorTrans, int alpha)
        {
            axVideoCap.SetBitmapOverlay(bitmaphandle, x, y, colorTrans, alpha);
        }

        public void ClearBitmpOverlay()
        {
            // Handle 0 with zero position, key colour and alpha removes the bitmap overlay.
            axVideoCap.SetBitmapOverlay(0, 0, 0, 0, 0);
        }


        public void SnapShot(string fname)
        {
            try
            {
                // Saves at quality 100; a failure is only traced, so callers get no sign that the
                // file is missing.
                axVideoCap.SaveFrameJPG(fname, 100);
            }
            catch (Exception e)
            {
                Trace.WriteLine("Could not snap video " + fname + " " + e.Message);

            }

        }

        public bool StartRecording(string fname)
        {
            // Errors are traced and not rethrown; the return tells the caller whether capture
            // started.
            try
            {
                axVideoCap.CapFilename = fname;

               
                
                    // With no time limit, recording runs until StopRecording or Disconnect.
                    axVideoCap.CapTimeLimitEnabled = false;
                
                axVideoCap.VideoCodecQuality = 100;
                Trace.WriteLine("Starting video capture: " + fname);
                axVideoCap.StartCapture();
                Trace.WriteLine("Video capture started");
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Could not capture video " + fname + " " + e.Message);
                return false;
            }

        }



        
        public void StopRecording()
        {
            axVideoCap.StopCapture();




            return;
        }

        public void Disconnect()
        {
            Trace.WriteLine("Stopping any capture");
            // Capture stops before the preview and the device connection are turned off.
            axVideoCap.StopCapture();
            Trace.WriteLine("Disconnecting preview");
            axVideoCap.Preview = false;
            Trace.WriteLine("Disconnecting video cap device");
            axVideoCap.Connected = false;
            Trace.WriteLine("Disconnecting video done");
        }



        public bool FullScreen
        {
            get
            {
                return axVideoCap.PreviewFullScreen;
            }
            set
            {

                axVideoCap.PreviewFullScreen = value;

            }
        }


        


        public bool VideoSignalPresent
        {
            get
            {

                return true;
                    
                }
        }


        /// <summary>
        /// Each read queries the device again and returns a new list.
        /// </summary>
        public List<string> AudioDevices
        {
            get
            {
                List<string> audioDevices = new List<string>();
                for (int i = 0; i < axVideoCap.GetAudioDeviceCount(); i++)
                {
                    audioDevices.Add(axVideoCap.GetAudioDeviceName(i));
                }
                return audioDevices;
            }
        }

        public int AudioDeviceIndex
        {
            get
            {
                return axVideoCap.AudioDeviceIndex;
            }

            set
            {
                // Setting the current value is a no-op, so it does not drop the connection.
                if (value == axVideoCap.AudioDeviceIndex)
                    return;

                // The device is disconnected while the index changes. It is reconnected with
                // preview only when video devices exist and attaching was not suppressed;
                // otherwise it stays disconnected.
                axVideoCap.Connected = false;
                axVideoCap.AudioDeviceIndex = value;

                axVideoCap.CaptureAudio = true;
                if (NoVideoDevices  || DoNotAttachVideo)
                    return;
                axVideoCap.Connected = true;
                
                axVideoCap.Preview = true;
            }

        }

        public List<string> VideoEncoders
        {
            get
            {
                List<string> encoderList = new List<string>();
                for (int i = 0; i < axVideoCap.GetVideoCodecCount(); i++)
                {
                    encoderList.Add(axVideoCap.GetVideoCodecName(i));
                }
                return encoderList;
            }
        }


        public int AVI_video_codex
        {
            get
            {
                return _AVI_video_codex;
            }
            set
            {
                // Applies the codec at once as well as storing it for EncoderSet_AVI.
                _AVI_video_codex = value;
                axVideoCap.VideoCodecIndex = value;
            }



        }

        public int VideoEncoderIndex
        {
            get
            {
                return axVideoCap.VideoCodecIndex;
            }
        }


        public void EncoderSet_AVI()
        {
            axVideoCap.VideoCodecIndex = AVI_video_codex;
            // AVI and WMV both clear the audio codec to -1, and WMV also clears the video codec.
            // MP4 uses both indices found by the constructor, which stay -1 if no codec matched.
            axVideoCap.AudioCodecIndex = -1;

        }

        public void EncoderSet_WMV()
        {
            axVideoCap.VideoCodecIndex = -1;
            axVideoCap.AudioCodecIndex = -1;
        }

        public void EncoderSet_MP4()
        {
            axVideoCap.VideoCodecIndex = mp4_video_codex;
            axVideoCap.AudioCodecIndex = mp4_audio_codex;
        }

        public void ShowProcAmp()
        {
            // Same re-entry guard as ShowEncoderOptions, here around the video source dialog.
            if (ProcAmpDlgFlag)
                return;
            ProcAmpDlgFlag = true;
            axVideoCap.ShowVideoSourceDlg();
            
            ProcAmpDlgFlag = false;
        }



        protected override void Dispose(bool disposing)
        {

            System.Diagnostics.Trace.WriteLine("Video Window Disposing");
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            System.Diagnostics.Trace.WriteLine("Video Window Disposed");

        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoDisplay_videocapx));
            this.axVideoCap = new AxVIDEOCAPXLib.AxVideoCapX();
            ((System.ComponentModel.ISupportInitialize)(this.axVideoCap)).BeginInit();
            this.SuspendLayout();
            // 
            // axVideoCap
            // 
            this.axVideoCap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.axVideoCap.Enabled = true;
            this.axVideoCap.Location = new System.Drawing.Point(0, 0);
            this.axVideoCap.Margin = new System.Windows.Forms.Padding(0);
            this.axVideoCap.Name = "axVideoCap";
            this.axVideoCap.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVideoCap.OcxState")));
            this.axVideoCap.Size = new System.Drawing.Size(378, 303);
            this.axVideoCap.TabIndex = 0;
            // 
            // VideoDisplay_videocapx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Red;
            this.Controls.Add(this.axVideoCap);
            this.Name = "VideoDisplay_videocapx";
            this.Size = new System.Drawing.Size(378, 303);
            ((System.ComponentModel.ISupportInitialize)(this.axVideoCap)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    } // end of class VideoDisplay_videocapx

    public class ExternalApplication
    {
        /// <summary>
        /// Public fields are written by XmlSerializer; Path and the process are marked XmlIgnore
        /// and are left out.
        /// </summary>
        public string Name;
        public string DisplayName;
        [XmlIgnore]
        public string Path;
        public string Args;
        public string IconBitmap;
        public string[] PotentialPaths;

        public ExternalApplication() { }

        /// <summary>
        /// Both PotentialPaths entries start as the given path, and IconBitmap starts as "Unknown".
        /// </summary>
        public ExternalApplication(string name, string path, string args)
        {
            Name = name;
            Path = path;
            Args = args;
            PotentialPaths = new string[2];
            PotentialPaths[0] = path;
            PotentialPaths[1] = path;
            IconBitmap = "Unknown";

            pr = null;
        }

        /// <summary>
        /// Zero when no process is attached; otherwise the process's main window handle, which is
        /// itself zero until that window exists.
        /// </summary>
        [XmlIgnore]
        public IntPtr hWnd
        {
            get        
            {
                if (pr == null)
                    return (IntPtr)(0);
                return (pr.MainWindowHandle);
            }
        }

        [XmlIgnore]
        public System.Diagnostics.Process pr = null;
    }
} // end of namespace ixriTo
