using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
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

    // An address that fails to parse or is no IPv4 is refused, not sent as zero bytes.
    if (!IPAddress.TryParse(ip, out var address) || address.AddressFamily != AddressFamily.InterNetwork) {
      throw new FormatException($"{ip}: an IPv4 address is required.");
    }
    addr = address.GetAddressBytes();
    tmp.AddRange(addr);

    var msk = new byte[4];

    if (!IPAddress.TryParse(mask, out var maskd) || maskd.AddressFamily != AddressFamily.InterNetwork) {
      throw new FormatException($"{mask}: an IPv4 mask is required.");
    }
    msk = maskd.GetAddressBytes();
    tmp.AddRange(msk);

    var gate = new byte[4];

    if (!IPAddress.TryParse(gateway, out var gatewayd) || gatewayd.AddressFamily != AddressFamily.InterNetwork) {
      throw new FormatException($"{gateway}: an IPv4 address is required.");
    }
    gate = gatewayd.GetAddressBytes();
    tmp.AddRange(gate);

    // Port bytes follow machine byte order, read back as little-endian by GetIPResponseModel.
    tmp.AddRange(System.BitConverter.GetBytes(port));

    Data = tmp.ToArray();
  }
}
