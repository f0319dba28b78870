/*
 * Fills Panel with one DataImportChannelSetting row for each serial port found, in port-number
 * order, and binds each row to the shared input stream dictionary. It then adds a row flagged
 * BadStream for each configured stream whose port was not found. Rows are only ever appended, so a
 * second call to Init adds a second set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviVia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ixriTo
{
    public partial class DataImportSettingsDisplay : UserControl
    {
        public DataImportSettingsDisplay()
        {
            InitializeComponent();
        }

        

        public void Init(SolviVia.Communication.InputDataStreamDictionary _InputStream)
        {

            // The unsorted list is kept for the membership test below, and only the display loop
            // uses the sorted sequence.
            List<SolviVia.Communication.CommPortName> ports = SolviVia.Communication.CommPort.EnumeratePorts(false);
            var ports_sorted = ports.OrderBy(port => port.PortNumber);

            foreach (SolviVia.Communication.CommPortName port in ports_sorted)
            {
                DataImportChannelSetting dic = new DataImportChannelSetting();
                dic.Init(port, _InputStream);
                Panel.Children.Add(dic);
            }

            foreach (string k in _InputStream.Keys)
            {
                // Matching uses CommPortNameComparer, so a stream's port counts as present
                // whenever that comparer calls it equal to a found port.
                if (ports.Contains(_InputStream[k].PortName, new SolviVia.Communication.CommPortNameComparer()) == false)
                {
                    DataImportChannelSetting dic = new DataImportChannelSetting();
                    dic.Init(_InputStream[k].PortName, _InputStream);
                    dic.BadStream = true;
                    Panel.Children.Add(dic);
                }
            }
        }


        

    }
}
