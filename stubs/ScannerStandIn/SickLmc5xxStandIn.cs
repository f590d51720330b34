// Device stand-in for the SICK LMC5xx laser scanner (not the device's firmware): CoLa-A over TCP
// as SickLmc5xxLib implements it. Telegrams are STX, ASCII tokens split by single spaces, ETX;
// numbers are hex unless the library writes them in signed decimal. It answers the commands the
// library sends, keeps what is set, and after "sEN LMDscandata 1" pushes one "sSN LMDscandata"
// telegram per revolution (one encoder block, DIST1 in mm, RSSI1) computed from the Scene.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ScannerStandIn;

public class SickLmc5xxStandIn : IStandIn
{
    private readonly int _port;
    private readonly Scene _scene;
    private readonly CancellationTokenSource _cts = new();
    private readonly object _sync = new();
    private TcpListener _listener;

    // As LMPscancfg reports them: frequency in 1/100 Hz, resolution and angles in 1/10000 degree
    private int _frequency = 5000, _sectors = 1, _resolution = 1667, _startAngle = -50000, _stopAngle = 1850000;
    private byte[] _ip = { 127, 0, 0, 1 };
    private int _hostPort;
    private bool _measuring;

    public SickLmc5xxStandIn(int port, Scene scene)
    {
        _port = port;
        _hostPort = port;
        _scene = scene;
    }

    public void Start()
    {
        _listener = new TcpListener(IPAddress.Loopback, _port);
        _listener.Start();
        _ = AcceptAsync();
    }

    public void Dispose()
    {
        _cts.Cancel();
        _listener?.Stop();
    }

    private async Task AcceptAsync()
    {
        try
        {
            while (true)
            {
                var client = await _listener.AcceptTcpClientAsync(_cts.Token);
                _ = Task.Run(() => ServeAsync(client));
            }
        }
        catch (Exception)
        {
            // listener stopped
        }
    }

