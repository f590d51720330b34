/*
 * Decodes a state reply by casting the first data byte to DeviceState, and empty or missing data
 * leaves State as Undefinite.
 */
using System.Linq;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class StateResponseModel : BasePacketModel
{
  public DeviceState State { get; set; } = DeviceState.Undefinite;

  public StateResponseModel(BasePacketModel parent)
  {
    FrameType = parent.FrameType;
    Function = parent.Function;
    Data = parent.Data;
  }
  public override void ProcessData()
  {
    if (Data is null || !Data.Any()) {
      return;
    }
    if ((Data?.Length ?? 0) > 0) {
      // Values with no named DeviceState member are kept as raw numbers.
      this.State = (DeviceState)Data![0];
    }
  }
}
