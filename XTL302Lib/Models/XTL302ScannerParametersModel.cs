/*
 * Scan settings exchanged with the scanner; PointsPerDegree selects the azimuth step (5 gives
 * 0.2°), and these defaults are returned on a timed-out read.
 */
namespace XTL302Lib.Models
{
    public class XTL302ScannerParametersModel
    {
        public ushort StartAngle { get; set; }
        public ushort EndAngle { get; set; }
        public byte PointsPerDegree { get; set; }
        public byte RotateSpeed { get; set; }
        public bool EnableIntensity { get; set; }

        public XTL302ScannerParametersModel()
        {
            StartAngle = 0;
            EndAngle = 269;
            PointsPerDegree = 5;
            RotateSpeed = 30;
            EnableIntensity = true;
        }
    }
}
