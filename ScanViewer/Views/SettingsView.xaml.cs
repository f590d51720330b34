/*
 * Settings dialog that passes the shared GlobalConfig and the current SettingsModel to the
 * XAML-created SettingsViewModel. The main view rebuilds scanners only when ShowDialog returns
 * true.
 */
using ScanViewer.ViewModels;
using System.Windows;

namespace ScanViewer.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : MahApps.Metro.Controls.MetroWindow
    {
        public SettingsView(GlobalConfig config, Models.SettingsModel settings)
        {
            InitializeComponent();

            if(DataContext is ViewModels.SettingsViewModel vm)
            {
                vm.SetConfig(config);
                vm.SetSettings(settings);
            }            
        }
    }
}
