/*
 * A user control that turns health readings passed to its setters into label text. Humidity and
 * temperature are shown to one decimal place, runtime as hours:minutes:seconds, and round-trip
 * time in mS, followed by the serial number and firmware version. A button opens the comms
 * diagnostic view.
 */
using System;
using System.Linq;
using SolviVia;
using System.Windows;
using System.Windows.Controls;

namespace ixriTo
{
    public partial class ROVHealthDetailDisplay : UserControl
    {
        public ROVHealthDetailDisplay()
        {
            InitializeComponent();
        }

        public void SetHumidity(double humidity)
        {
            InternalHumidity.Content = humidity.ToString("f1") + " %";
        }
        public void SetInternalTemp(double temp)
        {
            InternalTemp.Content = temp.ToString("f1") + " \u00B0C";
        }
        public void SetRuntime(int runtime)
        {
            // Splits a count of seconds into parts. For example, 3725 gives 1 hour with 125 left
            // over, then 2 minutes and 5 seconds, shown as 01:02:05. Hours above 99 grow past two
            // digits.
            int hours = runtime / 3600;
            runtime -= hours * 3600;
            int minutes = runtime / 60;
            runtime -= minutes * 60;
            int seconds = runtime;
            TotalRuntime.Content = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
        }

        public void SetCommCondition(int errors, int turnAround_mS)
        {
            CommTurnAround.Content = turnAround_mS.ToString() + " mS";
        }

        public void SetSerialNumber(string serialNumber, string componetVersions)
        {
            // Any question mark in the serial number makes it show as N/A, while the component
            // tooltip is set in both cases.
            if (serialNumber.Contains('?') == true)
            {
                SerialNumber.Content = "N/A";
            }
            else
            {
                SerialNumber.Content = serialNumber;
            }
            SerialNumber.ToolTip = "Component Revisions:\n\n" + componetVersions;
        }

        public void SetFirmwareVersion(string v)
        {
            FirmwareVersion.Content = v;
        }


        private void CommsDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            CockpitDisplayManager.ShowCommsDiagnostic();
        }

     



    }
}
