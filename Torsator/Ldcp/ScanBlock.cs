using System.Collections.Generic;

namespace Torsator.Ldcp
{
	/// <summary>
	/// Represents the contents of a 'notification/laserScan' request from the Device.
	/// </summary>
	internal class ScanBlock
	{
		/// <summary>
		/// One layer of a block; Ranges hold raw 16-bit values and Intensities hold one byte per
		/// entry.
		/// </summary>
		public class BlockData
		{
			public BlockData()
			{
				Ranges = new List<int>();
				Intensities = new List<int>();
			}

			public List<int> Ranges { get; set; }
			public List<int> Intensities { get; set; }
		}

		public ScanBlock()
		{
			Layers = new List<ScanBlock.BlockData>();
		}

		public int BlockId { get; set; }

		public uint Timestamp { get; set; }

		public List<ScanBlock.BlockData> Layers { get; set; }
	}
}
