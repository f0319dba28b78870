/*
 * A WPF error panel shows a problem text and a solution text over a background image, with buttons
 * to close the host window and to open an HTML help file. The properties pass through to elements
 * created by InitializeComponent, so they must be used only after a constructor has run. The Help
 * button starts hidden and becomes visible once a help file name is supplied.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolviVia.UI.Help
{
    /// <summary>
    /// Interaction logic for HelpSimpleErrorDisplay.xaml
    /// </summary>

    public partial class SimpleErrorDisplay : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The location and filename of the html helpfile
        /// </summary>
        private string _HelpFilename = null;

        /// <summary>
        /// Public getter and setter for the help file name
        /// </summary>
        public string HelpFilename
        {
            set
            {
                // Only a non-null name shows the Help button; setting null later leaves it
                // visible.
                if (value != null)
                    Help.Visibility = Visibility.Visible;
                _HelpFilename = value;
            }
            get
            {
                return _HelpFilename;
            }
        }

        /// <summary>
        /// Problem reads and writes the Text of whichever TextBlock this property last assigned.
        /// </summary>
        public TextBlock ProblemTextBox
        {
            set
            {
                ProblemLabel = value;
            }
            get
            {
                return ProblemLabel;
            }
        }

        public TextBlock SolutionTextBox
        {
            set
            {
                SolutionLabel = value;
            }
            get
            {
                return SolutionLabel;
            }
        }

        public Image BackgroundImage
        {
            set
            {
                BackgroundImg = value;
            }
            get
            {
                return BackgroundImg;
            }
        }

        /// <summary>
        /// Changes the Source of the current BackgroundImg rather than replacing the element.
        /// </summary>
        public System.Windows.Media.ImageSource BackgroundImageSource
        {
            set
            {
                BackgroundImg.Source = value;
            }
            get
            {
                return BackgroundImg.Source;
            }
        }

        public String Problem
        {
            set
            {
                ProblemLabel.Text = value;
            }
            get
            {
                return ProblemLabel.Text;
            }
        }

        public String Solution
        {
            set
            {
                SolutionLabel.Text = value;
            }
            get
            {
                return SolutionLabel.Text;
            }
        }

        public SimpleErrorDisplay()
        {
            InitializeComponent();

            // The backing field starts null, so this constructor always hides Help.
            if (HelpFilename == null)
                Help.Visibility = Visibility.Hidden;
        }

        public SimpleErrorDisplay(string helpFileName)
        {
            InitializeComponent();

            HelpFilename = helpFileName;
            // The button is shown even when helpFileName is null, unlike the setter above.
            Help.Visibility = Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the whole window that hosts this control, not just the panel.
            Window window = Window.GetWindow(this);
            window.Close();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            // Reads HelpFilename at click time, so a name set after construction is used.
            HTMLDocument helpDoc = new HTMLDocument(HelpFilename);
            helpDoc.ShowInBrowser();
        }
    }
}
