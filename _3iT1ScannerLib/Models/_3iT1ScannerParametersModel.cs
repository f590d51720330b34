/*
 * Scanner settings. An AngleSpread or DistanceMax of 0 switches off that frame filter.
 */
namespace _3iT1ScannerLib.Models
{
    public class _3iT1ScannerParametersModel
    {
        public ushort FrameRate { get; set; } = 10;
        public ushort AngleSpread { get; set; }
        public ushort DistanceMax { get; set; }
    }
}
