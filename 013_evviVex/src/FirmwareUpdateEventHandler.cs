/*
 * Declares the callback signature that receives firmware update notifications as
 * FirmwareUpdateEventArgs.
 */
namespace evviVex
{
    public delegate void FirmwareUpdateEventHandler(object sender, FirmwareUpdateEventArgs eventArgs);
}
