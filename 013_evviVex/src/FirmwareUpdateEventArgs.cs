/*
 * Carries one progress report from a serial driver: the percent of the image sent, the update
 * state and the device's serial number.
 */
namespace evviVex
{
    public class FirmwareUpdateEventArgs
    {
        public double percentComplete;
        public FirmwareUpdateState state;
        public string sn;

        public FirmwareUpdateEventArgs(double _percentComplete, FirmwareUpdateState _state, string _sn)
        {
            percentComplete = _percentComplete;
            state = _state;
            sn = _sn;
        }
    }
}
