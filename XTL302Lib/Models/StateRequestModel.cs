/*
 * Builds a SendCommand request carrying the requested DeviceState as its single data byte.
 */
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class StateRequestModel : BasePacketModel
{
  public StateRequestModel(DeviceState state)
  {
    FrameType = FrameType.Request;
    Function = Function.SendCommand;
    Data = new byte[] { (byte)state };
  }
}
