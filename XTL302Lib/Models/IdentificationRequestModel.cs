/*
 * Builds a request frame with function Identification and no data of its own.
 */
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class IdentificationRequestModel : BasePacketModel
{
  public IdentificationRequestModel()
  {
    FrameType = FrameType.Request;
    Function = Function.Identification;
  }
}
