// Stand-in for the CX1S3 scanner (a device stand-in, not the device's firmware): speaks UDP as
// CX1S3Lib implements it. From 127.0.0.1:2368 it sends a parameter packet (1206 bytes,
// Sdk.GetParametersHeader, then speed x20 (600..3000), device IP, host IP, MAC, MSOP and DIFOP
// ports, rotation word at payload offset 40) twice a second to the host's DIFOP port, and it
// applies a write packet (Sdk.SetParametersHeader, the same fields, rotation word at packet offset
// 40) sent to that port. From 127.0.0.1:2369 it sends data packets (1212 bytes) to the host's MSOP
// port: single echo 171 blocks of 7 bytes (0, azimuth in 0.01°, distance in centimetres and 1/256,
// intensity), double echo 109 blocks of 11 bytes (a second distance and intensity, here the same
// wall); each turn begins with a block holding Sdk.SingleEchoInitialFrame or DoubleEchoInitialFrame.
// One turn at 0.5° steps per 1/(speed/20) s, only the rays that meet the wall. It keeps the ports
// and addresses it is given but always sends to 127.0.0.1 at the start ports.
//   ScannerStandIn CX1S3 [msop difop [echoes]]   (host ports, defaults 6698 7787; echoes 1 or 2)
using CX1S3Lib.Sdk;

namespace ScannerStandIn;

public class CX1S3StandIn : UdpScannerStandIn
{
    private readonly bool _doubleEcho;

    public CX1S3StandIn(int[] ports, Scene scene)
        : base(ports, 6698, 7787, scene, Sdk.GetParametersHeader, Sdk.SetParametersHeader, Sdk.GetSetParametersTail,
            [0xC1, 0x53], 20, 40)
    {
        _doubleEcho = ports.Length > 2 && ports[2] == 2;
    }

    protected override int DataSize => 1212;

    protected override int BlockSize => _doubleEcho ? 11 : 7;

    protected override int BlocksPerPacket => _doubleEcho ? 109 : 171;

    protected override int FirstStep => -1;

    protected override void WriteBlock(Span<byte> block, int step, int distance)
    {
        if (step < 0)
        {
            (_doubleEcho ? Sdk.DoubleEchoInitialFrame : Sdk.SingleEchoInitialFrame).CopyTo(block);
        }
        else
        {
            base.WriteBlock(block, step, distance);
        }
    }
}
