using System.Windows;

namespace ixriTo
{
    /// <summary>
    /// Asks for the operator's name before a checklist is run; ShowDialog returns true on OK.
    /// </summary>
    public partial class SignatureDialog : Window
    {
        public SignatureDialog()
        {
            InitializeComponent();
        }

        public string Signature
        {
            get { return SignatureBox.Text; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
