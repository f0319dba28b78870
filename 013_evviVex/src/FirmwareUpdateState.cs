/*
 * Lists the firmware update stages: idle, downloading, done, or one of two error outcomes.
 */
namespace evviVex
{
    public enum FirmwareUpdateState
    {
        Idle,
        Downloading,
        Done,
        Error_General,
        Error_SN_Verify
    }
}
