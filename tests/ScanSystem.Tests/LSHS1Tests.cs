using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using LSHS1Lib.Models;
using ScannerStandIn;
using Xunit;

namespace ScanSystem.Tests;

public class LSHS1Tests
{
    [Fact]
    public void WholeCycleSavesParametersAndStreamsTurnsOfTheWall()
    {
        using var standIn = Program.Create("LSHS1", [6699, 7788], new Scene(3.5));
        standIn.Start();
        using var scanner = new LSHS1(6699, 7788, "127.0.0.1", 2000);
        var errors = new ConcurrentQueue<string>();
        var frames = new BlockingCollection<LSHS1ScannerFrameModel>();
        scanner.ErrorRaised += (s, e) => errors.Enqueue(e.ErrorText);
        scanner.DataReceived += (s, e) => frames.Add((LSHS1ScannerFrameModel)e.Data);

        Assert.True(scanner.Connect());
        object[] parameters = null;
        Assert.True(scanner.GetActionParameters(ref parameters));
        // Unlike the ILSF13, this driver returns a single model that holds the scan and network
        // values together.
        var read = Assert.IsType<LSHS1ScannerParametersModel>(Assert.Single(parameters));
        Assert.Equal((40, "127.0.0.1", 6699, 7788), (read.RotateSpeed, read.RemoteIP, read.PortMsop, read.PortDifop));

        var set = new LSHS1ScannerParametersModel
        {
            RotateSpeed = 80, RemoteIP = "10.0.0.7", LocalIP = "10.0.0.8", MacAddress = [1, 2, 3, 4, 5, 6],
            PortMsop = 6000, PortDifop = 6001, IsRotate = true, IsDevicePacketSent = true,
        };
        // Runs on a task and is waited for at most 5 s, so a hang fails the test instead of
        // blocking it; the outcome is judged by the read-back below.
        Assert.True(Task.Run(() => scanner.SetActionParameters(set)).Wait(5000));
        Assert.True(scanner.GetActionParameters(ref parameters));
        var back = (LSHS1ScannerParametersModel)parameters[0];
        // MacAddressS gives the six bytes back as two-digit pairs joined by dashes, here
        // 01-02-03-04-05-06.
        Assert.Equal((80, "10.0.0.7", "10.0.0.8", "01-02-03-04-05-06", 6000, 6001, true, true),
            (back.RotateSpeed, back.RemoteIP, back.LocalIP, back.MacAddressS, back.PortMsop, back.PortDifop, back.IsRotate, back.IsDevicePacketSent));
        // A mistyped address is refused, not written as 0.0.0.0.
        Assert.Throws<FormatException>(() => scanner.SetActionParameters(new LSHS1ScannerParametersModel { RemoteIP = "10.0.0.300", LocalIP = "10.0.0.8" }));

        Assert.True(scanner.StartAction());
        var turns = new List<LSHS1ScannerFrameModel>();
        for (var i = 0; i < 4; i++)
        {
            Assert.True(frames.TryTake(out var frame, 3000));
            turns.Add(frame);
        }
        Assert.Empty(errors);
        Assert.True(scanner.StopAction());
        Assert.True(scanner.Disconnect());

        // Every frame, the first too, is a whole turn.
        foreach (var turn in turns)
        {
            var points = Assert.Single(turn.LaserScanerFrame.Lines);
            Assert.InRange(points.Count, 300, 349);
            Assert.All(points, p => Assert.Equal(350, p.X, 1));
            // Each turn, the first included, starts at azimuth 0, so no partial turn from the
            // moment of StartAction is delivered.
            Assert.Equal(0f, turn.RawPoints[0].Azimuth);
        }
        Assert.InRange(turns[3].LaserScanerFrame.Timestamp - turns[1].LaserScanerFrame.Timestamp, 0, 1);
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFailsWithinTheTimeout()
    {
        using var scanner = new LSHS1(6699, 7788, "127.0.0.1", 300);
        var errors = new ConcurrentQueue<string>();
        scanner.ErrorRaised += (s, e) => errors.Enqueue(e.ErrorText);

        // If Connect hangs past 5 s, WaitAsync faults and Result throws, failing the test instead
        // of blocking it.
        Assert.False(Task.Run(scanner.Connect).WaitAsync(TimeSpan.FromSeconds(5)).Result);

        Assert.False(scanner.IsConnected);
        Assert.Contains(errors, e => e.Contains("недоступно для подключения"));

        // Once the device is up, the next Connect (ScanViewer's new client) binds the same ports.
        using var standIn = Program.Create("LSHS1", [6699, 7788], new Scene(3.5));
        standIn.Start();
        // Uses the same ports as the failed scanner, which is still undisposed, so this Connect
        // succeeding shows that the failed one left them free.
        using var again = new LSHS1(6699, 7788, "127.0.0.1", 2000);
        Assert.True(again.Connect());
    }

    [Fact]
    public void ParametersSetWhileTheDeviceIsSilentFailInTimeAndSucceedOnceItAnswersAgain()
    {
        using var scanner = new LSHS1(6699, 7788, "127.0.0.1", 2000);
        using (var standIn = Program.Create("LSHS1", [6699, 7788], new Scene(3.5)))
        {
            standIn.Start();
            Assert.True(scanner.Connect());
        }
        var set = new LSHS1ScannerParametersModel
        {
            RotateSpeed = 80, RemoteIP = "10.0.0.7", LocalIP = "10.0.0.8", MacAddress = [1, 2, 3, 4, 5, 6],
            PortMsop = 6000, PortDifop = 6001, IsRotate = true, IsDevicePacketSent = true,
        };

        // A device that takes the write but sends no control packet.
        using (new UdpClient(new IPEndPoint(IPAddress.Loopback, 2368)))
        {
            var unanswered = Task.Run(() => scanner.SetActionParameters(set));
            // The write must give up within 20 s and report the failure through its return value.
            Assert.True(unanswered.Wait(20000));
            Assert.False(unanswered.Result);
        }

        // The device answers again only after the control socket's receive timeout has passed, and
        // is listening before the write is sent.
        Thread.Sleep(1000);
        using var again = Program.Create("LSHS1", [6699, 7788], new Scene(3.5));
        again.Start();
        Thread.Sleep(1000);
        var answered = Task.Run(() => scanner.SetActionParameters(set));
        Assert.True(answered.Wait(20000));
        Assert.True(answered.Result);
        object[] parameters = null;
        Assert.True(scanner.GetActionParameters(ref parameters));
        var back = (LSHS1ScannerParametersModel)parameters[0];
        // A spot check of three of the written fields shows that the second write reached the
        // device.
        Assert.Equal((80, "10.0.0.7", 6000), (back.RotateSpeed, back.RemoteIP, back.PortMsop));
    }
}
