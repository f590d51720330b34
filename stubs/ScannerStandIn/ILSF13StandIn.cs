// Device stand-in for the ILSF13 laser scanner (not the device's firmware), speaking the packets
// of ILSF13Lib: AA 88 88 AA | command (2) | length int32 BE (data + 15) | data | XOR of all
// before | 88 AA AA 88; a reply's command is the request's first byte + 0x10. The parameter port
// (4002, fixed in the library) answers get config, get network, rotate speed, angle range, IP and
// port; the data port streams frame packets (D5 01) of the Scene to every client, unrequested,
// one per frame interval. Distances are in cm (the library passes them on unscaled), 0 = no return.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using ILSF13Lib.Sdk;

namespace ScannerStandIn;

public class ILSF13StandIn : IStandIn
{
    private const int ParameterPort = 4002;

    private readonly int _dataPort;
    private readonly Scene _scene;
    private readonly CancellationTokenSource _cts = new();
    private readonly object _sync = new();
    private TcpListener _dataListener, _parameterListener;

    // Frame interval in ms (1000 / rotate speed), angles in 1/100 degree, as the get config reply holds them
    private uint _interval = 20;
    private short _startAngle = -4500, _stopAngle = 22500;
    private byte[] _ip = { 127, 0, 0, 1 };
    private ushort _port;

    public ILSF13StandIn(int dataPort, Scene scene)
    {
        _dataPort = dataPort;
        _port = (ushort)dataPort;
        _scene = scene;
    }

    public void Start()
    {
        _dataListener = new TcpListener(IPAddress.Loopback, _dataPort);
        _parameterListener = new TcpListener(IPAddress.Loopback, ParameterPort);
        _dataListener.Start();
        _parameterListener.Start();
        _ = AcceptAsync(_dataListener, StreamFramesAsync);
        _ = AcceptAsync(_parameterListener, AnswerAsync);
    }

    public void Dispose()
    {
        _cts.Cancel();
        _dataListener?.Stop();
        _parameterListener?.Stop();
    }

    private async Task AcceptAsync(TcpListener listener, Func<NetworkStream, Task> serve)
    {
        try
        {
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync(_cts.Token);
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (_cts.Token.Register(client.Close))
                    {
                        try
                        {
                            await serve(client.GetStream());
                        }
                        catch (Exception)
                        {
                            // connection closed
                        }
                    }
                });
            }
        }
        catch (Exception)
        {
            // listener stopped
        }
    }

    private static byte[] Packet(byte first, byte second, byte[] data)
    {
        var length = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(length, data.Length + 15);
        var packet = new List<byte>(Sdk.Header) { first, second };
        packet.AddRange(length);
        packet.AddRange(data);
        packet.Add(packet.Aggregate((byte)0, (x, b) => (byte)(x ^ b)));
        packet.AddRange(Sdk.Tail);
        return packet.ToArray();
    }

    /// <summary>
    /// Parameter port: one reply per request packet.
    /// </summary>
    private async Task AnswerAsync(NetworkStream stream)
    {
        var head = new byte[10];
        while (true)
        {
            await stream.ReadExactlyAsync(head, _cts.Token);
            var rest = new byte[BinaryPrimitives.ReadInt32BigEndian(head.AsSpan(6)) - 10];
            await stream.ReadExactlyAsync(rest, _cts.Token);
            var data = rest.AsSpan(0, rest.Length - 5);
            var reply = new byte[] { 0 };
            lock (_sync)
            {
                switch ((head[4], head[5]))
                {
                    case (0xA2, 0x00):
                        reply = new byte[12];
                        reply[1] = 1;
                        BinaryPrimitives.WriteUInt32BigEndian(reply.AsSpan(2), _interval);
                        BinaryPrimitives.WriteInt16BigEndian(reply.AsSpan(6), _startAngle);
                        BinaryPrimitives.WriteInt16BigEndian(reply.AsSpan(8), _stopAngle);
                        reply[10] = 1;
                        break;
                    case (0xA4, 0x00):
                        reply = new byte[8];
                        _ip.CopyTo(reply, 0);
                        BinaryPrimitives.WriteUInt16BigEndian(reply.AsSpan(6), _port);
                        break;
                    case (0xA1, 0x03):
                        _interval = BinaryPrimitives.ReadUInt32BigEndian(data);
                        break;
                    case (0xA1, 0x04):
                        _startAngle = BinaryPrimitives.ReadInt16BigEndian(data);
                        _stopAngle = BinaryPrimitives.ReadInt16BigEndian(data.Slice(2));
                        break;
                    case (0xA3, 0x01):
                        _ip = data.Slice(0, 4).ToArray();
                        break;
                    case (0xA3, 0x02):
                        _port = BinaryPrimitives.ReadUInt16BigEndian(data.Slice(2));
                        break;
                    default:
                        continue;
                }
            }
            await stream.WriteAsync(Packet((byte)(head[4] + 0x10), head[5], reply), _cts.Token);
        }
    }

    /// <summary>
    /// Data port: a frame packet every frame interval. The resolution follows the rotate speed
    /// as ScanViewer pairs them: 25 Hz 0.1°, 50 Hz 0.125°, 100 Hz 0.25°.
    /// </summary>
    private async Task StreamFramesAsync(NetworkStream stream)
    {
        while (true)
        {
            uint interval;
            short start, stop;
            lock (_sync)
            {
                (interval, start, stop) = (_interval, _startAngle, _stopAngle);
            }
            await Task.Delay((int)Math.Max(1, interval), _cts.Token);

            var (code, resolution) = interval >= 40 ? (4, 0.1) : interval >= 20 ? (3, 0.125) : (2, 0.25);
            var count = (int)Math.Round((stop - start) / 100.0 / resolution) + 1;
            var data = new byte[8 + 2 * count + 1];
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(0), 1);
            BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(2), start);
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(4), (ushort)code);
            BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(6), (ushort)count);
            for (var i = 0; i < count; i++)
            {
                var cm = Math.Round(_scene.Range(start / 100.0 + i * resolution) * 100);
                BinaryPrimitives.WriteUInt16BigEndian(data.AsSpan(8 + 2 * i), cm > ushort.MaxValue ? (ushort)0 : (ushort)cm);
            }
            await stream.WriteAsync(Packet(0xD5, 0x01, data), _cts.Token);
        }
    }
}
