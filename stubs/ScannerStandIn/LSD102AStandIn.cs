// Device stand-in for the LSD102A scanner (not the device's firmware): speaks the project's own
// TCP exchange exactly as LSD102ALib/Models/LSD102A.cs implements it, on 127.0.0.1 (port
// 8050 by default). It keeps the parameters it is given (a new address or port is reported by the
// next get and answered "applied after restart", while it goes on listening where it started) and,
// while the stream is on, sends RotateSpeed scans of the Scene per second.
using System.Net;
using System.Net.Sockets;
using LSD102ALib.Models;
using LSD102ALib.Sdk;

namespace ScannerStandIn;

public sealed class LSD102AStandIn : IStandIn
{
    private readonly Scene _scene;
    private readonly TcpListener _listener;
    private readonly List<TcpClient> _clients = new();

    // Parameters as the device keeps them: angles in hundredths of a degree.
    private readonly object _locker = new();
    private ushort _speed = 50, _resolution = 25;
    private int _start = -13500, _end = 13500;
    private readonly int _correction = 0;
    private byte[] _ip = { 127, 0, 0, 1 };
    private ushort _port;

    public LSD102AStandIn(int port, Scene scene)
    {
        _scene = scene;
        _port = (ushort)port;
        _listener = new TcpListener(IPAddress.Loopback, port);
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(Accept);
    }

    public void Dispose()
    {
        _listener.Stop();
        lock (_clients)
        {
            foreach (var client in _clients)
                client.Dispose();
        }
    }

    private async Task Accept()
    {
        try
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync();
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }
        catch (Exception)
        {
            // the listener was stopped
        }
    }

    /// <summary>
    /// Answers one client's requests; frames and replies share its stream under one lock.
    /// </summary>
    private void Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var reader = new BinaryReader(stream);
        var writeLock = new object();
        Timer timer = null;
        try
        {
            while (true)
            {
                var request = new BasePacketModel();
                request.Read(reader);
                var reply = Answer(request);
                lock (writeLock)
                {
                    if (request.Command == Command.Stream)
                    {
                        timer?.Dispose();
                        timer = null;
                    }
                    stream.Write(new BasePacketModel(request.Command, reply).GetBytes());
                    if (request.Command == Command.Stream && request.Data[0] == 1)
                    {
                        timer = new Timer(_ =>
                        {
                            try
                            {
                                var frame = new BasePacketModel(Command.Frame, Scan()).GetBytes();
                                lock (writeLock)
                                {
                                    if (timer != null)
                                        stream.Write(frame);
                                }
                            }
                            catch (Exception)
                            {
                                // the client is gone
                            }
                        }, null, 0, 1000 / _speed);
                    }
                }
            }
        }
        catch (Exception)
        {
            // the client closed the connection or the stand-in was disposed
        }
        finally
        {
            lock (writeLock)
            {
                timer?.Dispose();
                timer = null;
            }
            client.Dispose();
        }
    }

    private byte[] Answer(BasePacketModel request)
    {
        var data = new BinaryReader(new MemoryStream(request.Data));
        var ms = new MemoryStream();
        var reply = new BinaryWriter(ms);
        lock (_locker)
        {
            switch (request.Command)
            {
                case Command.GetParameters:
                    reply.Write(_speed);
                    reply.Write(_resolution);
                    reply.Write(_start);
                    reply.Write(_end);
                    reply.Write(_correction);
                    reply.Write(_ip);
                    reply.Write(_port);
                    break;
                case Command.SetScanParameters:
                    var speed = data.ReadUInt16();
                    var resolution = data.ReadUInt16();
                    var start = data.ReadInt32();
                    var end = data.ReadInt32();
                    if (speed == 0 || resolution == 0 || end <= start)
                    {
                        reply.Write(Sdk.Refused);
                        break;
                    }
                    (_speed, _resolution, _start, _end) = (speed, resolution, start, end);
                    reply.Write(Sdk.Applied);
                    break;
                case Command.SetNetworkParameters:
                    var ip = data.ReadBytes(4);
                    var port = data.ReadUInt16();
                    var changed = !ip.SequenceEqual(_ip) || port != _port;
                    (_ip, _port) = (ip, port);
                    reply.Write(changed ? Sdk.AppliedAfterRestart : Sdk.Applied);
                    break;
                case Command.Stream:
                    reply.Write(Sdk.Applied);
                    break;
                default:
                    reply.Write(Sdk.Refused);
                    break;
            }
        }
        reply.Flush();
        return ms.ToArray();
    }

    /// <summary>
    /// One scan from the start to the end angle: per point the range in mm (0: no return or
    /// beyond 65.535 m) and an intensity of 255 x cos of the incidence on the wall.
    /// </summary>
    private byte[] Scan()
    {
        var ms = new MemoryStream();
        var frame = new BinaryWriter(ms);
        lock (_locker)
        {
            var count = (_end - _start) / _resolution + 1;
            frame.Write(_start);
            frame.Write(_resolution);
            frame.Write((ushort)count);
            for (var i = 0; i < count; i++)
            {
                var range = _scene.Range((_start + i * _resolution) / Sdk.AngleScale);
                var mm = range * 1000 < ushort.MaxValue ? (ushort)Math.Round(range * 1000) : (ushort)0;
                frame.Write(mm);
                frame.Write(mm > 0 ? (byte)Math.Round(255 * _scene.Distance / range) : (byte)0);
            }
        }
        frame.Flush();
        return ms.ToArray();
    }
}
