/*
 * A window that lists input streams that could not be opened, with one red, bold, 16-point label
 * for each stream. Callers pass streams to AddStream or AddStreams after construction. The button
 * calls ShowUserSettings with 2 and then closes the window that hosts it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using SolviVia;
using SolviVia.Communication;
using ixriTo;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for Help_CouldNotOpenInputStreams.xaml
    /// </summary>
    public partial class Help_CouldNotOpenInputStreams : Window
    {
        public Help_CouldNotOpenInputStreams()
        {
            InitializeComponent();
        }

        public void AddStream(Input_Data_Stream_Base stream)
        {
            Label l = new Label();
            // Designation and port name go on two lines of one label, so each stream takes a
            // single entry in PortsNotOpened.
            l.Content = stream.Designation + "\n" + stream.PortName.BestName;
            l.Foreground = Brushes.Red;
            l.FontSize = 16;
            l.FontWeight = FontWeights.Bold;

            PortsNotOpened.Children.Add(l);
        }

        public void AddStreams(List<Input_Data_Stream_Base> streams)
        {
            foreach (Input_Data_Stream_Base s in streams)
            {
                AddStream(s);
            }
        }

        private void DataImport_Click(object sender, RoutedEventArgs e)
        {
            CockpitDisplayManager.ShowUserSettings(2);
            // The window is found from the clicked button, so whichever window hosts that button
            // is the one that closes.
            Window window = Window.GetWindow((Button)sender);
            window.Close();
        }
    }
}
