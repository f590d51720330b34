/*
 * Builds a request frame with function GetMeasurementParameterOrMeasure2State and no data of its
 * own.
 */
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class GetParametersRequestModel : BasePacketModel
{
  public GetParametersRequestModel()
  {
    FrameType = FrameType.Request;
    Function = Function.GetMeasurementParameterOrMeasure2State;
  }
}