    /// <summary>
    /// One connection: telegrams in, replies out; scans pushed while the connection enabled them.
    /// </summary>
    private async Task ServeAsync(TcpClient client)
    {
        using (client)
        using (_cts.Token.Register(client.Close))
        {
            var stream = client.GetStream();
            var writeLock = new object();
            var streaming = false;
            var generation = 0;
            var telegram = new List<byte>();
            var buffer = new byte[4096];

            void Send(string text)
            {
                var bytes = new List<byte> { 0x02 };
                bytes.AddRange(Encoding.ASCII.GetBytes(text));
                bytes.Add(0x03);
                stream.Write(bytes.ToArray());
            }

            async Task PushScansAsync(int run)
            {
                var counter = 0;
                while (!_cts.IsCancellationRequested)
                {
                    int frequency;
                    lock (_sync)
                    {
                        frequency = _frequency;
                    }
                    await Task.Delay(Math.Max(1, 100000 / Math.Max(1, frequency)), _cts.Token);
                    lock (writeLock)
                    {
                        if (!streaming || run != generation)
                        {
                            return;
                        }
                        Send(ScanTelegram(++counter));
                    }
                }
            }

            try
            {
                int n;
                while ((n = await stream.ReadAsync(buffer, _cts.Token)) > 0)
                {
                    for (var i = 0; i < n; i++)
                    {
                        if (buffer[i] == 0x02)
                        {
                            telegram.Clear();
                        }
                        else if (buffer[i] != 0x03)
                        {
                            telegram.Add(buffer[i]);
                        }
                        else
                        {
                            var t = Encoding.ASCII.GetString(telegram.ToArray()).Split(' ');
                            lock (writeLock)
                            {
                                if (t.Length == 3 && t[0] == "sEN" && t[1] == "LMDscandata")
                                {
                                    var start = !streaming && t[2] == "1";
                                    streaming = t[2] == "1";
                                    Send($"sEA LMDscandata {t[2]}");
                                    if (start)
                                    {
                                        var run = ++generation;
                                        _ = Task.Run(() => PushScansAsync(run));
                                    }
                                }
                                else
                                {
                                    var reply = Answer(t);
                                    if (reply != null)
                                    {
                                        Send(reply);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // connection closed
            }
            finally
            {
                lock (writeLock)
                {
                    streaming = false;
                }
            }
        }
    }

    /// <summary>
    /// The reply to one command telegram (its tokens), or null for a command the library never sends.
    /// </summary>
    private string Answer(string[] t)
    {
        lock (_sync)
        {
            switch (t.Length > 1 ? t[0] + " " + t[1] : "")
            {
                case "sMN SetAccessMode":
                    return $"sAN SetAccessMode {(t.Length == 4 && t[3] == "F4724744" ? 1 : 0)}";
                case "sWN LMDscandatacfg":
                    return "sWA LMDscandatacfg";
                case "sRN STlms":
                    return $"sRA STlms {(_measuring ? 7 : 6)}";
                case "sMN LMCstartmeas":
                    _measuring = true;
                    return "sAN LMCstartmeas 0";
                case "sMN Run":
                    return "sAN Run 1";
                case "sMN LMCstopmeas":
                    _measuring = false;
                    return "sAN LMCstopmeas 0";
                case "sRN LMPscancfg":
                    return $"sRA LMPscancfg {_frequency:X} {_sectors:X} {_resolution:X} {_startAngle:X} {_stopAngle:X}";
                // This case and the other write commands take effect whatever access mode was set
                // before. A real LMC5xx refuses parameter writes until SetAccessMode has granted
                // an authorized user level.
                case "sMN mLMPsetscancfg":
                    var v = t.Skip(2).Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    (_frequency, _sectors, _resolution, _startAngle, _stopAngle) = (v[0], v[1], v[2], v[3], v[4]);
                    return $"sAN mLMPsetscancfg 0 {_frequency:X} {_sectors:X} {_resolution:X} {_startAngle:X} {_stopAngle:X}";
                case "sRN EIIpAddr":
                    return "sRA EIIpAddr " + string.Join(" ", _ip.Select(b => b.ToString("X2")));
                case "sWN EIIpAddr":
                    // The written address only changes what sRN EIIpAddr reports, and the listener
                    // stays on loopback at its port. A SICK device stores a written address as its
                    // own network setting.
                    _ip = t.Skip(2).Select(s => byte.Parse(s, NumberStyles.HexNumber)).ToArray();
                    return "sWA EIIpAddr";
                case "sRN EIHstPort":
                    return $"sRA EIHstPort {_hostPort:X4}";
                case "sWN EIHstPort":
                    _hostPort = int.Parse(t[2], CultureInfo.InvariantCulture);
                    return "sWA EIHstPort";
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// One scan of the Scene at the configured angles: ranges in mm (0 = no return), RSSI 8 bit.
    /// </summary>
    private string ScanTelegram(int counter)
    {
        int frequency, resolution, start, stop;
        lock (_sync)
        {
            (frequency, resolution, start, stop) = (_frequency, _resolution, _startAngle, _stopAngle);
        }
        var count = (stop - start) / resolution + 1;
        var ranges = new StringBuilder();
        var rssi = new StringBuilder();
        for (var i = 0; i < count; i++)
        {
            var mm = Math.Round(_scene.Range((start + i * resolution) / 10000.0) * 1000);
            var range = mm > ushort.MaxValue ? 0 : (int)mm;
            ranges.Append(' ').Append(range.ToString("X4"));
            rssi.Append(' ').Append((range > 0 ? 200 : 0).ToString("X2"));
        }
        var time = (uint)Environment.TickCount64;
        var channel = $"3F800000 00000000 {start:X} {resolution:X} {count:X}";
        return $"sSN LMDscandata 1 1 5A17 0 0 {counter:X} {counter:X} {time:X} {time:X} 0 0 0 0 0 {frequency:X} {count * frequency / 100:X} "
            + $"1 0 0 1 DIST1 {channel}{ranges} 1 RSSI1 {channel}{rssi} 0 0 0 0 0";
    }
}
