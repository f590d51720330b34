/*
 * Opens the About window. If the XAML-created DataContext is an AboutViewModel, it receives the
 * shared GlobalConfig to restore and save its bounds.
 */
using System.Windows;

namespace ScanViewer.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : MahApps.Metro.Controls.MetroWindow
    {
        public AboutView(GlobalConfig config)
        {            
            InitializeComponent();

            if(DataContext is ViewModels.AboutViewModel vm)
            {
                vm.SetConfig(config);
            }
        }
    }
}
