/*
 * Shows one firmware file in three text runs: a display name built from the file name, the full
 * path and the file's creation time. A null path puts the panel back to a load prompt and empties
 * the other two runs.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace evviVex {
    public partial class FirmwareSelectionPanel
    {
        public FirmwareSelectionPanel()
        {
            InitializeComponent();
        }
        public void SetFilename(string fullPath)
        {
            if (fullPath == null)
            {
                fileName.Inlines.Clear();
                fileName.Inlines.Add("Please load a\nfile.");
                fullPathName.Inlines.Clear();
                fileDate.Inlines.Clear();
                return;
            }

            // Any exception from the path or date lookup is swallowed, and the panel keeps its
            // previous text.
            try
            {
                string fname = Path.GetFileNameWithoutExtension(fullPath);
                DateTime creationTime = File.GetCreationTime(fullPath);


                // The first underscore becomes a space and every later one a dot, so "fw_1_2_3"
                // shows as "fw 1.2.3".
                bool firstTransition = true;
                string tmp = "";
                for (int i = 0; i < fname.Length; i++)
                {
                    if(fname[i] == '_')
                    {
                        if (firstTransition)
                            tmp += ' ';
                        else
                            tmp += '.';

                        firstTransition = false;
                    }
                    else
                    {
                        tmp += fname[i];
                    }
                }

                fileName.Inlines.Clear();
                fileName.Inlines.Add(tmp);
                fullPathName.Inlines.Clear();
                fullPathName.Inlines.Add(fullPath);
                fileDate.Inlines.Clear();
                fileDate.Inlines.Add(creationTime.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
