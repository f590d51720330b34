/*
 * Decodes a heartbeat payload by fixed offsets into resolution, failure code, temperature and
 * speed in hundredths, and a 32-bit timestamp. It copies no parent packet, so Data must be set
 * before ProcessData runs.
 */
using System.Buffers.Binary;
using System.Linq;

namespace XTL302Lib.Models;

public class HeartBeatResponseModel : BasePacketModel
{
  public byte Resolution { get; set; } = 0;
  public byte FailureCode { get; set; } = 0;
  public double Temperature { get; set; } = 0;
  public double Speed { get; set; } = 0;
  public uint Timestamp { get; set; } = 0;

  public override void ProcessData()
  {
    if (Data is null || !Data.Any()) {
      return;
    }

    var len = Data?.Length ?? 0;

    if (len > 0) {
      this.Resolution = Data[0];
    }
    if (len > 1) {
      this.FailureCode = Data[1];
    }
    if (len > 3) {
      var temp = Data
        .Skip(2)
        .Take(2)
        .ToArray();

      // This is a signed value in hundredths, so bytes C4 09 read 2500 and give 25.0.
      this.Temperature = BinaryPrimitives.ReadInt16LittleEndian(temp) / 100.0;
    }
    if (len > 5) {
      var speed = Data
        .Skip(4)
        .Take(2)
        .ToArray();

      this.Speed = BinaryPrimitives.ReadUInt16LittleEndian(speed) / 100.0;
    }
    // The timestamp needs at least ten bytes.
    if (len > 9) {
      var ts = Data
        .Skip(6)
        .Take(4)
        .ToArray();

      this.Timestamp = BinaryPrimitives.ReadUInt32LittleEndian(ts);
    }
  }
}
