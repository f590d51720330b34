using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using Contracts;
using ScannerStandIn;
using SickLmc5xxLib.Model;
using SickLmc5xxLib.Models;
using Xunit;

namespace ScanSystem.Tests;

public class SickLmc5xxTests
{
    private const int Port = 2111;

    [Fact]
    public void WholeCycleKeepsSetValuesGivesFramesOnTheWallAndStopsCleanly()
    {
        var scene = new Scene(2.0);
        using var standIn = Program.Create("SickLmc5xx", new[] { Port }, scene);
        standIn.Start();
        using var device = new SickLmc5xx("127.0.0.1", Port, 2000);
        var frames = new BlockingCollection<SickLmc5xxScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((SickLmc5xxScannerFrameModel)((NetworkDataReceivedEventArgs)e).Data);

        Assert.True(device.Connect());
        // 100 Hz: scan telegrams are nearly always queued on the stream when the stop commands go out
        Assert.True(device.SetActionParameters(
            new SickLmc5xxScannerParametersModel { RotateSpeed = 100, AngularResolution = 0.1667, StartAngle = -45, StopAngle = 45 },
            new SickLmc5xxNetworkParametersModel { Ip = "127.0.0.5", Port = 2112 }));
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        var scan = (SickLmc5xxScannerParametersModel)parameters[0];
        var network = (SickLmc5xxNetworkParametersModel)parameters[1];
        Assert.Equal((100u, 0.1667, -45, 45), (scan.RotateSpeed, scan.AngularResolution, scan.StartAngle, scan.StopAngle));
        Assert.Equal(("127.0.0.5", (ushort)2112), (network.Ip, network.Port));

        // A second start only works when the first stop took its replies back from the scan stream.
        for (var run = 0; run < 2; run++)
        {
            var clock = Stopwatch.StartNew();
            Assert.True(device.StartAction());
            Assert.True(frames.TryTake(out var frame, 3000));
            var sinceStart = clock.Elapsed.TotalSeconds;
            Thread.Sleep(500);
            device.StopAction();

            // Each run's time starts at its own start, not where the last run stopped.
            Assert.InRange(frame.LaserScanerFrame.Timestamp, 0, sinceStart);
            var points = frame.LaserScanerFrame.Lines[0];
            Assert.Equal(540, points.Count);
            Assert.Equal(-45, frame.RawPoints[0].Angle, 1e-6);
            // Ranges come in mm and the library gives cm: the wall is the line X = 200
            Assert.All(points, p => Assert.InRange(p.X, 199.9, 200.1));
            Assert.Equal(200 * Math.Tan(-45 * Math.PI / 180), points[0].Y, 0.1);
            Assert.All(frames, f => Assert.NotEmpty(f.LaserScanerFrame.Lines[0]));
            while (frames.TryTake(out _)) { }
        }

        Assert.True(device.Disconnect());
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFailsWithAnError()
    {
        var closedPort = Loopback.ClosedPort();
        using var device = new SickLmc5xx("127.0.0.1", closedPort, 2000);
        var errors = new List<ErrorRaisedEventArgs>();
        device.ErrorRaised += (s, e) => errors.Add(e);

        Assert.False(device.Connect());
        Assert.False(device.IsConnected);
        Assert.Equal("Connect", Assert.Single(errors).MethodName);
    }
}
