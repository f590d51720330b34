/*
 * A packet is framed as a header byte, frame type, function, one length byte, the data and a
 * two-byte CRC. Read parses that layout and Write emits it. Subclasses fill Data and override
 * ProcessData to decode it.
 */
using Contracts;
using System.IO;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class BasePacketModel : BaseBinarized
{
  public byte Header { get => 0xfe; }
  public FrameType FrameType { get; protected set; }
  public Function Function { get; protected set; }

  public byte[]? Data { get; set; } = null;
  public byte[]? CRC { get; private set; } = null;

  public override void Read(BinaryReader reader)
  {
    byte header = reader.ReadByte();
    // A wrong header stops parsing and leaves the rest of the frame unread.
    if (header != this.Header) {
      return;
    }
    this.FrameType = (FrameType)reader.ReadByte();
    this.Function = (Function)reader.ReadByte();
    var len = reader.ReadByte();
    if (len > 0) {
      this.Data = reader.ReadBytes(len);
    }
    this.CRC = reader.ReadBytes(2);
  }
  public override void Write(BinaryWriter writer)
  {
    writer.Write(this.Header);
    writer.Write((byte)this.FrameType);
    writer.Write((byte)this.Function);
    var len = this.Data?.Length ?? 0;
    if (len <= 0) {
      len = 1;
    }
    writer.Write((byte)len);
    // When Data is null, one zero byte is sent to match the length of 1.
    var pdata = this.Data ?? new byte[len];
    writer.Write(pdata);
    // The CRC covers only the data bytes, not the header, type, function or length.
    this.CRC = CheckSum.GetCrc16(pdata);
    writer.Write(this.CRC);
  }
  public virtual void ProcessData()
  { }
}
