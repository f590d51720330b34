/*
 * Builds a request frame with function GetIpOrMeasure1State and no data of its own.
 */
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class GetIPRequestModel : BasePacketModel
{
  public GetIPRequestModel()
  {
    FrameType = FrameType.Request;
    Function = Function.GetIpOrMeasure1State;
  }
}
