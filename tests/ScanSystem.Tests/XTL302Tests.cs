using System.Collections.Concurrent;
using System.Net.Sockets;
using Contracts;
using ScannerStandIn;
using XTL302Lib.Models;
using Xunit;

namespace ScanSystem.Tests;

public class XTL302Tests
{
    private const int Port = 28010;

    [Theory]
    [InlineData(true, 4)]
    [InlineData(false, 2)]
    public void WholeCycleSetsParametersAndScansTheWall(bool intensity, byte perDegree)
    {
        using var standIn = Program.Create("XTL302", new[] { Port }, new Scene(1.5));
        standIn.Start();
        using var device = new XTL302("127.0.0.1", Port, 5000);
        var frames = new BlockingCollection<XTL302ScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((XTL302ScannerFrameModel)e.Data);

        Assert.True(device.Connect());
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal(269, Assert.IsType<XTL302ScannerParametersModel>(parameters[0]).EndAngle);
        var scan = new XTL302ScannerParametersModel { StartAngle = 10, EndAngle = 80, PointsPerDegree = perDegree, RotateSpeed = 20, EnableIntensity = intensity };
        var network = new XTL302NetworkParametersModel { Ip = "127.0.0.2", Mask = "255.255.0.0", Gateway = "127.0.0.3", Port = 8011 };
        Assert.True(device.SetActionParameters(scan, network));
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equivalent(scan, parameters[0], strict: true);
        Assert.Equivalent(network, parameters[1], strict: true);

        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out var frame, 5000));
        Assert.True(device.StopAction());
        Assert.True(device.Disconnect());

        // Centimetres; device azimuth a lies along a - 45° of the frame, so the wall is at X = 150.
        var points = frame.LaserScanerFrame.Lines[0];
        Assert.Equal(70 * perDegree + 1, points.Count);
        for (var i = 0; i < points.Count; i++)
        {
            var angle = (10.0 + (double)i / perDegree - 45) * Math.PI / 180;
            Assert.Equal(150, points[i].X, 0.1);
            Assert.Equal(150 * Math.Tan(angle), points[i].Y, 0.2);
            Assert.Equal(intensity ? 100 : 0, points[i].Intensity);
        }
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFails()
    {
        var port = Loopback.ClosedPort();
        using var device = new XTL302("127.0.0.1", port, 2000);
        var errors = new List<string>();
        device.ErrorRaised += (s, e) => errors.Add(e.ErrorText);

        Assert.False(device.Connect());
        Assert.False(device.IsConnected);
        Assert.Single(errors);
    }
}
