using Contracts.Models;
using HelixToolkit.Wpf.SharpDX;
using System.IO;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Xml.Serialization;

namespace Contracts.Controls.Tool3D.Models
{
    /// <summary>
    /// Reads a scanner's stored matrix and the ROI settings back from the XML files that
    /// Scene3DViewModel.Save writes. A missing path gives identity and the default ROI.
    /// </summary>
    public class TransformationModel
    {
        public TransformationModel(string scannerPath, string roiFilterPath)
        {
            Matrix = Transform3D.Identity;
            RoiFilter = new RoiFilterModel();

            if (File.Exists(scannerPath))
            {
                using (var reader = new FileStream(scannerPath, FileMode.Open))
                {
                    var m = (StoredMatrixModel) new XmlSerializer(typeof(StoredMatrixModel)).Deserialize(reader);
                    Matrix = new MatrixTransform3D(new Matrix3D(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24,
                        m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44));
                }
            }

            if (File.Exists(roiFilterPath))
            {
                using (var reader = new FileStream(roiFilterPath, FileMode.Open))
                {
                    RoiFilter = (RoiFilterModel) new XmlSerializer(typeof(RoiFilterModel)).Deserialize(reader);
                }
            }
        }

        public RoiFilterModel RoiFilter { get; }

        public Transform3D Matrix { get; }

        /// <summary>
        /// Gives the element the stored matrix. With applyRoiFilter and an enabled ROI, the points
        /// outside the ROI rectangle (in element space, as Scene3DViewModel.Update cuts them) are
        /// dropped.
        /// </summary>
        public void Transform(Element3D element, bool applyRoiFilter)
        {
            element.Transform = Matrix;
            if (!applyRoiFilter || !RoiFilter.Enable || !(element is PointGeometryModel3D model))
            {
                return;
            }

            var matrix = Matrix.Value;
            matrix.Invert();
            var topLeft = matrix.Transform(new Point3D(RoiFilter.Left, RoiFilter.Bottom, 0));
            var bottomRight = matrix.Transform(new Point3D(RoiFilter.Right, RoiFilter.Top, 0));
            // A rotation or flip can swap the corners, so the bounds are their minimum and maximum.
            model.Geometry.Positions = new Vector3Collection(model.Geometry.Positions.Where(p =>
                p.X >= Math.Min(topLeft.X, bottomRight.X) && p.X <= Math.Max(topLeft.X, bottomRight.X) &&
                p.Y >= Math.Min(topLeft.Y, bottomRight.Y) && p.Y <= Math.Max(topLeft.Y, bottomRight.Y)));
        }
    }
}
