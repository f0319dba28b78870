using SolviVia.UI;

namespace SolviVia
{
    /// <summary>
    /// Input ids for Joystick.Get used by the default controller mappings: the handle axes are
    /// axis slots, VK0..VK7 are the first eight buttons, which Get numbers from MAX_AXIS (32).
    /// </summary>
    public enum MonitorableJoystickState
    {
        HandleY = Controller_Input_Enum.Y,
        HandleRX = Controller_Input_Enum.RX,
        HandleRY = Controller_Input_Enum.RY,
        VK0 = 32, VK1, VK2, VK3, VK4, VK5, VK6, VK7
    }
}
