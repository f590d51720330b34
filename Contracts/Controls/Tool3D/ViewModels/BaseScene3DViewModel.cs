using HelixToolkit.Wpf.SharpDX;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Media3D;

using OrthographicCamera = HelixToolkit.Wpf.SharpDX.OrthographicCamera;

namespace Contracts.Controls.Tool3D.ViewModels
{
    /// <summary>
    /// What Scene3DView binds its Viewport3DX to: effects manager, camera, background and the
    /// mouse flags.
    /// </summary>
    public class BaseScene3DViewModel : INotifyPropertyChanged
    {
        private OrthographicCamera _camera;
        private Color _backgroundColor = Colors.White;
        private bool _useCoordinateSystem;
        private bool _isRotationEnabled = true;
        private bool _isPanEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public BaseScene3DViewModel()
        {
            // Helix 2.x renders nothing without an effects manager.
            EffectsManager = new DefaultEffectsManager();
            // Looks at the XY plane from InitialDistance along Z, as SetCamera does for XY.
            Camera = new OrthographicCamera
            {
                Position = new Point3D(0, 0, InitialDistance),
                LookDirection = new Vector3D(0, 0, -InitialDistance),
                UpDirection = new Vector3D(0, 1, 0),
                Width = InitialDistance,
                NearPlaneDistance = -InitialDistance
            };
        }

        public IEffectsManager EffectsManager { get; }

        /// <summary>
        /// Distance of the camera from the scene centre along the view axis.
        /// </summary>
        public double InitialDistance { get; set; } = 1000;

        /// <summary>
        /// Camera width per unit of the width the points take up.
        /// </summary>
        public double ViewAngleRatio { get; set; } = 1.2;

        public OrthographicCamera Camera
        {
            get { return _camera; }
            set
            {
                _camera = value;
                OnPropertyChanged(nameof(Camera));
            }
        }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public bool UseCoordinateSystem
        {
            get { return _useCoordinateSystem; }
            set
            {
                _useCoordinateSystem = value;
                OnPropertyChanged(nameof(UseCoordinateSystem));
            }
        }

        public bool IsRotationEnabled
        {
            get { return _isRotationEnabled; }
            set
            {
                _isRotationEnabled = value;
                OnPropertyChanged(nameof(IsRotationEnabled));
            }
        }

        public bool IsPanEnabled
        {
            get { return _isPanEnabled; }
            set
            {
                _isPanEnabled = value;
                OnPropertyChanged(nameof(IsPanEnabled));
            }
        }
    }
}
