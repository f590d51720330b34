using System.Collections.Generic;
using System.Net;
using Contracts.Tools;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class SetIPRequestModel : BasePacketModel
{
  /// <summary>
  /// Payload is 14 bytes: IP, mask, gateway as 4 bytes each, then the port.
  /// </summary>
  public SetIPRequestModel(string ip, string mask, string gateway, ushort port)
  {
    FrameType = FrameType.Request;
    Function = Function.SetIp;

    var tmp = new List<byte>();

    // An address that fails to parse or is no IPv4 is refused (FormatException), not sent as zero bytes.
    var addr = NetworkTools.IPv4Bytes(ip);
    tmp.AddRange(addr);

    var msk = NetworkTools.IPv4Bytes(mask);
    tmp.AddRange(msk);

    var gate = NetworkTools.IPv4Bytes(gateway);
    tmp.AddRange(gate);

    // Port bytes follow machine byte order, read back as little-endian by GetIPResponseModel.
    tmp.AddRange(System.BitConverter.GetBytes(port));

    Data = tmp.ToArray();
  }
}
