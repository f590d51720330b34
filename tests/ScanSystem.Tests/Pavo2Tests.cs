using System.Collections.Concurrent;
using System.Net.Sockets;
using Pavo2Lib.Model;
using ScannerStandIn;
using Xunit;

namespace ScanSystem.Tests;

public class Pavo2Tests
{
    private const int Port = 28020;

    [Theory]
    [InlineData(true, 0.08)]
    [InlineData(false, 0.16)]
    public void WholeCycleSetsParametersAndScansTheWall(bool intensity, double resolution)
    {
        using var standIn = Program.Create("PAVO2", new[] { Port }, new Scene(1.5));
        standIn.Start();
        using var device = new Pavo2("127.0.0.1", Port, 5000);
        var frames = new BlockingCollection<Pavo2ScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((Pavo2ScannerFrameModel)e.Data);

        Assert.True(device.Connect());
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal(320, Assert.IsType<Pavo2ScannerParametersModel>(parameters[0]).EndAngle);
        var scan = new Pavo2ScannerParametersModel { RotateSpeed = 20, AngleResolution = resolution, StartAngle = 45, EndAngle = 125, IsOutdoor = !intensity, IsEcho = intensity, IsIntensity = intensity };
        var network = new Pavo2NetworkParametersModel { Ip = "127.0.0.2", Port = 8021 };
        Assert.True(device.SetActionParameters(scan, network));
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equivalent(scan, parameters[0], strict: true);
        Assert.Equivalent(network, parameters[1], strict: true);

        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out var frame, 5000));
        Assert.True(device.StopAction());
        Assert.True(device.Disconnect());

        // Centimetres; device angle a lies along a - 90° of the frame, so the wall is at X = 150.
        var points = frame.LaserScanerFrame.Lines[0];
        Assert.Equal((int)Math.Round(80 / resolution) + 1, points.Count);
        for (var i = 0; i < points.Count; i++)
        {
            var angle = (45 + i * resolution - 90) * Math.PI / 180;
            Assert.Equal(150, points[i].X, 0.15);
            Assert.Equal(150 * Math.Tan(angle), points[i].Y, 0.3);
            Assert.Equal(intensity ? 100 : 0, points[i].Intensity);
        }
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFails()
    {
        var port = Loopback.ClosedPort();
        using var device = new Pavo2("127.0.0.1", port, 2000);
        var errors = new List<string>();
        device.ErrorRaised += (s, e) => errors.Add(e.ErrorText);

        Assert.False(device.Connect());
        Assert.False(device.IsConnected);
        Assert.Single(errors);
    }
}
