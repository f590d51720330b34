// Device stand-in program (not the scanners' firmware): plays one scanner model on loopback so
// that the client libraries, the example and ScanViewer run on a machine without the device.
// Each mode speaks its model's protocol as the model's client library implements it, keeps the
// parameters it is given and streams scans of the Scene.
//   dotnet run --project stubs/ScannerStandIn -- <model> [port...] [--wall metres]
using System.Globalization;

namespace ScannerStandIn;

/// <summary>
/// One device mode: Start opens its sockets on 127.0.0.1 and returns; Dispose closes them.
/// </summary>
public interface IStandIn : IDisposable
{
    void Start();
}

/// <summary>
/// What every mode scans: a flat wall square to the scanner's 0° direction, Distance metres away.
/// </summary>
public class Scene
{
    public Scene(double distance = 2.0)
    {
        Distance = distance;
    }

    public double Distance { get; }

    /// <summary>
    /// Range in metres along a ray at the given angle in degrees from the 0° direction, or 0
    /// where the ray does not meet the wall within twenty times its distance.
    /// </summary>
    public double Range(double angleDegrees)
    {
        var cos = Math.Cos(angleDegrees * Math.PI / 180);
        return cos > 0.05 ? Distance / cos : 0;
    }
}

public static class Program
{
    /// <summary>
    /// The mode of a model name, with the ports given (none: the mode's defaults).
    /// </summary>
    public static IStandIn Create(string model, int[] ports, Scene scene)
    {
        switch (model.ToUpperInvariant())
        {
            case "LSD102A":
                return new LSD102AStandIn(ports.Length > 0 ? ports[0] : LSD102ALib.Sdk.Sdk.DefaultPort, scene);
            case "XTL302":
                return new XTL302StandIn(ports.Length > 0 ? ports[0] : 8010, scene);
            case "PAVO2":
                return new Pavo2StandIn(ports.Length > 0 ? ports[0] : 8020, scene);
            case "LSHS1":
                return new LSHS1StandIn(ports, scene);
            case "CX1S3":
                return new CX1S3StandIn(ports, scene);
            case "GL":
                return new GLStandIn(ports, scene);
            case "3IT1":
                return new _3iT1StandIn(ports, scene);
            case "ILSF13":
                return new ILSF13StandIn(ports.Length > 0 ? ports[0] : 4001, scene);
            case "SICKLMC5XX":
                return new SickLmc5xxStandIn(ports.Length > 0 ? ports[0] : 2111, scene);
            default:
                return null;
        }
    }

    public static int Main(string[] args)
    {
        var wall = Array.IndexOf(args, "--wall");
        var scene = new Scene(wall >= 0 && wall + 1 < args.Length ? double.Parse(args[wall + 1], CultureInfo.InvariantCulture) : 2.0);
        var ports = args.Skip(1).Where((a, i) => i + 1 != wall && i + 1 != wall + 1).Select(int.Parse).ToArray();
        using var standIn = args.Length > 0 ? Create(args[0], ports, scene) : null;
        if (standIn == null)
        {
            Console.Error.WriteLine("usage: ScannerStandIn <XTL302|Pavo2|SickLmc5xx|ILSF13|LSHS1|CX1S3|GL|3iT1|LSD102A> [port...] [--wall metres]");
            return 2;
        }

        standIn.Start();
        Console.WriteLine($"{args[0]} stand-in on 127.0.0.1, wall at {scene.Distance.ToString(CultureInfo.InvariantCulture)} m; Ctrl+C ends it.");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        stop.Wait();
        return 0;
    }
}
