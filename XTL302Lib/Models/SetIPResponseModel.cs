/*
 * Wraps a set-IP reply: any nonzero first data byte sets IsSuccessful, and empty or missing data
 * leaves it false.
 */
using System.Linq;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class SetIPResponseModel : BasePacketModel
{
  public bool IsSuccessful { get; set; } = false;
  public SetIPResponseModel(BasePacketModel parent)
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
      this.IsSuccessful = Data[0] > 0;
    }
  }
}
