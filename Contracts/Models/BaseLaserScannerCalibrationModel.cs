/*
 * Plain settings container: an enable flag plus an integer minimum and maximum for each of Y and
 * X.
 */
namespace Contracts.Models
{
	public class BaseLaserScannerCalibrationModel
	{
		public bool EnableYRange { get; set; }

		public int MinY { get; set; }

		public int MaxY { get; set; }

		public bool EnableXRange { get; set; }

		public int MinX { get; set; }

		public int MaxX { get; set; }
	}
}
