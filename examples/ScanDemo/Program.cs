// Example: connects to one scanner with its model's library as ScanViewer does, prints its
// parameters, captures a few frames, stops and writes them to a CCP file.
//   dotnet run --project examples/ScanDemo -- <model> <host> <port...>
using System.Collections.Concurrent;
using Contracts;
using Contracts.Models;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Models;
using SyreRix.FormatProcessor.Shared;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: ScanDemo <XTL302|Pavo2|SickLmc5xx|ILSF13|LSHS1|CX1S3|GL|3iT1|LSD102A> <host> <port> [port2]");
    return 2;
}

var host = args[1];
var port = ushort.Parse(args[2]);
var port2 = args.Length > 3 ? ushort.Parse(args[3]) : port;
const ushort timeout = 5000;

// The clients are built as ScanViewer's ScannerViewModel.GetScanner builds them.
IClient device = args[0].ToUpperInvariant() switch
{
    "XTL302" => new XTL302Lib.Models.XTL302(host, port, timeout),
    "PAVO2" => new Pavo2Lib.Model.Pavo2(host, port, timeout),
    "LSD102A" => new LSD102ALib.Models.LSD102A(host, port, timeout),
    "LSHS1" => new LSHS1Lib.Models.LSHS1(port, port2, host, timeout),
    "SICKLMC5XX" => new SickLmc5xxLib.Models.SickLmc5xx(host, port, timeout),
    "GL" => new GLLib.Models.GL(host, port, timeout),
    "3IT1" => new _3iT1ScannerLib.Models._3iT1Scanner(host, port),
    "ILSF13" => new ILSF13Lib.Models.ILSF13(host, port, 0),
    "CX1S3" => new CX1S3Lib.Models.CX1S3(port, port2, host, timeout),
    _ => null
};
if (device == null)
{
    Console.Error.WriteLine($"Unknown model '{args[0]}'.");
    return 2;
}

var frames = new BlockingCollection<LaserScannerFrameModel>();
Events.DataReceivedEventHandler onData = (s, e) => frames.Add((LaserScannerFrameModel)((dynamic)e.Data).LaserScanerFrame);
Events.ErrorRaisedEventHandler onError = (s, e) => Console.Error.WriteLine($"Error: {e.ErrorText}");
device.DataReceived += onData;
device.ErrorRaised += onError;

if (!device.Connect())
{
    Console.Error.WriteLine($"No {args[0]} answers at {host}:{port}.");
    return 1;
}

object[] parameters = [];
device.GetActionParameters(ref parameters);
foreach (var parameter in parameters ?? [])
{
    Console.WriteLine($"{parameter.GetType().Name}: " + string.Join(", ", parameter.GetType().GetProperties().Select(p => $"{p.Name}={p.GetValue(parameter)}")));
}

device.StartAction();
var captured = new List<LaserScannerFrameModel>();
while (captured.Count < 3 && frames.TryTake(out var frame, TimeSpan.FromSeconds(10)))
{
    captured.Add(frame);
    var points = frame.Lines.SelectMany(l => l).ToList();
    // Rays with no return lie at the origin: the first points shown are those that hit something.
    Console.WriteLine($"Frame {captured.Count}: {points.Count} points, first: " +
        string.Join(" ", points.Where(p => p.X != 0 || p.Y != 0).Take(3).Select(p => $"({p.X:0.##}, {p.Y:0.##})")));
}
device.StopAction();
// As ScanViewer disconnects: unsubscribed first.
device.DataReceived -= onData;
device.ErrorRaised -= onError;
device.Disconnect();
if (captured.Count == 0)
{
    Console.Error.WriteLine($"No frames came from {args[0]} at {host}:{port}.");
    return 1;
}

// As ScannerViewModel.SaveCCP writes the recorded frames.
var ccp = new ContourCcpFormat { Contours = new List<IContour2D>() };
foreach (var frame in captured)
{
    ccp.Contours.Add(new ContourCcp
    {
        Timestamp = frame.Timestamp,
        Lines = frame.Lines.Select(l => l.Select(p => new Point2D(p.X, p.Y)).ToList()).ToList()
    });
}
var file = args[0] + ".ccp";
ccp.SaveToFile(file);
Console.WriteLine($"{captured.Count} frames written to {file}.");
return 0;
