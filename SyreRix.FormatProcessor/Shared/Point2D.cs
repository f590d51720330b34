/*
 * A point with X, Y and an intensity byte; the CCP format stores intensity, and the other loaders
 * leave it at 0.
 */
namespace SyreRix.FormatProcessor.Shared
{
    public class Point2D
    {
        /// <summary>
        /// X - [mm]
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Y - [mm]
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// [0, 255]
        /// </summary>
        public byte Intensity { get; set; }

        public Point2D() { }

        /// <summary>
        /// Chains to the three-argument constructor with intensity 0; setting X and Y again here
        /// changes nothing.
        /// </summary>
        public Point2D(double x, double y)
            : this(x, y, 0)
        {
            X = x;
            Y = y;
        }

        public Point2D(double x, double y, byte intensity)
        {
            X = x;
            Y = y;
            Intensity = intensity;
        }

        public override string ToString()
        {
            return $"(X:{X}, Y:{Y}, Intensity: {Intensity})";
        }
    }
}
