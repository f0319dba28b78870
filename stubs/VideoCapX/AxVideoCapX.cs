// Stand-in for the VideoCapX ActiveX capture control (AxVIDEOCAPXLib.AxVideoCapX and its VIDEOCAPXLib enums).
// A plain Windows Forms control with the members the cockpit's VideoDisplay_videocapx calls: it keeps
// what it is given and reports no capture device, no codecs and no audio devices.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VIDEOCAPXLib
{
    public enum vcxVideoRendererEnum { vcxVRendererVmr7 = 1 }
    public enum vcxUseDeinterlaceEnum { vcxGUseDeinterlaceDisable = 0, vcxGUseDeinterlaceDxva = 1 }
    public enum vcxUseVideoFilterEnum { vcxGUseVideoFilterMuxOnly = 1 }
}

namespace AxVIDEOCAPXLib
{
    using VIDEOCAPXLib;

    public class AxVideoCapX : Control, ISupportInitialize
    {
        /// <summary>
        /// OcxState is only a stored property here. On an ActiveX wrapper derived from AxHost,
        /// which this class is not, it carries the control's persisted state.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public int VideoDeviceIndex { get; set; }
        public int AudioDeviceIndex { get; set; } = -1;
        public int VideoCodecIndex { get; set; } = -1;
        public int AudioCodecIndex { get; set; } = -1;
        public int VideoCodecQuality { get; set; }
        public int ProfileIndex { get; set; }
        public bool Connected { get; set; }
        public bool Preview { get; set; }
        public bool PreviewAudio { get; set; }
        public bool PreviewScale { get; set; }
        public bool PreviewFullScreen { get; set; }
        public bool CaptureAudio { get; set; }
        public string CapFilename { get; set; }
        public bool CapTimeLimitEnabled { get; set; }
        public vcxVideoRendererEnum VideoRenderer { get; set; }
        public vcxUseDeinterlaceEnum UseDeinterlace { get; set; }
        public vcxUseVideoFilterEnum UseVideoFilter { get; set; }

        // No device: no frame size is known.
        public int VideoWidth { get { return 0; } }
        public int VideoHeight { get { return 0; } }

        public void BeginInit() { }
        public void EndInit() { }

        public int GetVideoDeviceCount() { return 0; }
        public string GetVideoDeviceName(int index) { throw new ArgumentOutOfRangeException("index"); }
        public int GetVideoCodecCount() { return 0; }
        public string GetVideoCodecName(int index) { throw new ArgumentOutOfRangeException("index"); }
        public int GetAudioCodecCount() { return 0; }
        public string GetAudioCodecName(int index) { throw new ArgumentOutOfRangeException("index"); }
        public int GetAudioDeviceCount() { return 0; }
        public string GetAudioDeviceName(int index) { throw new ArgumentOutOfRangeException("index"); }
        public int GetAudioLevel() { return 0; }
        public string GetVideoCaps2() { return ""; }
        public void GetVideoFormat(ref int width, ref int height) { }
        public void SetVideoFormat(int width, int height) { }

        public void SetTextOverlay(int index, string caption, int x, int y, string fontName, int fontSize, int color, int backColor) { }
        public void SetBitmapOverlay(int bitmapHandle, int x, int y, int colorTrans, int alpha) { }
        public void PlayerStart() { }
        public void PlayerSetSize(int width, int height) { }
        public void ShowVideoCodecDlg() { }
        public void ShowVideoSourceDlg() { }

        // Nothing is captured without a device.
        public void StartCapture() { }
        public void StopCapture() { }
        public void SaveFrameJPG(string fileName, int quality) { throw new InvalidOperationException("No video capture device."); }
    }
}
