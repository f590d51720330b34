// Stand-in for the 3iT1 scanner (a device stand-in, not the device's firmware): speaks LDCP as
// Torsator implements it. One TCP connection at a time, one JSON-RPC 2.0 object per line;
// settings/get (transport.oob.enabled: false, scan.frequency), settings/set, settings/persist,
// device/reboot (answers, then closes the connection), scan/startStreaming, scan/stopStreaming.
// While streaming it sends scan.frequency frames a second, each as notification/laserScan blocks
// 0..7 with base64 layer-0 ranges (uint16, machine byte order, 2 mm units, as _3iT1 scales them
// by 0.2 to centimetres) and intensities (one byte each). The fan is centred on the scene's 0°;
// the ray count follows the rate (2304, 1536, 1152 or 768 rays), a choice of this stand-in.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace ScannerStandIn;

public class _3iT1StandIn : IStandIn
{
    private readonly int _port;
    private readonly Scene _scene;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    private int _frequency = 10;

    public _3iT1StandIn(int[] ports, Scene scene)
    {
        _port = ports.Length > 0 ? ports[0] : 8040;
        _scene = scene;
        _listener = new TcpListener(IPAddress.Loopback, _port);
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
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token);
            }
            catch
            {
                return;
            }
            using (client)
            {
                await Serve(client);
            }
        }
    }

    private async Task Serve(TcpClient client)
    {
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        using var connection = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
        CancellationTokenSource streaming = null;
        try
        {
            string line;
            while ((line = await reader.ReadLineAsync(connection.Token)) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                // A line that is not valid JSON throws here, and the catch below ends the
                // connection with no reply. JSON-RPC 2.0 answers such a line with a -32700 parse
                // error and carries on.
                var request = JsonNode.Parse(line).AsObject();
                var method = (string)request["method"];
                var entry = (string)request["params"]?["entry"];
                JsonNode result = true;
                int error = 0;
                switch (method)
                {
                    case "settings/get" when entry == "transport.oob.enabled":
                        result = false;
                        break;
                    case "settings/get" when entry == "scan.frequency":
                        result = _frequency;
                        break;
                    case "settings/set" when entry == "scan.frequency":
                        _frequency = (int)request["params"]["value"];
                        break;
                    case "settings/persist":
                    case "device/reboot":
                        break;
                    case "scan/startStreaming":
                        if (streaming == null)
                        {
                            streaming = CancellationTokenSource.CreateLinkedTokenSource(connection.Token);
                            var token = streaming.Token;
                            _ = Task.Run(() => StreamScans(stream, token));
                        }
                        break;
                    case "scan/stopStreaming":
                        streaming?.Cancel();
                        streaming = null;
                        break;
                    default:
                        error = method != null && method.StartsWith("settings/") ? -32602 : -32601;
                        break;
                }
                // A request without an id, or with a string id, makes this int cast throw, and the
                // connection ends with no reply. JSON-RPC 2.0 allows string ids, and treats a
                // request without an id as a notification that is processed but never answered.
                var response = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = (int)request["id"] };
                if (error == 0)
                {
                    response["result"] = result;
                }
                else
                {
                    response["error"] = new JsonObject { ["code"] = error, ["message"] = method };
                }
                Send(stream, response);
                if (method == "device/reboot")
                {
                    break;
                }
            }
        }
        catch
        {
            // A dropped connection or a malformed line ends this connection only.
        }
        finally
        {
            streaming?.Cancel();
            connection.Cancel();
        }
    }

    private void Send(NetworkStream stream, JsonObject message)
    {
        var bytes = Encoding.ASCII.GetBytes(message.ToJsonString() + "\r\n");
        lock (stream)
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    private async Task StreamScans(NetworkStream stream, CancellationToken token)
    {
        var started = Environment.TickCount64;
        try
        {
            while (!token.IsCancellationRequested)
            {
                var frequency = Math.Max(1, _frequency);
                var (rays, step) = frequency <= 5 ? (2304, 0.12) : frequency <= 10 ? (1536, 0.18) : frequency <= 15 ? (1152, 0.23) : (768, 0.35);
                var timestamp = (uint)(Environment.TickCount64 - started);
                var perBlock = rays / 8;
                for (int block = 0; block < 8; block++)
                {
                    var ranges = new byte[perBlock * 2];
                    var intensities = new byte[perBlock];
                    for (int i = 0; i < perBlock; i++)
                    {
                        var angle = (block * perBlock + i) * step - (rays - 1) * step / 2;
                        var raw = (ushort)Math.Min(ushort.MaxValue, Math.Round(_scene.Range(angle) * 500));
                        BitConverter.GetBytes(raw).CopyTo(ranges, 2 * i);
                        intensities[i] = (byte)(raw == 0 ? 0 : 200);
                    }
                    Send(stream, new JsonObject
                    {
                        ["jsonrpc"] = "2.0",
                        ["method"] = "notification/laserScan",
                        ["params"] = new JsonObject
                        {
                            ["block"] = block,
                            ["timestamp"] = timestamp,
                            ["layers"] = new JsonArray(new JsonObject
                            {
                                ["ranges"] = Convert.ToBase64String(ranges),
                                ["intensities"] = Convert.ToBase64String(intensities)
                            })
                        }
                    });
                }
                await Task.Delay(1000 / frequency, token);
            }
        }
        catch
        {
            // Stopped, or the connection is gone.
        }
    }
}
