/*
 * Decodes a seven-byte parameter reply: start and end angles as little-endian 16-bit values, then
 * points per degree, rotate speed and an intensity flag. Each field is read only when its bytes
 * are present.
 */
using System.Buffers.Binary;
using System.Linq;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class GetParametersResponseModel : BasePacketModel
{
  public ushort StartAngle { get; set; } = 0;
  public ushort EndAngle { get; set; } = 0;
  public byte PointsPerDegree { get; set; } = 0;
  public byte RotateSpeed { get; set; } = 0;
  public bool EnableIntensity { get; set; } = false;

  public GetParametersResponseModel(BasePacketModel parent)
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

    // Fields missing from a short payload keep their default of zero.
    var len = Data?.Length ?? 0;

    // Angles are raw values, so bytes 68 01 give 360.
    if (len > 1) {
      var sa = Data
      .Take(2)
      .ToArray();
      this.StartAngle = BinaryPrimitives.ReadUInt16LittleEndian(sa);
    }
    if (len > 3) {
      var ea = Data
      .Skip(2)
      .Take(2)
      .ToArray();
      this.EndAngle = BinaryPrimitives.ReadUInt16LittleEndian(ea);
    }
    if (len > 4) {
      this.PointsPerDegree = Data[4];
    }
    if (len > 5) {
      this.RotateSpeed = Data[5];
    }
    // Any nonzero seventh byte enables intensity.
    if (len > 6) {
      this.EnableIntensity = Data[6] > 0;
    }
  }
}
