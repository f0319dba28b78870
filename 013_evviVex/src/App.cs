using System;
using System.Windows;

namespace evviVex
{
    /// <summary>
    /// Opens the update window on the port given as the first argument, or on every port when none
    /// is given.
    /// </summary>
    class App : Application
    {
        [STAThread]
        static void Main(string[] args)
        {
            // As the cockpit's engine room does, the bootloader is asked for any serial number.
            var window = new FirmwareUpdateWindow(args.Length > 0 ? args[0] : null);
            window.SN = "ANY";
            new App().Run(window);
        }
    }
}
