/*
 * Code-behind for a WPF user control whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Contracts.Controls.Tool2D.Views
{
    public partial class Scene2DView : UserControl
    {
        public Scene2DView()
        {
            InitializeComponent();
        }
    }
}
