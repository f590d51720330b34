using System.Collections.Concurrent;
using System.Net.Sockets;
using Pavo2Lib.Model;
using Pavo2Lib.Models;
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
        // Frames are raised on another thread; the blocking collection lets the test wait for one
        // with a timeout instead of polling.
        device.DataReceived += (s, e) => frames.Add((Pavo2ScannerFrameModel)e.Data);

        Assert.True(device.Connect());
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal(320, Assert.IsType<Pavo2ScannerParametersModel>(parameters[0]).EndAngle);
        // IsOutdoor is always the opposite of the intensity flag, so the two cases switch every
        // boolean.
        var scan = new Pavo2ScannerParametersModel { RotateSpeed = 20, AngleResolution = resolution, StartAngle = 45, EndAngle = 125, IsOutdoor = !intensity, IsEcho = intensity, IsIntensity = intensity };
        var network = new Pavo2NetworkParametersModel { Ip = "127.0.0.2", Port = 8021 };
        Assert.True(device.SetActionParameters(scan, network));
        Assert.True(device.GetActionParameters(ref parameters));
        // Strict equivalence requires every property to match in both directions, so a field the
        // device drops or adds fails here.
        Assert.Equivalent(scan, parameters[0], strict: true);
        Assert.Equivalent(network, parameters[1], strict: true);

        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out var frame, 5000));
        Assert.True(device.StopAction());
        Assert.True(device.Disconnect());

        // Centimetres; device angle a lies along a - 90° of the frame, so the wall is at X = 150.
        var points = frame.LaserScanerFrame.Lines[0];
        // The span is 125 − 45 = 80°, so 0.08° gives 1000 + 1 = 1001 points and 0.16° gives 500 +
        // 1 = 501, counting both ends.
        Assert.Equal((int)Math.Round(80 / resolution) + 1, points.Count);
        for (var i = 0; i < points.Count; i++)
        {
            // The first point (i = 0) lies at 45 − 90 = −45°, so its Y is 150·tan(−45°) = −150.
            var angle = (45 + i * resolution - 90) * Math.PI / 180;
            Assert.Equal(150, points[i].X, 0.15);
            Assert.Equal(150 * Math.Tan(angle), points[i].Y, 0.3);
            // Points carry intensity 100 only when intensity was enabled, and 0 otherwise.
            Assert.Equal(intensity ? 100 : 0, points[i].Intensity);
        }
    }

    [Fact]
    public void FrameStopsBeforeItsClosingPart()
    {
        // Fixed part (flag, model 0, 0.25°, 40° to 40.5°), three blocks of intensity and distance,
        // closing part of 20 bytes opening with the timestamp 123456
        var data = new byte[20 + 3 * 4 + 20];
        new byte[] { 0xEB, 0x90, 0xC0, 0x00 }.CopyTo(data, 0);
        // The block bytes read big-endian: (0,10,0,100) → (10,100), and (0,30,1,44) → 30 and
        // 0x012C = 300. The four bytes after the blocks give 0x0001E240 = 123456. The 40° to 40.5°
        // span at 0.25° yields exactly three points, one per block.
        new byte[] { 0, 0, 0, 25, 0x0F, 0xA0, 0x0F, 0xD2, 0, 10, 0, 100, 0, 20, 0, 200, 0, 30, 1, 44, 0, 1, 0xE2, 0x40 }.CopyTo(data, 12);
        var frame = new GetFrameResponseModel { Data = data };
        frame.ProcessData();

        // Exactly three pairs come back, so the 20-byte closing part is never read as further
        // blocks.
        Assert.Equal(new[] { (10, 100), (20, 200), (30, 300) }, frame.Blocks.Select(b => ((int)b.Item1, (int)b.Item2)));
        Assert.Equal(123456, frame.Timestamp);
    }

    [Fact]
    public void ParametersAreSetAndReadWhileCapturingAndDisconnectClosesTheClientAfterTheLinkDropped()
    {
        using var standIn = Program.Create("PAVO2", new[] { Port }, new Scene(1.5));
        standIn.Start();
        using var device = new Pavo2("127.0.0.1", Port, 5000);
        var frames = new BlockingCollection<Pavo2ScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((Pavo2ScannerFrameModel)e.Data);
        Assert.True(device.Connect());
        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out _, 5000));

        var scan = new Pavo2ScannerParametersModel { RotateSpeed = 20, AngleResolution = 0.16, StartAngle = 45, EndAngle = 125, IsIntensity = true };
        // Only the scan parameters are passed; the capture stays running while they change.
        Assert.True(device.SetActionParameters(scan));
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equivalent(scan, parameters[0], strict: true);
        // Frames of the new range keep coming: 80° at 0.16° is 501 points
        Pavo2ScannerFrameModel frame = null;
        // Frames already in flight still carry the old range, so up to 50 frames are taken until
        // one has the new 501 points.
        for (var i = 0; i < 50 && frame?.RawPoints.Count != 501; i++)
        {
            Assert.True(frames.TryTake(out frame, 5000));
        }
        Assert.Equal(501, frame.RawPoints.Count);

        // The link drops during capture: Disconnect still closes the client.
        standIn.Dispose();
        Assert.True(device.Disconnect());
        Assert.False(device.IsConnected);
    }

    [Theory]
    [InlineData("127.0.0.300")]
    [InlineData("::1")]
    public void AddressThatIsNoIPv4IsRefusedAndNotSent(string ip)
    {
        using var standIn = Program.Create("PAVO2", new[] { Port }, new Scene(1.5));
        standIn.Start();
        using var device = new Pavo2("127.0.0.1", Port, 5000);
        Assert.True(device.Connect());

        // An octet of 300 and an IPv6 loopback address both throw FormatException.
        Assert.Throws<FormatException>(() => device.SetActionParameters(new Pavo2NetworkParametersModel { Ip = ip, Port = 8021 }));
        object[] parameters = null;
        Assert.True(device.GetActionParameters(ref parameters));
        Assert.Equal("127.0.0.1", ((Pavo2NetworkParametersModel)parameters[1]).Ip);
        Assert.True(device.Disconnect());
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFails()
    {
        // Nothing is expected to listen on this port, so Connect must fail, and it must raise
        // exactly one error.
        var port = Loopback.ClosedPort();
        using var device = new Pavo2("127.0.0.1", port, 2000);
        var errors = new List<string>();
        device.ErrorRaised += (s, e) => errors.Add(e.ErrorText);

        Assert.False(device.Connect());
        Assert.False(device.IsConnected);
        Assert.Single(errors);
    }
}
