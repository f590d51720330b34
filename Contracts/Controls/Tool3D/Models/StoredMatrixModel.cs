/*
 * Holds the sixteen entries of a 3D transform matrix as settable doubles that XmlSerializer can
 * write and read; TransformationModel rebuilds a Matrix3D from them in order M11 through M44.
 */
namespace Contracts.Controls.Tool3D.Models
{
    /// <summary>
    /// An element's transform as written to XML; M41..M43 hold the offsets.
    /// </summary>
    public class StoredMatrixModel
    {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M13 { get; set; }
        public double M14 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double M23 { get; set; }
        public double M24 { get; set; }
        public double M31 { get; set; }
        public double M32 { get; set; }
        public double M33 { get; set; }
        public double M34 { get; set; }
        /// <summary>
        /// Row four carries the translation, as in WPF's Matrix3D, where OffsetX is M41.
        /// </summary>
        public double M41 { get; set; }
        public double M42 { get; set; }
        public double M43 { get; set; }
        public double M44 { get; set; }
    }
}
