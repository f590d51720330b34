/*
 * Wraps a parameter-setting reply. IsSuccessful becomes true when the first data byte is nonzero
 * and stays false when data is empty or missing.
 */
using System.Linq;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class SetParametersResponseModel : BasePacketModel
{
  public bool IsSuccessful { get; set; } = false;
  public SetParametersResponseModel(BasePacketModel parent)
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
