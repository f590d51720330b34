/*
 * Shows one scanner's view model in its own window. The DataContext is assigned before
 * InitializeComponent, so bindings created while the XAML loads already see the model.
 */
using Contracts.Controls.Tool3D.Converters;
using Contracts.Controls.Tool3D.ViewModels;
using Contracts.Controls.Tool3D.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ScanViewer.Views
{
    /// <summary>
    /// Interaction logic for ScannerExpandedView.xaml
    /// </summary>
    public partial class ScannerExpandedView : MahApps.Metro.Controls.MetroWindow
    {
        public ScannerExpandedView(ViewModels.ScannerViewModel viewModel)
        {
            DataContext = viewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Clearing the DataContext bindings of view2D and view3D on close detaches them from the
        /// scanner view model, which outlives this window.
        /// </summary>
        private void MetroWindow_Closed(object sender, EventArgs e)
        {
            BindingOperations.ClearBinding(view2D, DataContextProperty);
            BindingOperations.ClearBinding(view3D, DataContextProperty);
        }
    }
}
