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

    var payload = new List<byte>();

    // An address that fails to parse or is no IPv4 is refused (FormatException), not sent as zero bytes.
    var addr = NetworkTools.IPv4Bytes(ip);
    payload.AddRange(addr);

    var msk = NetworkTools.IPv4Bytes(mask);
    payload.AddRange(msk);

    var gate = NetworkTools.IPv4Bytes(gateway);
    payload.AddRange(gate);

    // Port bytes follow machine byte order, read back as little-endian by GetIPResponseModel.
    payload.AddRange(System.BitConverter.GetBytes(port));

    Data = payload.ToArray();
  }
}
