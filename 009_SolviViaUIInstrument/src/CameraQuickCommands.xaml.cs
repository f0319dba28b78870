using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SolviVia.UI.Instrument
{
    /// <summary>
    /// Interaction logic for CameraQuickCommands.xaml
    /// </summary>
    public partial class CameraQuickCommands : UserControl
    {
        private Action<int> quickCommandSelection;

        public CameraQuickCommands()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Button i shows command i. Commands beyond the six buttons are ignored. Every button is
        /// hidden first, so none is left over from an earlier, longer list.
        /// </summary>
        public void SetCommandButtons(List<SolviVia.Camera.QuickCommand> QuickCommands)
        {
            int numButtons = Panel.Children.Count;

            //Clear all buttons
            for(int i = 0; i < numButtons; i++)
            {
                Panel.Children[i].Visibility = System.Windows.Visibility.Collapsed;
            }

            //List can have null value
            if (QuickCommands == null)
                return;

            int numCommands = Math.Min(numButtons, QuickCommands.Count);

            for (int i = 0; i < numCommands; i++)
            {
                // Assumes every child of Panel is a Button.
                Button button = (Button)Panel.Children[i];

                //Handle the Factory icon (or) Text for the button                
                if(QuickCommands[i].ShortName == "FACTORY")
                {
                    button.Content = this.Resources["FactoryIcon"];
                }
                else
                {
                    button.Content = QuickCommands[i].ShortName;
                }

                button.ToolTip = QuickCommands[i].Description;
                button.Visibility = System.Windows.Visibility.Visible;
            }

        }


        /// <summary>
        /// Callback for when a quick command has been selected. This doesn't invoke
        /// the command, only lets whomever is listening know that something happened 
        /// </summary>
        public event Action<int> QuickCommand_Click
        {
            add { quickCommandSelection += value; }
            remove { quickCommandSelection -= value; }
        }

        /// <summary>
        /// The index of the clicked button within Panel is the QuickCommands index set above. If
        /// the sender isn't found, nothing is raised.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            int cmd = -1; //No matching button

            for (int i = 0; i < Panel.Children.Count; i++)
            {
                if (sender == Panel.Children[i])
                {
                    cmd = i;
                }
            }

            if ((quickCommandSelection != null) && (cmd != -1))
            {
                quickCommandSelection( cmd );
            }
        }
    }
}
