/*
 * Decodes a reply payload made of three 4-byte dotted addresses followed by a little-endian 16-bit
 * port. Each property is filled only when enough bytes are present.
 */
using System.Buffers.Binary;
using System.Linq;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class GetIPResponseModel : BasePacketModel
{
  public string? IP { get; set; } = null;
  public string? Mask { get; set; } = null;
  public string? Gateway { get; set; } = null;
  public ushort Port { get; set; } = 0;

  public GetIPResponseModel(BasePacketModel parent)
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

    var len = Data.Length;

    if (len > 0) {
      this.IP = Data
        .Take(4)
        .Select(i => i.ToString())
        .Aggregate((a, b) => a + "." + b);
    }

    if (len > 4) {
      this.Mask = Data
        .Skip(4)
        .Take(4)
        .Select(i => i.ToString())
        .Aggregate((a, b) => a + "." + b);
    }

    if (len > 8) {
      this.Gateway = Data
        .Skip(8)
        .Take(4)
        .Select(i => i.ToString())
        .Aggregate((a, b) => a + "." + b);
    }

    // The port needs at least 14 bytes; bytes 50 00 read as 80.
    if (len > 13) {
      var port = Data
        .Skip(12)
        .Take(2)
        .ToArray();

      this.Port = BinaryPrimitives.ReadUInt16LittleEndian(port);
    }
  }
}
