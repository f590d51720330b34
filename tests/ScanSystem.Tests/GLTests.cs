using GLLib.Models;
using ScannerStandIn;
using Xunit;

namespace ScanSystem.Tests;

public class GLTests
{
    /// <summary>
    /// All three tests use this port, which relies on their running one at a time.
    /// </summary>
    private const int Port = 18030;

    [Fact]
    public void WholeCycleAgainstTheStandInSeesTheWall()
    {
        using var standIn = Program.Create("GL", new[] { Port }, new Scene(2.0));
        standIn.Start();
        var scanner = new GL("127.0.0.1", Port, 1000);
        GLScannerFrameModel frame = null;
        var received = new ManualResetEventSlim();
        // CompareExchange keeps only the first frame, while every frame sets the signal.
        scanner.DataReceived += (s, e) => { Interlocked.CompareExchange(ref frame, e.Data as GLScannerFrameModel, null); received.Set(); };

        Assert.True(scanner.Connect());
        object[] parameters = null;
        // Any object is accepted as parameters, and reading them back gives an empty array.
        Assert.True(scanner.SetActionParameters(new object()));
        Assert.True(scanner.GetActionParameters(ref parameters));
        Assert.Empty(parameters);
        Assert.True(scanner.StartAction());
        Assert.True(received.Wait(5000));
        Assert.True(scanner.StopAction());
        Assert.True(scanner.Disconnect());

        // The wall 2 m ahead lies at X = 200 cm; rays that miss it give points at the origin.
        Assert.Equal(541, frame.RawPoints.Count);
        Assert.Equal(-135, frame.RawPoints[0].Azimuth, 3);
        var onWall = frame.LaserScanerFrame.Lines[0].Where(p => p.X != 0 || p.Y != 0).ToList();
        Assert.InRange(onWall.Count, 300, 360);
        Assert.All(onWall, p => Assert.InRange(p.X, 199.5, 200.5));
        // Wall points far to the side have Y between 3000 and 4000.
        Assert.InRange(onWall.Max(p => p.Y), 3000, 4000);
    }

    [Fact]
    public void AFrameHandlerThatThrowsEndsTheCaptureWithAnError()
    {
        using var standIn = Program.Create("GL", new[] { Port }, new Scene(2.0));
        standIn.Start();
        var scanner = new GL("127.0.0.1", Port, 1000);
        string error = null;
        var raised = new ManualResetEventSlim();
        // The throw happens inside the client's capture loop. The error text must carry its
        // message, and IsStarted must turn false.
        scanner.DataReceived += (s, e) => throw new InvalidOperationException("frame refused");
        scanner.ErrorRaised += (s, e) => { error = e.ErrorText; raised.Set(); };

        Assert.True(scanner.Connect());
        Assert.True(scanner.StartAction());
        Assert.True(raised.Wait(10000));
        Assert.False(scanner.IsStarted);
        Assert.Contains("frame refused", error);
        // Stop and disconnect still succeed after the capture has ended by itself.
        Assert.True(scanner.StopAction());
        Assert.True(scanner.Disconnect());
    }

    [Fact]
    public void StartWhereNoDeviceAnswersGivesNoFramesAndStopEndsThePolling()
    {
        var scanner = new GL("127.0.0.1", Port, 1000);
        var events = 0;
        scanner.DataReceived += (s, e) => Interlocked.Increment(ref events);
        scanner.ErrorRaised += (s, e) => Interlocked.Increment(ref events);

        // With nothing listening, Connect and StartAction still return true.
        Assert.True(scanner.Connect());
        Assert.True(scanner.StartAction());
        // The sleep outlasts the 1000 timeout, so polling has had time to fail at least once, yet
        // no event may be raised.
        Thread.Sleep(1200);
        Assert.True(scanner.StopAction());
        Assert.True(scanner.Disconnect());

        // A device that appears after the stop is not polled any more.
        using var standIn = Program.Create("GL", new[] { Port }, new Scene(2.0));
        standIn.Start();
        Thread.Sleep(1200);
        Assert.Equal(0, events);
    }
}
