using System;
using System.Windows;

namespace renneRel
{
    /// <summary>
    /// Starts the configurator with its main window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }
}
