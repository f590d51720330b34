using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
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
        // The fourth argument is the time the client waits for the device; the connect test
        // further down shrinks it to 300 to make the failure quick.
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
        // The call runs on a task bounded by a 5 s wait, so a hung write fails the test instead of
        // blocking the run. Only completion is asserted here; the read-back below proves the
        // write.
        Assert.True(Task.Run(() => scanner.SetActionParameters(set)).Wait(5000));
        Assert.True(scanner.GetActionParameters(ref parameters));
        var back = (CX1S3ScannerParametersModel)parameters[0];
        // MacAddressS renders the six bytes as hyphenated two-digit hex, so [1,2,3,4,5,6] reads
        // back as "01-02-03-04-05-06".
        Assert.Equal((60, "10.0.0.7", "10.0.0.8", "01-02-03-04-05-06", 6000, 6001, true, 3),
            (back.RotateSpeed, back.RemoteIP, back.LocalIP, back.MacAddressS, back.PortMsop, back.PortDifop, back.IsRotate, back.EchoMode));
        // A mistyped address is refused, not written as 0.0.0.0.
        Assert.Throws<FormatException>(() => scanner.SetActionParameters(new CX1S3ScannerParametersModel { RemoteIP = "10.0.0.7", LocalIP = "10.0.0.300" }));
        // The ushort overload sets the echo mode: 2 goes in and EchoMode reads back 2.
        Assert.True(scanner.SetActionParameters((ushort)2));
        Assert.True(scanner.GetActionParameters(ref parameters));
        Assert.Equal(2, ((CX1S3ScannerParametersModel)parameters[0]).EchoMode);

        Assert.True(scanner.StartAction());
        var turns = new List<CX1S3ScannerFrameModel>();
        // Three frames are taken, each with its own 3 s limit, before errors are checked. An error
        // raised while streaming is therefore caught too.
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
        // The third turn's timestamp must lie between the second's and the second's plus 1, so
        // turns never go back in time and are at most 1 apart.
        Assert.InRange(turns[2].LaserScanerFrame.Timestamp, turns[1].LaserScanerFrame.Timestamp, 1);
        foreach (var turn in turns)
        {
            // Each turn starts at azimuth 0 and ends at 359.5.
            Assert.Equal((0f, 359.5f), (turn.RawPoints[0].Azimuth, turn.RawPoints[^1].Azimuth));
            var points = Assert.Single(turn.LaserScanerFrame.Lines);
            // The precision argument 1 compares X to one decimal place.
            Assert.All(points, p => Assert.Equal(350, p.X, 1));
            // With two echoes the distinct intensities are 200 then 100 in that order; with one
            // echo only 200 appears.
            Assert.Equal(echoes == 2 ? new byte[] { 200, 100 } : [200], points.Select(p => p.Intensity).Distinct());
        }
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFailsWithinTheTimeout()
    {
        using var scanner = new CX1S3(6698, 7787, "127.0.0.1", 300);
        var errors = new ConcurrentQueue<string>();
        scanner.ErrorRaised += (s, e) => errors.Enqueue(e.ErrorText);

        // Connect runs on a task with a 5 s WaitAsync. If it hangs, WaitAsync throws a
        // TimeoutException and the test fails; otherwise its false result is asserted.
        Assert.False(Task.Run(scanner.Connect).WaitAsync(TimeSpan.FromSeconds(5)).Result);

        Assert.False(scanner.IsConnected);
        // Matched on a fragment of the client's error text.
        Assert.Contains(errors, e => e.Contains("недоступно для подключения"));

        // Once the device is up, the next Connect (ScanViewer's new client) binds the same ports.
        using var standIn = Program.Create("CX1S3", [6698, 7787], new Scene(3.5));
        standIn.Start();
        using var again = new CX1S3(6698, 7787, "127.0.0.1", 2000);
        // The first client is still alive at this point, so this passes only if its failed Connect
        // released the ports.
        Assert.True(again.Connect());
    }

    [Fact]
    public void ParametersSetWhileTheDeviceIsSilentFailInTimeAndSucceedOnceItAnswersAgain()
    {
        using var scanner = new CX1S3(6698, 7787, "127.0.0.1", 2000);
        using (var standIn = Program.Create("CX1S3", [6698, 7787], new Scene(3.5)))
        {
            standIn.Start();
            Assert.True(scanner.Connect());
        }
        var set = new CX1S3ScannerParametersModel
        {
            RotateSpeed = 60, RemoteIP = "10.0.0.7", LocalIP = "10.0.0.8", MacAddress = [1, 2, 3, 4, 5, 6],
            PortMsop = 6000, PortDifop = 6001, IsRotate = true,
        };

        // A device that takes the write but sends no parameter packet.
        using (new UdpClient(new IPEndPoint(IPAddress.Loopback, 2368)))
        {
            // The 20 s bound covers the client's own waiting. The write must end on its own and
            // return false rather than hang.
            var unanswered = Task.Run(() => scanner.SetActionParameters(set));
            Assert.True(unanswered.Wait(20000));
            Assert.False(unanswered.Result);
        }

        // The device answers again only after the parameter socket's receive timeout has passed.
        Thread.Sleep(1000);
        // The same client instance is reused, which shows that a failed write does not leave it
        // unusable.
        using var again = Program.Create("CX1S3", [6698, 7787], new Scene(3.5));
        again.Start();
        var answered = Task.Run(() => scanner.SetActionParameters(set));
        Assert.True(answered.Wait(20000));
        Assert.True(answered.Result);
        object[] parameters = null;
        Assert.True(scanner.GetActionParameters(ref parameters));
        var back = (CX1S3ScannerParametersModel)parameters[0];
        Assert.Equal((60, "10.0.0.7", 6000), (back.RotateSpeed, back.RemoteIP, back.PortMsop));
    }

    [Fact]
    public void AnOddSizedDataPacketIsDroppedAndTheFollowingTurnsStillComeThrough()
    {
        // 5 s device timeout, matching the 5 s waits for frames below.
        using var scanner = new CX1S3(6698, 7787, "127.0.0.1", 5000);
        var frames = new BlockingCollection<CX1S3ScannerFrameModel>();
        scanner.DataReceived += (s, e) => frames.Add((CX1S3ScannerFrameModel)e.Data);
        using (var standIn = Program.Create("CX1S3", [6698, 7787], new Scene(3.5)))
        {
            standIn.Start();
            Assert.True(scanner.Connect());
        }

        // In its place, a device whose data port sends one short packet, then turns of one packet
        // each: the marker block and 170 points 1 m away.
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2369));
        // Point i fills the 7 bytes from offset 7*i: a big-endian i*10 at offset 7*i+1 and 100 in
        // the byte at 7*i+4, the value the loop below waits for as Distance. For example, point 1
        // spans offsets 7 to 13, and point 170 ends at offset 1196, inside the 1212 bytes.
        var turn = new byte[1212];
        CX1S3Lib.Sdk.Sdk.SingleEchoInitialFrame.CopyTo(turn, 0);
        for (var i = 1; i < 171; i++)
        {
            BinaryPrimitives.WriteUInt16BigEndian(turn.AsSpan(7 * i + 1), (ushort)(i * 10));
            turn[7 * i + 4] = 100;
        }
        Assert.True(scanner.StartAction());
        // The 100-byte packet is the odd-sized one that must be dropped without stopping the
        // stream.
        device.Send(new byte[100], 100, new IPEndPoint(IPAddress.Loopback, 6698));
        for (var i = 0; i < 5; i++)
        {
            device.Send(turn, turn.Length, new IPEndPoint(IPAddress.Loopback, 6698));
        }

        // Frames that did not come from these packets are skipped until one whose first point is
        // 100 away turns up. That frame must hold all 170 points.
        CX1S3ScannerFrameModel frame;
        do
        {
            Assert.True(frames.TryTake(out frame, 5000));
        } while (frame.RawPoints[0].Distance != 100);
        Assert.Equal(170, frame.RawPoints.Count);
    }
}
