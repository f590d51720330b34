using System.Collections.Concurrent;
using CX1S3Lib.Models;
using ScannerStandIn;
using Xunit;

namespace ScanSystem.Tests;

public class CX1S3Tests
{
    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void WholeCycleSavesParametersAndStreamsWholeTurnsOfTheWall(int echoes)
    {
        using var standIn = Program.Create("CX1S3", [6698, 7787, echoes], new Scene(3.5));
        standIn.Start();
        using var scanner = new CX1S3(6698, 7787, "127.0.0.1", 2000);
        var errors = new ConcurrentQueue<string>();
        var frames = new BlockingCollection<CX1S3ScannerFrameModel>();
        scanner.ErrorRaised += (s, e) => errors.Enqueue(e.ErrorText);
        scanner.DataReceived += (s, e) => frames.Add((CX1S3ScannerFrameModel)e.Data);

        Assert.True(scanner.Connect());
        object[] parameters = null;
        Assert.True(scanner.GetActionParameters(ref parameters));
        var read = Assert.IsType<CX1S3ScannerParametersModel>(Assert.Single(parameters));
        Assert.Equal((30, "127.0.0.1", 6698, 7787, true, 0), (read.RotateSpeed, read.RemoteIP, read.PortMsop, read.PortDifop, read.IsRotate, read.EchoMode));

        var set = new CX1S3ScannerParametersModel
        {
            RotateSpeed = 60, RemoteIP = "10.0.0.7", LocalIP = "10.0.0.8", MacAddress = [1, 2, 3, 4, 5, 6],
            PortMsop = 6000, PortDifop = 6001, IsRotate = true, EchoMode = 3,
        };
        Assert.True(Task.Run(() => scanner.SetActionParameters(set)).Wait(5000));
        Assert.True(scanner.GetActionParameters(ref parameters));
        var back = (CX1S3ScannerParametersModel)parameters[0];
        Assert.Equal((60, "10.0.0.7", "10.0.0.8", "01-02-03-04-05-06", 6000, 6001, true, 3),
            (back.RotateSpeed, back.RemoteIP, back.LocalIP, back.MacAddressS, back.PortMsop, back.PortDifop, back.IsRotate, back.EchoMode));
        Assert.True(scanner.SetActionParameters((ushort)2));
        Assert.True(scanner.GetActionParameters(ref parameters));
        Assert.Equal(2, ((CX1S3ScannerParametersModel)parameters[0]).EchoMode);

        Assert.True(scanner.StartAction());
        var turns = new List<CX1S3ScannerFrameModel>();
        for (var i = 0; i < 3; i++)
        {
            Assert.True(frames.TryTake(out var frame, 3000));
            turns.Add(frame);
        }
        Assert.Empty(errors);
        Assert.True(scanner.StopAction());
        Assert.True(scanner.Disconnect());

        // Every frame, the first too, is a whole turn timed from the first turn's start.
        Assert.Equal(0, turns[0].LaserScanerFrame.Timestamp);
        Assert.InRange(turns[2].LaserScanerFrame.Timestamp, turns[1].LaserScanerFrame.Timestamp, 1);
        foreach (var turn in turns)
        {
            Assert.Equal((0f, 359.5f), (turn.RawPoints[0].Azimuth, turn.RawPoints[^1].Azimuth));
            var points = Assert.Single(turn.LaserScanerFrame.Lines);
            Assert.All(points, p => Assert.Equal(350, p.X, 1));
            Assert.Equal(echoes == 2 ? new byte[] { 200, 100 } : [200], points.Select(p => p.Intensity).Distinct());
        }
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFailsWithinTheTimeout()
    {
        using var scanner = new CX1S3(6698, 7787, "127.0.0.1", 300);
        var errors = new ConcurrentQueue<string>();
        scanner.ErrorRaised += (s, e) => errors.Enqueue(e.ErrorText);

        Assert.False(Task.Run(scanner.Connect).WaitAsync(TimeSpan.FromSeconds(5)).Result);

        Assert.False(scanner.IsConnected);
        Assert.Contains(errors, e => e.Contains("недоступно для подключения"));

        // Once the device is up, the next Connect (ScanViewer's new client) binds the same ports.
        using var standIn = Program.Create("CX1S3", [6698, 7787], new Scene(3.5));
        standIn.Start();
        using var again = new CX1S3(6698, 7787, "127.0.0.1", 2000);
        Assert.True(again.Connect());
    }
}
