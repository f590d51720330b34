/*
 * Plain mutable holder for a 3D camera's state: its position, look and up directions, and field of
 * view.
 */
using System.Windows.Media.Media3D;

namespace Contracts.Controls.Tool3D.Models
{
    public class CameraStateModel
    {
        public Point3D Position { get; set; }

        public Vector3D LookDirection { get; set; }

        public Vector3D UpDirection { get; set; }

        public double FoV { get; set; }
    }
}
