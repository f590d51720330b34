// Stand-in for the LSHS1 scanner (a device stand-in, not the device's firmware): speaks UDP as
// LSHS1Lib implements it. From 127.0.0.1:2368 it sends a parameter packet (1206 bytes,
// Sdk.GetParametersHeader, then speed x15, device IP, host IP, MAC, MSOP and DIFOP ports, rotation
// and packet-sent words at payload offsets 46 and 50) twice a second to the host's DIFOP port, and
// it applies a write packet (Sdk.SetParametersHeader, the same fields, rotation and packet-sent at
// packet offsets 46 and 50) sent to that port. From 127.0.0.1:2369 it sends data packets (1206
// bytes, 172 blocks of 7 bytes: 0, azimuth in 0.01°, distance in centimetres and 1/256, intensity) to
// the host's MSOP port: one turn at 0.5° steps per 1/(speed/15) s, only the rays that meet the wall.
// It keeps the ports and addresses it is given but always sends to 127.0.0.1 at the start ports.
//   ScannerStandIn LSHS1 [msop difop]   (host ports, defaults 6699 7788)
using LSHS1Lib.Sdk;

namespace ScannerStandIn;

public class LSHS1StandIn : UdpScannerStandIn
{
    public LSHS1StandIn(int[] ports, Scene scene)
        : base(ports, 6699, 7788, scene, Sdk.GetParametersHeader, Sdk.SetParametersHeader, Sdk.GetSetParametersTail,
            [0x48, 0x51], 15, 46, 50)
    {
    }

    protected override int DataSize => 1206;

    protected override int BlockSize => 7;

    protected override int BlocksPerPacket => 172;
}
