/*
 * Plain pair of an output index and a boolean state, with no checks.
 */
namespace Contracts.Models
{
	public class ControlBoardSignalModel
	{
		public int OutIndex { get; set; }

		public bool State { get; set; }
	}
}
