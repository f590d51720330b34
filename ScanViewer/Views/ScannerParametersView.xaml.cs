/*
 * Opens the parameters window. The XAML-created view model receives the shared config first, then
 * the device client and scanner type.
 */
using System.Windows;

namespace ScanViewer.Views
{
    /// <summary>
    /// Interaction logic for ScannerParametersView.xaml
    /// </summary>
    public partial class ScannerParametersView : MahApps.Metro.Controls.MetroWindow
    {
        public ScannerParametersView(GlobalConfig config, Contracts.IClient device, Models.ScannerType scannerType)
        {
            InitializeComponent();

            if (DataContext is ViewModels.ScannerParametersViewModel vm)
            {
                vm.SetConfig(config);
                vm.SetDevice(device, scannerType);
            }
        }
    }
}
