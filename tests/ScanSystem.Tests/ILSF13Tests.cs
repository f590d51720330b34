using System.Collections.Concurrent;
using System.Net.Sockets;
using Contracts;
using ILSF13Lib.Models;
using ScannerStandIn;
using Xunit;

namespace ScanSystem.Tests;

public class ILSF13Tests
{
    private const int Port = 4001;

    [Fact]
    public void WholeCycleKeepsSetValuesAndGivesFramesOnTheWall()
    {
        // The assertions below read this scene as a flat wall 200 cm ahead, on the line X = 200.
        var scene = new Scene(2.0);
        using var standIn = Program.Create("ILSF13", new[] { Port }, scene);
        standIn.Start();
        using var device = new ILSF13("127.0.0.1", Port, 2000);
        var frames = new BlockingCollection<ILSF13ScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((ILSF13ScannerFrameModel)((NetworkDataReceivedEventArgs)e).Data);

        Assert.True(device.Connect());
        // 25 Hz: the stand-in scans at 0.1°; every ray from -30° to 60° meets the wall
        Assert.True(device.SetActionParameters(
            new ILSF13ScannerParametersModel { RotateSpeed = 25, StartAngle = -30, StopAngle = 60 },
            new ILSF13NetworkParametersModel { Ip = "127.0.0.6", Port = 4005 }));
        object[] parameters = null;
        // GetActionParameters fills the array by ref: index 0 holds the scan model and index 1 the
        // network model.
        Assert.True(device.GetActionParameters(ref parameters));
        var scan = (ILSF13ScannerParametersModel)parameters[0];
        var network = (ILSF13NetworkParametersModel)parameters[1];
        Assert.Equal((25, -30f, 60f), (scan.RotateSpeed, scan.StartAngle, scan.StopAngle));
        Assert.Equal(("127.0.0.6", (ushort)4005), (network.Ip, network.Port));

        Assert.True(device.StartAction());
        // Frames streamed before the angles were set may still be queued: take one of the new range
        ILSF13ScannerFrameModel frame;
        // 901 = (60 − (−30)) / 0.1 + 1 points, both ends included; frames with another count are
        // skipped, and each TryTake fails the test after 3 s without a frame.
        do
        {
            Assert.True(frames.TryTake(out frame, 3000));
        }
        while (frame.RawPoints.Count != 901);
        Assert.True(device.StopAction());

        Assert.Equal(-30f, frame.RawPoints[0].Azimuth);
        Assert.Equal(60, frame.RawPoints[^1].Azimuth, 0.01);
        // Distances come in cm: the wall is the line X = 200, within the 0.5 cm rounding
        Assert.All(frame.LaserScanerFrame.Lines[0], p => Assert.InRange(p.X, 199.5, 200.5));
        // The first point is at −30°, so Y = 200 · tan(−30°) ≈ −115.47; the 0.6 margin allows for
        // the distance rounding.
        Assert.Equal(200 * Math.Tan(-30 * Math.PI / 180), frame.LaserScanerFrame.Lines[0][0].Y, 0.6);
        Assert.True(device.Disconnect());
    }

    [Fact]
    public void FrameOfLongDataReadsFourByteDistances()
    {
        // Reply type 0 (long data), start -10°, 0.1° step, three distances of 4 bytes, timestamp
        var data = new byte[] { 0, 0, 0xFC, 0x18, 0, 4, 0, 3, 0, 1, 0x11, 0x70, 0, 0, 0, 200, 0, 0, 0x30, 0x39, 1, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
        var frame = new GetFrameResponseModel { Data = data };
        frame.ProcessData();

        Assert.Equal(new[] { 70000, 200, 12345 }, frame.Points.Select(p => p.Item2));
        // The third point sits two 0.1° steps after the start: −10 + 2 · 0.1 = −9.8.
        Assert.Equal(-9.8f, frame.Points[^1].Item1, 0.001f);
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, frame.Timestamp);
    }

    [Theory]
    [InlineData("127.0.0.300")]
    [InlineData("::1")]
    public void AddressThatIsNoIPv4IsRefusedAndNotSent(string ip)
    {
        using var standIn = Program.Create("ILSF13", new[] { Port }, new Scene(2.0));
        standIn.Start();
        using var device = new ILSF13("127.0.0.1", Port, 2000);
        Assert.True(device.Connect());

        // The bad address must throw, and the read-back below must still show the address the
        // device had before.
        Assert.Throws<FormatException>(() => device.SetActionParameters(new ILSF13NetworkParametersModel { Ip = ip, Port = 4001 }));
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal("127.0.0.1", ((ILSF13NetworkParametersModel)parameters[1]).Ip);
        Assert.True(device.Disconnect());
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFailsWithAnError()
    {
        var closedPort = Loopback.ClosedPort();
        using var device = new ILSF13("127.0.0.1", closedPort, 2000);
        var errors = new List<ErrorRaisedEventArgs>();
        device.ErrorRaised += (s, e) => errors.Add(e);

        Assert.False(device.Connect());
        Assert.False(device.IsConnected);
        Assert.NotEmpty(errors);
    }
}
