// Common part of the UDP scanner stand-ins, LSHS1StandIn and CX1S3StandIn (device stand-ins, not
// the devices' firmware). From 127.0.0.1:2368 it sends the parameter packet (1206 bytes: get header,
// speed, device IP, host IP, MAC, MSOP and DIFOP ports, the model's rotation words, tail) twice a
// second to the host's DIFOP port and applies the write packets sent to that port; from
// 127.0.0.1:2369 it sends the data packets of one turn at 0.5° steps, only the rays that meet the
// wall, to the host's MSOP port. A data block is 0, the azimuth in 0.01°, then per echo the
// distance in centimetres and 1/256 and an intensity.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace ScannerStandIn;

public abstract class UdpScannerStandIn : IStandIn
{
    private const int ParametersSize = 1206;

    private readonly IPEndPoint _hostMsop;
    private readonly IPEndPoint _hostDifop;
    private readonly Scene _scene;
    private readonly byte[] _setHeader;
    private readonly int _speedDivisor;
    private readonly int[] _rotationOffsets;
    private readonly UdpClient _difop = new(new IPEndPoint(IPAddress.Loopback, 2368));
    private readonly UdpClient _msop = new(new IPEndPoint(IPAddress.Loopback, 2369));
    private readonly CancellationTokenSource _stop = new();
    private readonly byte[] _parameters = new byte[ParametersSize];
    private Thread _difopThread;
    private Thread _msopThread;

    /// <param name="ports">The host's MSOP and DIFOP ports, where given; else msop and difop.</param>
    /// <param name="mac">The last two bytes of the device's MAC address.</param>
    /// <param name="speedDivisor">The speed word over the turns per second.</param>
    /// <param name="rotationOffsets">Where a write packet carries the words that the parameter
    /// packet shows 8 bytes further on.</param>
    protected UdpScannerStandIn(int[] ports, int msop, int difop, Scene scene, byte[] getHeader, byte[] setHeader,
        byte[] tail, byte[] mac, int speedDivisor, params int[] rotationOffsets)
    {
        _hostMsop = new IPEndPoint(IPAddress.Loopback, ports.Length > 0 ? ports[0] : msop);
        _hostDifop = new IPEndPoint(IPAddress.Loopback, ports.Length > 1 ? ports[1] : difop);
        _scene = scene;
        _setHeader = setHeader;
        _speedDivisor = speedDivisor;
        _rotationOffsets = rotationOffsets;
        getHeader.CopyTo(_parameters, 0);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(8), 600);
        new byte[] { 127, 0, 0, 1, 127, 0, 0, 1, 0x02, 0, 0, 0, mac[0], mac[1] }.CopyTo(_parameters, 10);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(24), (ushort)_hostMsop.Port);
        BinaryPrimitives.WriteUInt16BigEndian(_parameters.AsSpan(26), (ushort)_hostDifop.Port);
        tail.CopyTo(_parameters, ParametersSize - 2);
        _difop.Client.ReceiveTimeout = 100;
    }

    protected abstract int DataSize { get; }

    protected abstract int BlockSize { get; }

    protected abstract int BlocksPerPacket { get; }

    /// <summary>
    /// The step of a turn's first block: -1 where a turn begins with a marker block.
    /// </summary>
    protected virtual int FirstStep => 0;

    protected virtual void WriteBlock(Span<byte> block, int step, int distance)
    {
        block[0] = 0;
        BinaryPrimitives.WriteUInt16BigEndian(block.Slice(1), (ushort)(step * 50));
        for (var echo = 0; echo < block.Length / 4; echo++)
        {
            BinaryPrimitives.WriteUInt16BigEndian(block.Slice(3 + 4 * echo), (ushort)(distance >> 8));
            block[5 + 4 * echo] = (byte)distance;
            block[6 + 4 * echo] = (byte)(200 - 100 * echo);
        }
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
                if (write.Length == ParametersSize && write.AsSpan(0, 8).SequenceEqual(_setHeader))
                {
                    lock (_parameters)
                    {
                        Array.Copy(write, 8, _parameters, 8, 20);
                        foreach (var offset in _rotationOffsets)
                        {
                            Array.Copy(write, offset, _parameters, 8 + offset, 2);
                        }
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
        var packet = new byte[DataSize];
        var blocks = 0;
        while (!_stop.IsCancellationRequested)
        {
            double turnsPerSecond;
            lock (_parameters)
            {
                turnsPerSecond = Math.Max(1, BinaryPrimitives.ReadUInt16BigEndian(_parameters.AsSpan(8)) / (double)_speedDivisor);
            }
            for (var step = FirstStep; step < 720; step++)
            {
                var range = step < 0 ? 1 : _scene.Range(step * 0.5);
                if (range == 0)
                {
                    continue;
                }
                WriteBlock(packet.AsSpan(BlockSize * blocks++, BlockSize), step, (int)Math.Round(range * 100 * 256));
                if (blocks == BlocksPerPacket)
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
