/*
 * Opens a documentation file from a fixed folder under Program Files with the shell's default
 * handler, and shows a message box if starting it throws.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace SolviVia.UI.Help
{
    public class HTMLDocument
    {
        public string Path { get; set; }
        public string Filename { get; set; }

        public void SetDefaultPath()
        {
            // The path ends with a backslash because ShowInBrowser appends Filename directly, with
            // no separator.
            Path = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\SolviVia\\Documentation\\";
        }
        public HTMLDocument()
        {
           
            SetDefaultPath();
        }

        public HTMLDocument(string filename)
        {
           
            SetDefaultPath();
            Filename = filename;
        }


        public void ShowInBrowser()
        {
           
            ProcessStartInfo hProcess = new ProcessStartInfo();
            try
            {
                hProcess.FileName = Path + Filename;
                // Shell execution lets a non-executable file, such as an HTML page, open in its
                // associated application.
                hProcess.UseShellExecute = true;
                hProcess.Verb = "Open";

                System.Diagnostics.Process.Start(hProcess);
            }
            catch
            {
                System.Windows.MessageBox.Show("I'm sorry I could not find the help file: " + Filename, "Error");
            }
        }
     }
}
