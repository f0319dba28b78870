// Stand-in for WindowsMicrophoneMuteLibrary: WindowsMicMute.MuteAll, handed on to NAudio's Core Audio
// endpoint mute for every active capture (recording) device.
using NAudio.CoreAudioApi;

namespace WindowsMicrophoneMuteLibrary
{
    public class WindowsMicMute
    {
        public void MuteAll(bool mute)
        {
            using (var enumerator = new MMDeviceEnumerator())
            {
                foreach (MMDevice device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                {
                    device.AudioEndpointVolume.Mute = mute;
                }
            }
        }
    }
}
