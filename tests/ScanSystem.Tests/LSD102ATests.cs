using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using LSD102ALib.Models;
using ScannerStandIn;
using Xunit;

namespace ScanSystem.Tests;

public class LSD102ATests
{
    [Fact]
    public void WholeCycleAgainstTheStandIn()
    {
        using var standIn = Program.Create("LSD102A", new[] { 8050 }, new Scene(2.0));
        standIn.Start();
        using var device = new LSD102A("127.0.0.1", 8050, 2000);
        var errors = new List<string>();
        device.ErrorRaised += (s, e) => errors.Add(e.ErrorText);
        var frames = new BlockingCollection<LSD102AScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((LSD102AScannerFrameModel)e.Data);

        Assert.True(device.Connect());
        object[] parameters = [];
        Assert.True(device.GetActionParameters(ref parameters));
        var network = Assert.IsType<LSD102ANetworkParametersModel>(parameters[1]);
        Assert.Equal(("127.0.0.1", (ushort)8050), (network.Ip, network.Port));

        // Scan values as the program writes them, the address unchanged: applied without a restart.
        var scanner = new LSD102AScannerParametersModel { RotateSpeed = 50, AngularResolution = 0.25, StartAngle = -45, EndAngle = 45 };
        Assert.True(device.SetActionParameters(scanner, network));
        Assert.False(device.RebootExpected);
        Assert.True(device.GetActionParameters(ref parameters));
        var read = Assert.IsType<LSD102AScannerParametersModel>(parameters[0]);
        Assert.Equal(((ushort)50, 0.25, -45.0, 45.0), (read.RotateSpeed, read.AngularResolution, read.StartAngle, read.EndAngle));

        // The frame covers the set angles and lies on the wall 2 m (200 cm) ahead.
        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out var frame, 3000));
        Assert.True(device.StopAction());
        var points = frame.LaserScanerFrame.Lines[0];
        Assert.Equal(361, points.Count);
        Assert.All(points, p => Assert.Equal(200, p.X, 0.1));
        Assert.Equal(-200, points[0].Y, 0.1);
        Assert.Equal(200, points[360].Y, 0.1);
        Assert.Equal(255, points[180].Intensity);

        // A new port is kept but applies after a restart.
        Assert.True(device.SetActionParameters(scanner, new LSD102ANetworkParametersModel { Ip = "127.0.0.1", Port = 8051 }));
        Assert.True(device.RebootExpected);
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal(8051, ((LSD102ANetworkParametersModel)parameters[1]).Port);

        // A refused set fails with an error, clears the flag and leaves the values as they were.
        Assert.False(device.SetActionParameters(new LSD102AScannerParametersModel { StartAngle = 10, EndAngle = -10 }));
        Assert.False(device.RebootExpected);
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal(-45, ((LSD102AScannerParametersModel)parameters[0]).StartAngle);
        Assert.Single(errors);

        Assert.True(device.Disconnect());
        Assert.False(device.IsConnected);
    }

    [Fact]
    public void ConnectingWhereNoDeviceAnswersFails()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        object[] parameters = [];

        // A socket that takes the connection but never replies: requests time out.
        using (var silent = new LSD102A("127.0.0.1", port, 300))
        {
            var errors = new List<string>();
            silent.ErrorRaised += (s, e) => errors.Add(e.ErrorText);
            Assert.True(silent.Connect());
            Assert.False(silent.GetActionParameters(ref parameters));
            Assert.False(silent.StartAction());
            Assert.False(silent.IsStarted);
            Assert.Equal(3, errors.Count);
        }
        listener.Stop();

        // Nobody listens on the port any more: Connect fails with an error.
        using var device = new LSD102A("127.0.0.1", port, 1000);
        var refused = new List<string>();
        device.ErrorRaised += (s, e) => refused.Add(e.ErrorText);
        Assert.False(device.Connect());
        Assert.False(device.IsConnected);
        Assert.Single(refused);
    }
}
