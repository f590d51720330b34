using System.Collections.Generic;
using System.Net;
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

    var addr = new byte[4];

    // Any address that fails to parse is sent as four zero bytes, without error.
    if (IPAddress.TryParse(ip, out var address)) {
      addr = address.GetAddressBytes();
    }
    tmp.AddRange(addr);

    var msk = new byte[4];

    if (IPAddress.TryParse(mask, out var maskd)) {
      msk = maskd.GetAddressBytes();
    }
    tmp.AddRange(msk);

    var gate = new byte[4];

    if (IPAddress.TryParse(gateway, out var gatewayd)) {
      gate = gatewayd.GetAddressBytes();
    }
    tmp.AddRange(gate);

    // Port bytes follow machine byte order, read back as little-endian by GetIPResponseModel.
    tmp.AddRange(System.BitConverter.GetBytes(port));

    Data = tmp.ToArray();
  }
}
