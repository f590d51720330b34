/*
 * Adds an unsigned sector angle and a signed angle shift to the base range settings.
 */
namespace Contracts.Models
{
	public class LaserScannerCalibrationModel : BaseLaserScannerCalibrationModel
	{
		public ushort SectorAngle { get; set; }

		public short AngleShift { get; set; }
	}
}
