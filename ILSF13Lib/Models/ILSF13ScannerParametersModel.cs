/*
 * Rotation speed and scan angle range, exchanged with the scanner's configuration commands.
 */
using Contracts.Models;

namespace ILSF13Lib.Models
{
    public class ILSF13ScannerParametersModel
    {
        public ushort RotateSpeed { get; set; }

        public float StartAngle { get; set; }

        public float StopAngle { get; set; }

        public ILSF13ScannerParametersModel()
        {
            // Defaults span 270 degrees; a speed of 50 is sent as an interval of 1000 / 50 = 20.
            RotateSpeed = 50;
            StartAngle = -45;
            StopAngle = 225;
        }
    }
}
