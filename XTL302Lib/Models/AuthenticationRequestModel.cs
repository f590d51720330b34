/*
 * Builds an authentication request whose payload is the address bytes, then both ports, then the
 * password bytes, in that order.
 */
using System.Collections.Generic;
using System.Net;
using XTL302Lib.Enums;

namespace XTL302Lib.Models;

public class AuthenticationRequestModel : BasePacketModel
{
  public AuthenticationRequestModel(string ip, ushort localPort, ushort remotePort, byte[] password)
  {
    FrameType = FrameType.Request;
    Function = Function.Authentication;

    var payload = new List<byte>();

    // If ip does not parse, four zero bytes are sent instead.
    var addr = new byte[4];

    if (IPAddress.TryParse(ip, out var address)) {
      addr = address.GetAddressBytes();
    }

    payload.AddRange(addr);
    // Ports are written in the machine's byte order.
    payload.AddRange(System.BitConverter.GetBytes(localPort));
    payload.AddRange(System.BitConverter.GetBytes(remotePort));
    payload.AddRange(password);

    Data = payload.ToArray();
  }
}
