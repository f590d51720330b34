// Stand-in for the LSHS1 scanner (a device stand-in, not the device's firmware): speaks UDP as
// 007_LSHS1Lib implements it. From 127.0.0.1:2368 it sends a parameter packet (1206 bytes,
// Sdk.GetParametersHeader, then speed x15, device IP, host IP, MAC, MSOP and DIFOP ports, rotation
// and packet-sent words at payload offsets 46 and 50) twice a second to the host's DIFOP port, and
// it applies a write packet (Sdk.SetParametersHeader, the same fields, rotation and packet-sent at
// packet offsets 46 and 50) sent to that port. From 127.0.0.1:2369 it sends data packets (1206
// bytes, 172 blocks of 7 bytes: 0, azimuth in 0.01°, distance in centimetres and 1/256, intensity) to
// the host's MSOP port: one turn at 0.5° steps per 1/(speed/15) s, only the rays that meet the wall.
// It keeps the ports and addresses it is given but always sends to 127.0.0.1 at the start ports.
//   ScannerStandIn LSHS1 [msop difop]   (host ports, defaults 6699 7788)
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using LSHS1Lib.Sdk;

namespace ScannerStandIn;

public class LSHS1StandIn : IStandIn
{
    private const int PacketSize = 1206;
    private const int BlocksPerPacket = 172;

    private readonly IPEndPoint _hostMsop;
    private readonly IPEndPoint _hostDifop;
    private readonly Scene _scene;
    private readonly UdpClient _difop = new(new IPEndPoint(IPAddress.Loopback, 2368));
    private readonly UdpClient _msop = new(new IPEndPoint(IPAddress.Loopback, 2369));
    private readonly CancellationTokenSource _stop = new();
    private readonly byte[] _parameters = new byte[PacketSize];
    private Thread _difopThread;
    private Thread _msopThread;

    public LSHS1StandIn(int[] ports, Scene scene)
    {
        _hostMsop = new IPEndPoint(IPAddress.Loopback, ports.Length > 0 ? ports[0] : 6699);
        _hostDifop = new IPEndPoint(IPAddress.Loopback, ports.Length > 1 ? ports[1] : 7788);
        _scene = scene;
        Sdk.GetParametersHeader.CopyTo(_parameters, 0);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(8), 600);
        new byte[] { 127, 0, 0, 1, 127, 0, 0, 1, 0x02, 0, 0, 0, 0x48, 0x51 }.CopyTo(_parameters, 10);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(24), (ushort)_hostMsop.Port);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(26), (ushort)_hostDifop.Port);
        Sdk.GetSetParametersTail.CopyTo(_parameters, PacketSize - 2);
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
                        _difop.Send(_parameters, PacketSize, _hostDifop);
                    }
                    next = DateTime.Now.AddMilliseconds(500);
                }
                var from = new IPEndPoint(IPAddress.Any, 0);
                var write = _difop.Receive(ref from);
                if (write.Length == PacketSize && write.AsSpan(0, 8).SequenceEqual(Sdk.SetParametersHeader))
                {
                    lock (_parameters)
                    {
                        Array.Copy(write, 8, _parameters, 8, 20);
                        Array.Copy(write, 46, _parameters, 8 + 46, 2);
                        Array.Copy(write, 50, _parameters, 8 + 50, 2);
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
        var packet = new byte[PacketSize];
        var blocks = 0;
        while (!_stop.IsCancellationRequested)
        {
            double turnsPerSecond;
            lock (_parameters)
            {
                turnsPerSecond = Math.Max(1, BinaryPrimitives.ReadUInt16BigEndian(_parameters.AsSpan(8)) / 15.0);
            }
            for (var step = 0; step < 720; step++)
            {
                var range = _scene.Range(step * 0.5);
                if (range == 0)
                {
                    continue;
                }
                var block = packet.AsSpan(7 * blocks++, 7);
                var distance = (int)Math.Round(range * 100 * 256);
                block[0] = 0;
                BinaryPrimitives.WriteUInt16BigEndian(block.Slice(1), (ushort)(step * 50));
                BinaryPrimitives.WriteUInt16BigEndian(block.Slice(3), (ushort)(distance >> 8));
                block[5] = (byte)distance;
                block[6] = 100;
                if (blocks == BlocksPerPacket)
                {
                    try
                    {
                        _msop.Send(packet, PacketSize, _hostMsop);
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
