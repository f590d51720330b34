namespace ScanViewer.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// The constructor only builds the component. Window state and commands are not handled in
        /// this class.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
