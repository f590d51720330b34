using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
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

    [Fact]
    public void StartWhileTheDeviceStaysNotReadyFailsAfterTheTimeout()
    {
        // State 1: the device is still initialising, and stays so
        var port = Device(c => c == "sRN STlms" ? new[] { "sRA STlms 1" } : Answer(c));
        using var device = new SickLmc5xx("127.0.0.1", port, 1000);

        Assert.True(device.Connect());
        var start = Task.Run(device.StartAction);
        Assert.True(start.Wait(30000));
        Assert.False(start.Result);
    }

    [Fact]
    public void AScanWithAFieldTooBigForItsTypeIsSkippedAndTheDeviceClosingEndsTheFrameLoop()
    {
        // Three points 2 m away; the first of each pair carries a 16-bit RSSI value, the library reads 8 bits
        const string scan = "sSN LMDscandata 1 1 5A17 0 0 1 1 0 0 0 0 0 0 0 1388 3 1 0 0 1 DIST1 3F800000 00000000 0 683 3 7D0 7D0 7D0 "
            + "1 RSSI1 3F800000 00000000 0 683 3 C8 C8";
        IEnumerable<string> Stream()
        {
            yield return "sEA LMDscandata 1";
            for (var i = 0; i < 10; i++)
            {
                Thread.Sleep(300);
                yield return scan + " 100";
                yield return scan + " C8";
            }
            yield return null;
        }
        var port = Device(c => c == "sEN LMDscandata 1" ? Stream() : Answer(c));
        var device = new SickLmc5xx("127.0.0.1", port, 1000);
        var frames = new BlockingCollection<SickLmc5xxScannerFrameModel>();
        device.DataReceived += (s, e) => frames.Add((SickLmc5xxScannerFrameModel)((NetworkDataReceivedEventArgs)e).Data);

        Assert.True(device.Connect());
        Assert.True(device.StartAction());
        Assert.True(frames.TryTake(out var frame, 10000));
        Assert.All(frame.LaserScanerFrame.Lines[0], p => Assert.Equal(200, p.X, 0.1));
        Assert.Equal(3, frame.LaserScanerFrame.Lines[0].Count);
        // After the device closed the connection the frame loop ends, and the stream is free to disconnect
        Assert.True(SpinWait.SpinUntil(() => !device.IsStarted, 30000));
        Assert.True(Task.Run(device.Disconnect).Wait(30000));
    }

    /// <summary>
    /// A device on a free loopback port: each command telegram is answered with the telegrams reply
    /// gives for it; a null one closes the connection.
    /// </summary>
    private static int Device(Func<string, IEnumerable<string>> reply) => Loopback.Serve(stream =>
    {
        var telegram = new StringBuilder();
        for (int b; (b = stream.ReadByte()) >= 0;)
        {
            if (b == 0x02)
            {
                telegram.Clear();
            }
            else if (b != 0x03)
            {
                telegram.Append((char)b);
            }
            else
            {
                foreach (var r in reply(telegram.ToString()))
                {
                    if (r == null)
                    {
                        return;
                    }
                    stream.Write(Encoding.ASCII.GetBytes("\u0002" + r + "\u0003"));
                }
            }
        }
    });

    /// <summary>
    /// A ready device's reply to each command the library sends to connect, start and stop.
    /// </summary>
    private static string[] Answer(string command) => command.Split(' ') switch
    {
        ["sMN", "SetAccessMode", ..] => new[] { "sAN SetAccessMode 1" },
        ["sWN", "LMDscandatacfg", ..] => new[] { "sWA LMDscandatacfg" },
        ["sRN", "STlms"] => new[] { "sRA STlms 7" },
        ["sMN", "LMCstartmeas"] => new[] { "sAN LMCstartmeas 0" },
        ["sMN", "Run"] => new[] { "sAN Run 1" },
        ["sEN", "LMDscandata", var on] => new[] { "sEA LMDscandata " + on },
        ["sMN", "LMCstopmeas"] => new[] { "sAN LMCstopmeas 0" },
        _ => Array.Empty<string>(),
    };
}
