/*
 * Builds a seven-byte parameter request: start and end angles in the machine's byte order, then
 * points per degree, rotate speed and an intensity flag.
 */
using System.Collections.Generic;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class SetParametersRequestModel : BasePacketModel
{
  public SetParametersRequestModel(
    ushort startAngle,
    ushort endAngle,
    byte pointsPerDegree,
    byte rotateSpeed,
    bool enableIntensity
    )
  {
    FrameType = FrameType.Request;
    Function = Function.SetMeasurementParameter;

    var payload = new List<byte>();
    payload.AddRange(System.BitConverter.GetBytes(startAngle));
    payload.AddRange(System.BitConverter.GetBytes(endAngle));
    payload.Add(pointsPerDegree);
    payload.Add(rotateSpeed);
    // The flag is sent as 1 or 0.
    payload.Add((byte)(enableIntensity ? 0x01 : 0x00));

    Data = payload.ToArray();
  }
}
