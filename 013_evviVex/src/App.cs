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
            new App().Run(new FirmwareUpdateWindow(args.Length > 0 ? args[0] : null));
        }
    }
}
