// Stand-in for the CX1S3 scanner (a device stand-in, not the device's firmware): speaks UDP as
// 004_CX1S3Lib implements it. From 127.0.0.1:2368 it sends a parameter packet (1206 bytes,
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
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using CX1S3Lib.Sdk;

namespace ScannerStandIn;

public class CX1S3StandIn : IStandIn
{
    private const int ParametersSize = 1206;
    private const int DataSize = 1212;

    private readonly IPEndPoint _hostMsop;
    private readonly IPEndPoint _hostDifop;
    private readonly Scene _scene;
    private readonly bool _doubleEcho;
    private readonly UdpClient _difop = new(new IPEndPoint(IPAddress.Loopback, 2368));
    private readonly UdpClient _msop = new(new IPEndPoint(IPAddress.Loopback, 2369));
    private readonly CancellationTokenSource _stop = new();
    private readonly byte[] _parameters = new byte[ParametersSize];
    private Thread _difopThread;
    private Thread _msopThread;

    public CX1S3StandIn(int[] ports, Scene scene)
    {
        _hostMsop = new IPEndPoint(IPAddress.Loopback, ports.Length > 0 ? ports[0] : 6698);
        _hostDifop = new IPEndPoint(IPAddress.Loopback, ports.Length > 1 ? ports[1] : 7787);
        _doubleEcho = ports.Length > 2 && ports[2] == 2;
        _scene = scene;
        Sdk.GetParametersHeader.CopyTo(_parameters, 0);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(8), 600);
        new byte[] { 127, 0, 0, 1, 127, 0, 0, 1, 0x02, 0, 0, 0, 0xC1, 0x53 }.CopyTo(_parameters, 10);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(24), (ushort)_hostMsop.Port);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(26), (ushort)_hostDifop.Port);
        Sdk.GetSetParametersTail.CopyTo(_parameters, ParametersSize - 2);
        _difop.Client.ReceiveTimeout = 100;
    }

    public void Start()
    {
        _difopThread = new Thread(DifopLoop) { IsBackground = true };
        _msopThread = new Thread(MsopLoop) { IsBackground = true };
        _difopThread.Start();
        _msopThread.Start();
    }

    public void Dispose()
    {
        _stop.Cancel();
        _difopThread?.Join();
        _msopThread?.Join();
        _difop.Dispose();
        _msop.Dispose();
    }

    private void DifopLoop()
    {
        var next = DateTime.MinValue;
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                if (DateTime.Now >= next)
                {
                    lock (_parameters)
                    {
                        _difop.Send(_parameters, ParametersSize, _hostDifop);
                    }
                    next = DateTime.Now.AddMilliseconds(500);
                }
                var from = new IPEndPoint(IPAddress.Any, 0);
                var write = _difop.Receive(ref from);
                if (write.Length == ParametersSize && write.AsSpan(0, 8).SequenceEqual(Sdk.SetParametersHeader))
                {
                    lock (_parameters)
                    {
                        Array.Copy(write, 8, _parameters, 8, 20);
                        Array.Copy(write, 40, _parameters, 8 + 40, 2);
                    }
                }
            }
            catch (SocketException)
            {
                // receive timeout, or the host's port not open yet
            }
        }
    }

    private void MsopLoop()
    {
        var size = _doubleEcho ? 11 : 7;
        var blocksPerPacket = _doubleEcho ? 109 : 171;
        var marker = _doubleEcho ? Sdk.DoubleEchoInitialFrame : Sdk.SingleEchoInitialFrame;
        var packet = new byte[DataSize];
        var blocks = 0;
        while (!_stop.IsCancellationRequested)
        {
            double turnsPerSecond;
            lock (_parameters)
            {
                turnsPerSecond = Math.Max(1, BinaryPrimitives.ReadUInt16BigEndian(_parameters.AsSpan(8)) / 20.0);
            }
            for (var step = -1; step < 720; step++)
            {
                var range = step < 0 ? 1 : _scene.Range(step * 0.5);
                if (range == 0)
                {
                    continue;
                }
                var block = packet.AsSpan(size * blocks++, size);
                if (step < 0)
                {
                    marker.CopyTo(block);
                }
                else
                {
                    var distance = (int)Math.Round(range * 100 * 256);
                    block[0] = 0;
                    BinaryPrimitives.WriteUInt16BigEndian(block.Slice(1), (ushort)(step * 50));
                    for (var echo = 0; echo < size / 4; echo++)
                    {
                        BinaryPrimitives.WriteUInt16BigEndian(block.Slice(3 + 4 * echo), (ushort)(distance >> 8));
                        block[5 + 4 * echo] = (byte)distance;
                        block[6 + 4 * echo] = (byte)(200 - 100 * echo);
                    }
                }
                if (blocks == blocksPerPacket)
                {
                    try
                    {
                        _msop.Send(packet, DataSize, _hostMsop);
                    }
                    catch (SocketException)
                    {
                    }
                    blocks = 0;
                }
            }
            _stop.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(1 / turnsPerSecond));
        }
    }
}
