/*
 * Adds two unsigned sector angles, one for each named sensor, to the base range settings.
 */
namespace Contracts.Models
{
	public class LaserScannerMultiSensorCalibrationModel : BaseLaserScannerCalibrationModel
	{
		public ushort SpeedSensorSectorAngle { get; set; }

		public ushort IntersectionSensorSectorAngle { get; set; }
	}
}
