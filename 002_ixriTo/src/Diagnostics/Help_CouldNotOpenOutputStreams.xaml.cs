/*
 * Lists output streams whose ports could not be opened, one bold red label per stream showing its
 * port's best name. AddStreams passes each stream to AddStream, and the button opens the user
 * settings and closes this window.
 */
using System.Collections.Generic;
using SolviVia;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ixriTo.Diagnostics
{
    /// <summary>
    /// Interaction logic for Help_CouldNotOpenOutputStreams.xaml
    /// </summary>
    public partial class Help_CouldNotOpenOutputStreams : Window
    {
        public Help_CouldNotOpenOutputStreams()
        {
            InitializeComponent();
        }

        public void AddStream(SolviVia.Communication.Output_Data_Stream_Base stream)
        {
            Label label = new Label();
            label.Content = stream.PortName.BestName;
            label.Foreground = Brushes.Red;
            label.FontSize = 16;
            label.FontWeight = FontWeights.Bold;
            // Labels are appended in call order and duplicates are not filtered, so adding the
            // same stream twice lists it twice.
            PortsNotOpened.Children.Add(label);
        }

        public void AddStreams(List<SolviVia.Communication.Output_Data_Stream_Base> streams)
        {
            foreach ( SolviVia.Communication.Output_Data_Stream_Base s in streams)
            {
                AddStream(s);
            }
        }

        private void DataImport_Click(object sender, RoutedEventArgs e)
        {
            //bring up the the data export dialog
            CockpitDisplayManager.ShowUserSettings(3);
            // The window is found from the clicked button, so the handler closes whichever window
            // hosts it.
            Window help = Window.GetWindow((Button)sender);
            help.Close();
        }
    }
}
