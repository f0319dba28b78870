namespace evviVex {
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow {
        /// <summary>
        /// Loads the window declared in XAML. No behaviour is added here.
        /// </summary>
        public HelpWindow() {
            InitializeComponent();
        }
    }
}
