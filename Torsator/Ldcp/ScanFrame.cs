using System.Collections.Generic;

namespace Torsator.Ldcp
{
	/// <summary>
	/// This class represents a frame of scan data.
	/// </summary>
	public class ScanFrame
	{
		/// <summary>
		/// Ranges stay raw here; turning them into distances is left to the caller.
		/// </summary>
		public class FrameData
		{
			public FrameData()
			{
				Ranges = new List<int>();
				Intensities = new List<int>();
			}

			public List<int> Ranges { get; set; }
			public List<int> Intensities { get; set; }
		}

		/// <summary>
		/// A new frame has no layers; ReadScanFrame adds layer 0 when it gets block 0.
		/// </summary>
		public ScanFrame()
		{
			Layers = new List<ScanFrame.FrameData>();
		}

		/// <summary>
		/// Gets or sets the time at which the scan frame was acquired.
		/// </summary>
		public uint Timestamp { get; set; }

		/// <summary>
		/// Gets or sets the collection of layer contents that comprise the overall scan frame.
		/// </summary>
		public List<ScanFrame.FrameData> Layers { get; set; }
	}
}
