using System.Collections.Concurrent;
using System.Net.Sockets;
using Contracts;
using ScannerStandIn;
using XTL302Lib.Enums;
using XTL302Lib.Models;
using static Contracts.Tools.MathTools;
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
        // 269 is the end angle the device reports before anything is set.
        Assert.Equal(269, Assert.IsType<XTL302ScannerParametersModel>(parameters[0]).EndAngle);
        var scan = new XTL302ScannerParametersModel { StartAngle = 10, EndAngle = 80, PointsPerDegree = perDegree, RotateSpeed = 20, EnableIntensity = intensity };
        var network = new XTL302NetworkParametersModel { Ip = "127.0.0.2", Mask = "255.255.0.0", Gateway = "127.0.0.3", Port = 8011 };
        Assert.True(device.SetActionParameters(scan, network));
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equivalent(scan, parameters[0], strict: true);
        Assert.Equivalent(network, parameters[1], strict: true);
        // A mistyped address is refused, and the device keeps the one it has.
        Assert.Throws<FormatException>(() => device.SetActionParameters(new XTL302NetworkParametersModel { Ip = "127.0.0.300", Mask = "255.255.0.0", Gateway = "127.0.0.3", Port = 8011 }));
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equivalent(network, parameters[1], strict: true);

        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out var frame, 5000));
        Assert.True(device.StopAction());
        Assert.True(device.Disconnect());

        // Centimetres; device azimuth a lies along a - 45° of the frame, so the wall is at X = 150.
        var points = frame.LaserScanerFrame.Lines[0];
        // The span is 80 − 10 = 70°, so 4 points per degree give 281 points and 2 give 141,
        // counting both ends.
        Assert.Equal(70 * perDegree + 1, points.Count);
        for (var i = 0; i < points.Count; i++)
        {
            // Point i lies i/perDegree degrees past 10°, minus 45; for i = 0 that is −35°, so Y ≈
            // 150·tan(−35°) ≈ −105.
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

    [Fact]
    public void ConnectFailsWhenTheDeviceDoesNotIdentifyItself()
    {
        // It sends its heartbeats and echoes each request's payload, but never answers the identification.
        var port = Device(request => request.Function == Function.Identification ? null : request.Data, true);
        using var device = new XTL302("127.0.0.1", port, 1000);

        Assert.False(device.Connect());
    }

    [Fact]
    public void WhenTheDeviceFallsSilentTheErrorIsRaisedAndRequestsFailInsteadOfWaiting()
    {
        // It identifies itself, grants access and takes the idle state, then answers nothing and sends no heartbeats.
        var identity = new byte[34];
        identity[32] = 1;
        // No heartbeat is requested here, and every function not listed gets no reply.
        var port = Device(request => request.Function switch
        {
            Function.Identification => identity,
            Function.Authentication => new byte[] { 1 },
            Function.SendCommand => request.Data,
            _ => null,
        });
        using var device = new XTL302("127.0.0.1", port, 1000);
        var errors = new BlockingCollection<ErrorRaisedEventArgs>();
        device.ErrorRaised += (s, e) => errors.Add(e);

        Assert.True(device.Connect());
        // The silence is reported through ErrorRaised from the method named "Process" within 30 s.
        Assert.True(errors.TryTake(out var error, 30000));
        Assert.Equal("Process", error.MethodName);
        // Running the set on a task means a hang shows up as a failed wait instead of blocking the
        // test; the set must finish and return false.
        var set = Task.Run(() => device.SetActionParameters(new XTL302ScannerParametersModel()));
        Assert.True(set.Wait(30000));
        Assert.False(set.Result);
    }

    [Fact]
    public void ACloneKeepsItsPointsWhenTheOriginalsAreCleared()
    {
        var frame = new XTL302ScannerFrameModel();
        frame.LaserScanerFrame.Lines[0].Add(new Point3D<double> { X = 1 });
        var clone = (XTL302ScannerFrameModel)frame.Clone();

        // Clearing the original's points leaves the clone with its single point, so the clone does
        // not share the list.
        frame.LaserScanerFrame.Lines[0].Clear();
        Assert.Single(clone.LaserScanerFrame.Lines[0]);
    }

    /// <summary>
    /// A device on a free loopback port that answers each request with the payload reply gives for
    /// it, or not at all for null, and with beat sends a heartbeat every 200 ms.
    /// </summary>
    private static int Device(Func<BasePacketModel, byte[]> reply, bool beat = false) => Loopback.Serve(stream =>
    {
        var reader = new BinaryReader(stream);
        // A frame is 0xFE, the type, the function, a one-byte length, the payload, and two zero
        // bytes. The length is a byte cast, so only payloads under 256 bytes keep an exact length.
        void Send(FrameType type, Function function, byte[] data)
        {
            // The heartbeat task and the reply loop both write to the stream; the lock keeps their
            // frames from interleaving.
            lock (stream)
            {
                stream.Write(new byte[] { 0xFE, (byte)type, (byte)function, (byte)data.Length }.Concat(data).Concat(new byte[2]).ToArray());
            }
        }
        Task.Run(() =>
        {
            // With beat false the loop condition fails at once and the task ends without sending
            // anything; otherwise it sends a 10-byte zero heartbeat every 200 ms.
            for (; beat; Thread.Sleep(200))
            {
                Send(FrameType.Stream, Function.GetVersionOrHeartbeat, new byte[10]);
            }
        });
        while (true)
        {
            var request = new BasePacketModel();
            request.Read(reader);
            var data = reply(request);
            // A null payload sends nothing, which is how a request is left unanswered.
            if (data != null)
            {
                Send(FrameType.Response, request.Function, data);
            }
        }
    });
}
