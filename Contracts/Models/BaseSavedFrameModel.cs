/*
 * Save ignores dir and returns the Buffer array itself, or null when Buffer is null or empty.
 */
namespace Contracts.Models
{
	public class BaseSavedFrameModel : ISavedFrame
	{
		public byte[] Buffer { get; set; }

		public object Save(string dir)
		{
			object result = null;
			if (Buffer != null && Buffer.Length > 0)
			{
				result = Buffer;
			}
			return result;
		}
	}
}
