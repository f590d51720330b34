// Stand-in for the Pavo2 scanner (not its firmware): one TCP socket on 127.0.0.1 (default port
// 8020) speaking the packets of Pavo2Lib: header | version | length (big-endian) | payload |
// tail. A get (EB 90 B0 code) is answered with EB 90 B0 code and the int32 value; a set
// (EB 90 A0 code value) is kept while unlocked and not answered. While capture is on, frames
// EB 90 C0 00 of the Scene (2 mm distance units, intensity when on). Device angle a looks along
// the Scene's a - 90°, the direction the library gives the point.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using Pavo2Lib.Models;
using Pavo2Lib.Sdk;

namespace ScannerStandIn;

public class Pavo2StandIn : IStandIn
{
    private readonly TcpListener _listener;
    private readonly Scene _scene;
    private readonly CancellationTokenSource _stop = new();
    private readonly List<TcpClient> _clients = new();
    private readonly Dictionary<byte, int> _values = new();

    public Pavo2StandIn(int port, Scene scene)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _scene = scene;
        Set(Function.Lock, 0);
        Set(Function.Sn, 0x12AB00FF);
        Set(Function.Capture, 0);
        Set(Function.AngleRange, 4000 << 16 | 32000);
        Set(Function.AngleResolution, 8);
        Set(Function.MotorSpeed, 25);
        Set(Function.Intensity, 1);
        Set(Function.Echo, 0);
        Set(Function.Ip, 127 << 24 | 1);
        Set(Function.Port, port);
        Set(Function.OutdoorStrengthen, 0);
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(async () =>
        {
            while (!_stop.IsCancellationRequested)
            {
                var client = await _listener.AcceptTcpClientAsync(_stop.Token);
                lock (_clients) _clients.Add(client);
                _ = Task.Run(() => Talk(client));
            }
        });
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
        lock (_clients) _clients.ForEach(c => c.Close());
    }

    private int Get(Function function) => _values[Sdk.DataFlags[(int)function][3]];

    private void Set(Function function, int value) => _values[Sdk.DataFlags[(int)function][3]] = value;

    private void Talk(TcpClient client)
    {
        var stream = client.GetStream();
        var reader = new BinaryReader(stream);
        var writer = new BinaryWriter(stream);
        _ = Task.Run(() => Stream(writer));
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var request = new BasePacketModel();
                request.Read(reader);
                var data = request.Data;
                if (!request.IsValidHeader)
                {
                    break;
                }
                if (data == null || data.Length < 4)
                {
                    continue;
                }
                lock (_values)
                {
                    if (data[2] == Sdk.CmdGet)
                    {
                        var reply = data.Take(4).Concat(new byte[4]).ToArray();
                        BinaryPrimitives.WriteInt32BigEndian(reply.AsSpan(4), _values.GetValueOrDefault(data[3]));
                        Send(writer, reply);
                    }
                    else if (data[2] == Sdk.CmdSet && data.Length >= 8 && (data[3] == Sdk.DataFlags[(int)Function.Lock][3] || Get(Function.Lock) != 0))
                    {
                        _values[data[3]] = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(4));
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        lock (_values) Set(Function.Capture, 0);
        client.Close();
    }

    /// <summary>
    /// While capture is on, one frame per 1/RotateSpeed s over the angle range at the resolution.
    /// </summary>
    private void Stream(BinaryWriter writer)
    {
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var period = 20;
                lock (_values)
                {
                    if (Get(Function.Capture) > 0)
                    {
                        Send(writer, Frame());
                        period = 1000 / Math.Max(Get(Function.MotorSpeed), 1);
                    }
                }
                Thread.Sleep(period);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// EB 90 C0 00, 8 bytes, data type (0: intensity and distance), resolution, start and end
    /// angle in hundredths, the points and the 20-byte closing part opening with a timestamp (ms).
    /// </summary>
    private byte[] Frame()
    {
        var range = Get(Function.AngleRange);
        var start = (short)(range >> 16) / 100.0;
        var end = (short)range / 100.0;
        var resolution = Math.Max(Get(Function.AngleResolution), 1);
        var intensity = Get(Function.Intensity) > 0;
        var count = (int)Math.Round((end - start) * 100 / resolution) + 1;
        var size = intensity ? 4 : 2;
        var data = new byte[20 + count * size + 20];
        Sdk.DataFlags[(int)Function.Frame].CopyTo(data, 0);
        BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(12), (short)(intensity ? 0 : 1));
        BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(14), (short)resolution);
        BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(16), range);
        for (var i = 0; i < count; i++)
        {
            var raw = (short)Math.Min(Math.Round(_scene.Range(start + i * resolution / 100.0 - 90) * 500), short.MaxValue);
            if (intensity)
            {
                BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(20 + i * 4), (short)(raw > 0 ? 200 : 0));
            }
            BinaryPrimitives.WriteInt16BigEndian(data.AsSpan(20 + i * size + size - 2), raw);
        }
        BinaryPrimitives.WriteInt32BigEndian(data.AsSpan(data.Length - 20), (int)Environment.TickCount64);
        return data;
    }

    private static void Send(BinaryWriter writer, byte[] data)
    {
        lock (writer)
        {
            new BasePacketModel { Data = data }.Write(writer);
            writer.Flush();
        }
    }
}
