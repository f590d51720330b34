/*
 * Reads a binary point cloud file. The file holds an 8-byte signature, an Int32 frame count, then
 * that many frames, each parsed by LaserScannerFrameModel.FromBinary and appended to Frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Contracts.Models
{
	public class LaserScannerPointCloudModel
	{
		public List<LaserScannerFrameModel> Frames { get; set; }

		/// <summary>
		/// The eight ASCII bytes are read as a UInt64 in the machine's byte order, and LoadFromFile
		/// compares the file's first eight bytes the same way.
		/// </summary>
		public static ulong Signature = System.BitConverter.ToUInt64(Encoding.ASCII.GetBytes("LS   1.0"), 0);

		public LaserScannerPointCloudModel()
		{
			Frames = new List<LaserScannerFrameModel>();
		}

		public void LoadFromFile(string path)
		{
			try
			{
				using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read))
				{
					using (BinaryReader br = new BinaryReader(fs))
					{
						// On a signature mismatch nothing more is read and Frames keeps what it
						// held; frames from a good file are appended, not substituted.
						if(br.ReadUInt64() != Signature)
						{
							return;
						}
						int frameCount = br.ReadInt32();
						for (int i = 0; i < frameCount; i++)
						{
							Frames.Add(LaserScannerFrameModel.FromBinary(br));
						}
					}
				}
			}
			catch 
			{ 
				// Any failure, such as a missing file or a truncated frame, leaves Frames empty,
				// discarding frames read before the error as well as earlier contents.
				Frames = new List<LaserScannerFrameModel>();
			}
		}
	}
}
