// Stand-in for the GL scanner (a device stand-in, not the device's firmware): accepts TCP
// connections and streams type-110 frames in the layout stubs/Ladar2d's Parse110 reads (see the
// top of stubs/Ladar2d/Ladar2d.cs), 10 a second, computed from the Scene: 541 beams from -135°
// to +135° in 0.5° steps around the scene's 0° direction, one wave, ranges in millimetres.
using System.Net;
using System.Net.Sockets;

namespace ScannerStandIn;

public class GLStandIn : IStandIn
{
    private const int Beams = 541;
    private const double AngleMin = -135, AngleStep = 0.5;
    private readonly Scene _scene;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();

    public GLStandIn(int[] ports, Scene scene)
    {
        _scene = scene;
        _listener = new TcpListener(IPAddress.Loopback, ports.Length > 0 ? ports[0] : 8030);
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(AcceptLoop);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                var client = await _listener.AcceptTcpClientAsync(_stop.Token);
                _ = Task.Run(() => Stream(client));
            }
            catch
            {
                return;
            }
        }
    }

    private async Task Stream(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                while (!_stop.IsCancellationRequested)
                {
                    await stream.WriteAsync(Frame(), _stop.Token);
                    await Task.Delay(100, _stop.Token);
                }
            }
            catch
            {
                // The client went away or the stand-in stopped.
            }
        }
    }

    private byte[] Frame()
    {
        var frame = new byte[8 + 11 + Beams * 3];
        frame[0] = 0xAA;
        frame[1] = 0x55;
        BitConverter.GetBytes((ushort)110).CopyTo(frame, 2);
        BitConverter.GetBytes((uint)frame.Length).CopyTo(frame, 4);
        BitConverter.GetBytes((float)(AngleMin * Math.PI / 180)).CopyTo(frame, 8);
        BitConverter.GetBytes((float)(AngleStep * Math.PI / 180)).CopyTo(frame, 12);
        BitConverter.GetBytes((ushort)Beams).CopyTo(frame, 16);
        frame[18] = 1;
        for (int i = 0; i < Beams; i++)
        {
            var range = (ushort)Math.Min(ushort.MaxValue, Math.Round(_scene.Range(AngleMin + i * AngleStep) * 1000));
            BitConverter.GetBytes(range).CopyTo(frame, 19 + 2 * i);
            frame[19 + 2 * Beams + i] = (byte)(range == 0 ? 0 : 180);
        }
        return frame;
    }
}
