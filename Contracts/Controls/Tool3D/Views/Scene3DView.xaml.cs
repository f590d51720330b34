/*
 * Forwards mouse and key input from a Helix SharpDX Viewport3DX to the Scene3DViewModel set as the
 * DataContext. On mouse down, a hit test finds the nearest GeometryModel3D under the cursor. That
 * model, or null, is passed on with the click position and whether the right button is held. Mouse
 * move passes the pointer position, mouse up passes only the release, and key presses are handed
 * over and marked handled. When the DataContext is not a Scene3DViewModel, the input is ignored.
 */
using Contracts.Controls.Tool3D.ViewModels;
using HelixToolkit.Wpf.SharpDX;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Contracts.Controls.Tool3D.Views
{
    /// <summary>
    /// Логика взаимодействия для Scene3DView.xaml
    /// </summary>
    public partial class Scene3DView : UserControl
    {
        public Scene3DView()
        {
            InitializeComponent();
        }

        #region Event handlers
        private void Viewport3DX_MouseDown3D(object sender, RoutedEventArgs e)
        {
            var viewport = e.Source as Viewport3DX;
            if (viewport != null && e is MouseDown3DEventArgs args)
            {
                // Only presses with the left or right button held are forwarded, so a middle-only
                // click does nothing.
                if (Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed)
                {
                    // Stays null when the hit test misses or hits an element that is not a
                    // GeometryModel3D, and the view model then receives null.
                    GeometryModel3D geometry = null;
                    if (viewport.FindNearest(args.Position, out var point, out var normal, out var element, out var node) && element is GeometryModel3D model)
                    {
                        geometry = model;
                    }

                    if (DataContext is Scene3DViewModel viewModel)
                    {
                        // The flag is true whenever the right button is down, even if the left
                        // button is also pressed.
                        viewModel.OnMouseDown(geometry, args.Position, Mouse.RightButton == MouseButtonState.Pressed);
                    }
                }
            }
        }

        private void Viewport3DX_MouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext is Scene3DViewModel viewModel)
            {
                if (e.Source is Viewport3DX viewport)
                {
                    viewModel.OnMouseMove(e.GetPosition(viewport));
                }
            }
        }

        private void Viewport3DX_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is Scene3DViewModel viewModel)
            {
                viewModel.OnMouseUp();
            }
        }

        private void Viewport3DX_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DataContext is Scene3DViewModel viewModel && e.Source is Viewport3DX)
            {
                viewModel.OnKeyDown(e.Key);
                // Marking the preview event handled stops further routing, so the matching KeyDown
                // does not also reach the viewport or its parents.
                e.Handled = true;
            }
        }
        #endregion
    }
}
