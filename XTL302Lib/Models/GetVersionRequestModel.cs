/*
 * Builds a request frame with function GetVersionOrHeartbeat and no data of its own.
 */
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class GetVersionRequestModel : BasePacketModel
{
  public GetVersionRequestModel()
  {
    FrameType = FrameType.Request;
    Function = Function.GetVersionOrHeartbeat;
  }
}
