using System.Collections.Generic;
using System.Net;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class AuthenticationRequestModel : BasePacketModel
{
  /// <summary>
  /// Payload is 4 address bytes, local port, remote port, then the password bytes, 8 bytes plus the
  /// password length.
  /// </summary>
  public AuthenticationRequestModel(string ip, ushort localPort, ushort remotePort, byte[] password)
  {
    FrameType = FrameType.Request;
    Function = Function.Authentication;

    var tmp = new List<byte>();

    var addr = new byte[4];

    // An unparsable IP is sent as four zero bytes.
    if (IPAddress.TryParse(ip, out var address)) {
      addr = address.GetAddressBytes();
    }

    tmp.AddRange(addr);
    // Ports are written in machine byte order.
    tmp.AddRange(System.BitConverter.GetBytes(localPort));
    tmp.AddRange(System.BitConverter.GetBytes(remotePort));
    tmp.AddRange(password);

    Data = tmp.ToArray();
  }
}
