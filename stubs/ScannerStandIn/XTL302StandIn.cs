// Stand-in for the XTL302 scanner (not its firmware): one TCP socket on 127.0.0.1 (default port
// 8010) speaking the packets of XTL302Lib: FE | type | function | length | payload | CRC-16.
// Identify/authenticate (the password derived as IdentificationResponseModel does), state,
// scan and IP parameters kept as set; while measuring, revolutions of the Scene in stream packets
// (distance in mm, intensity), and heartbeats at all times. Device azimuth a looks along the
// Scene's a - 45°, the direction the library gives the point.
using System.Net;
using System.Net.Sockets;
using XTL302Lib.Enums;
using XTL302Lib.Models;

namespace ScannerStandIn;

public class XTL302StandIn : IStandIn
{
    private readonly TcpListener _listener;
    private readonly Scene _scene;
    private readonly CancellationTokenSource _stop = new();
    private readonly List<TcpClient> _clients = new();
    private DeviceState _state = DeviceState.Idle;
    private byte[] _scan = { 0, 0, 13, 1, 5, 30, 1 }; // start 0, end 269, 5 points/°, 30 r/s, intensity
    private byte[] _ip;

    public XTL302StandIn(int port, Scene scene)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _scene = scene;
        _ip = new byte[] { 127, 0, 0, 1, 255, 0, 0, 0, 127, 0, 0, 1 }.Concat(BitConverter.GetBytes((ushort)port)).ToArray();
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

    private void Talk(TcpClient client)
    {
        var stream = client.GetStream();
        var reader = new BinaryReader(stream);
        var writer = new BinaryWriter(stream);
        var identity = new BasePacketModel { Data = new byte[34] };
        _ = Task.Run(() => Stream(writer));
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var request = new BasePacketModel();
                request.Read(reader);
                byte[] reply;
                switch (request.Function)
                {
                    case Function.Identification:
                        reply = identity.Data;
                        Random.Shared.NextBytes(reply.AsSpan(0, 32));
                        reply[32] = 100;
                        break;
                    case Function.Authentication:
                        var password = new IdentificationResponseModel(identity);
                        password.ProcessData();
                        reply = new[] { (byte)(request.Data.Skip(8).SequenceEqual(password.Password) ? 1 : 0) };
                        break;
                    case Function.SendCommand:
                        _state = (DeviceState)request.Data[0];
                        reply = new[] { (byte)_state };
                        break;
                    case Function.GetMeasurementParameterOrMeasure2State:
                        reply = _scan;
                        break;
                    case Function.SetMeasurementParameter:
                        _scan = request.Data;
                        reply = new byte[] { 1 };
                        break;
                    case Function.GetIpOrMeasure1State:
                        reply = _ip;
                        break;
                    case Function.SetIp:
                        _ip = request.Data;
                        reply = new byte[] { 1 };
                        break;
                    default:
                        reply = new byte[] { 0 };
                        break;
                }
                Send(writer, FrameType.Response, request.Function, reply);
            }
        }
        catch (Exception)
        {
            _state = DeviceState.Idle;
            client.Close();
        }
    }

    /// <summary>
    /// Heartbeats every 200 ms; while measuring, one revolution per 1/RotateSpeed s from StartAngle
    /// to EndAngle at PointsPerDegree, as many points a packet as its one-byte length allows.
    /// </summary>
    private void Stream(BinaryWriter writer)
    {
        var beat = DateTime.MinValue;
        try
        {
            while (!_stop.IsCancellationRequested)
            {
                var scan = _scan;
                var start = BitConverter.ToUInt16(scan, 0);
                var end = BitConverter.ToUInt16(scan, 2);
                var perDegree = Math.Max((int)scan[4], 1);
                var intensity = scan[6] > 0;
                if (DateTime.Now - beat > TimeSpan.FromMilliseconds(200))
                {
                    beat = DateTime.Now;
                    var heartbeat = new byte[10];
                    heartbeat[0] = scan[4];
                    BitConverter.GetBytes((short)2500).CopyTo(heartbeat, 2);
                    BitConverter.GetBytes((ushort)(scan[5] * 100)).CopyTo(heartbeat, 4);
                    BitConverter.GetBytes((uint)Environment.TickCount).CopyTo(heartbeat, 6);
                    Send(writer, FrameType.Stream, Function.GetVersionOrHeartbeat, heartbeat);
                }
                if (_state == DeviceState.Measurement)
                {
                    var count = (end - start) * perDegree + 1;
                    var size = intensity ? 4 : 2;
                    var perPacket = (255 - 3) / size;
                    for (ushort index = 0; index * perPacket < count; index++)
                    {
                        var n = Math.Min(perPacket, count - index * perPacket);
                        var data = new byte[3 + n * size];
                        BitConverter.GetBytes(index).CopyTo(data, 0);
                        data[2] = (byte)n;
                        for (var i = 0; i < n; i++)
                        {
                            var angle = start + (double)(index * perPacket + i) / perDegree;
                            var mm = Math.Min(Math.Round(_scene.Range(angle - 45) * 1000), ushort.MaxValue);
                            BitConverter.GetBytes((ushort)mm).CopyTo(data, 3 + i * size);
                            if (intensity)
                            {
                                BitConverter.GetBytes((ushort)(mm > 0 ? 10000 : 0)).CopyTo(data, 3 + i * size + 2);
                            }
                        }
                        Send(writer, FrameType.Stream, intensity ? Function.GetMeasurementParameterOrMeasure2State : Function.GetIpOrMeasure1State, data);
                    }
                }
                Thread.Sleep(_state == DeviceState.Measurement ? 1000 / Math.Max((int)scan[5], 1) : 20);
            }
        }
        catch (Exception)
        {
        }
    }

    private static void Send(BinaryWriter writer, FrameType type, Function function, byte[] data)
    {
        lock (writer)
        {
            new Packet(type, function, data).Write(writer);
            writer.Flush();
        }
    }

    private class Packet : BasePacketModel
    {
        public Packet(FrameType type, Function function, byte[] data)
        {
            FrameType = type;
            Function = function;
            Data = data;
        }
    }
}
