/*
 * Wraps a received authentication reply, and ProcessData treats any nonzero first data byte as
 * success.
 */
using System.Linq;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class AuthenticationResponseModel : BasePacketModel
{
  public bool IsSuccessful { get; set; }
  public AuthenticationResponseModel(BasePacketModel parent)
  {
    FrameType = parent.FrameType;
    Function = parent.Function;
    Data = parent.Data;
  }
  public override void ProcessData()
  {
    // Empty or missing data leaves IsSuccessful false.
    if (Data is null || !Data.Any()) {
      return;
    }

    if ((Data?.Length ?? 0) > 0) {
      IsSuccessful = Data[0] > 0;
    }
  }
}
