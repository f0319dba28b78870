using System;
using System.Runtime.InteropServices;

namespace SolviVia.UI
{
    /// <summary>
    /// Emulates keyboard input to whatever window has the focus.
    /// </summary>
    public static class WinInputEmulation
    {
        const byte VK_CONTROL = 0x11;
        const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        static extern short VkKeyScan(char ch);

        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        /// <summary>
        /// Presses and releases Ctrl+key.
        /// </summary>
        public static void KeyCntl(char key)
        {
            // The low byte of VkKeyScan is the virtual key code of the character.
            byte vk = (byte)(VkKeyScan(key) & 0xFF);
            keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
            keybd_event(vk, 0, 0, UIntPtr.Zero);
            keybd_event(vk, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }
    }
}
