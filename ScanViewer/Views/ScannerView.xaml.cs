/*
 * Displays a single scanner tile whose height follows its width.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScanViewer.Views
{
    /// <summary>
    /// Interaction logic for ScannerView.xaml
    /// </summary>
    public partial class ScannerView : UserControl
    {
        public ScannerView()
        {
            InitializeComponent();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps a 3:2 width-to-height ratio. For example, an actual width of 600 gives a
            // height of 400.
            Height = ActualWidth / 1.5;
        }
    }
}
