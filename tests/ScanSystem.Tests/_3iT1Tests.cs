using System.Net;
using System.Net.Sockets;
using _3iT1ScannerLib.Models;
using Newtonsoft.Json.Linq;
using ScannerStandIn;
using Torsator.Ldcp;
using Xunit;

namespace ScanSystem.Tests;

public class _3iT1Tests
{
    private const ushort Port = 18040;

    [Fact]
    public void WholeCycleAgainstTheStandInSeesTheWallAndKeepsTheNewFrameRate()
    {
        using var standIn = Program.Create("3IT1", new int[] { Port }, new Scene(2.0));
        standIn.Start();
        var scanner = new _3iT1Scanner("127.0.0.1", Port);
        _3iT1ScannerFrameModel frame = null;
        var received = new ManualResetEventSlim();
        // CompareExchange keeps only the first frame, so later frames cannot replace it while the
        // test reads its points.
        scanner.DataReceived += (s, e) => { Interlocked.CompareExchange(ref frame, e.Data as _3iT1ScannerFrameModel, null); received.Set(); };

        Assert.True(scanner.Connect());
        object[] parameters = Array.Empty<object>();
        Assert.True(scanner.GetActionParameters(ref parameters));
        Assert.Equal(10, ((_3iT1ScannerParametersModel)parameters[0]).FrameRate);
        // A new rate makes the library reboot the device, which closes the connection.
        Assert.True(scanner.SetActionParameters(new _3iT1ScannerParametersModel { FrameRate = 5, AngleSpread = 90, DistanceMax = 250 }));
        Assert.True(scanner.StartAction());
        Assert.True(received.Wait(5000));
        Assert.True(scanner.StopAction());
        Assert.True(scanner.Disconnect());

        // The wall 2 m ahead lies at Y = 200 cm; the spread keeps 45..135° and the distance limit 250 cm.
        var points = frame.LaserScanerFrame.Lines[0];
        Assert.InRange(points.Count, 500, 700);
        Assert.All(points, p => Assert.InRange(p.Y, 199.5, 200.5));
        // A 90° spread keeps azimuths from 45° to 135°, so the points lie on both sides of
        // straight ahead.
        Assert.All(frame.RawPoints, p => Assert.InRange(p.Azimuth, 45, 135));
        // Distances fall between the wall at about 200 cm and the 250 cm limit.
        Assert.All(frame.RawPoints, p => Assert.InRange(p.Distance, 199.5, 250));

        // A new client that was never connected reads back 5, so the rate is still reported after
        // the reconnect.
        var fresh = new _3iT1Scanner("127.0.0.1", Port);
        Assert.True(fresh.GetActionParameters(ref parameters));
        Assert.Equal(5, ((_3iT1ScannerParametersModel)parameters[0]).FrameRate);
    }

    [Fact]
    public void DeviceClosingTheConnectionLeavesTheProcessAlive()
    {
        var standIn = Program.Create("3IT1", new int[] { Port }, new Scene(2.0));
        standIn.Start();
        var scanner = new _3iT1Scanner("127.0.0.1", Port);
        Assert.True(scanner.Connect());

        standIn.Dispose();
        // A read loop that kept reading the closed stream would overflow the stack within this wait.
        Thread.Sleep(3000);

        Assert.True(scanner.Disconnect());
    }

    [Fact]
    public void FramesComeWithoutParametersSetAndStopAndStartFailOnceTheDeviceClosedTheConnection()
    {
        using var standIn = Program.Create("3IT1", new int[] { Port }, new Scene(2.0));
        standIn.Start();
        var scanner = new _3iT1Scanner("127.0.0.1", Port);
        var received = new ManualResetEventSlim();
        scanner.DataReceived += (s, e) => received.Set();

        // Neither GetActionParameters nor SetActionParameters is called first.
        Assert.True(scanner.Connect());
        Assert.True(scanner.StartAction());
        Assert.True(received.Wait(10000));

        standIn.Dispose();
        // With the device gone, StopAction and StartAction both report false, yet Disconnect still
        // succeeds.
        Assert.False(scanner.StopAction());
        Assert.False(scanner.StartAction());
        Assert.True(scanner.Disconnect());
    }

    [Fact]
    public void ConnectWhereNoDeviceAnswersFailsWithAnError()
    {
        // Nothing listens on the port in this test.
        var scanner = new _3iT1Scanner("127.0.0.1", Port);
        var errors = new List<string>();
        scanner.ErrorRaised += (s, e) => errors.Add(e.ErrorText);

        Assert.False(scanner.Connect());
        Assert.False(scanner.IsConnected);
        Assert.False(scanner.StartAction());
        // Connect and the refused StartAction together raise two errors, and the later
        // SetActionParameters fails as well.
        Assert.Equal(2, errors.Count);
        Assert.False(scanner.SetActionParameters(new _3iT1ScannerParametersModel { FrameRate = 5 }));
    }

    [Fact]
    public void DeviceReadsRepliesSplitFromTheirLineEndAndIsNotAnsweredByALateReply()
    {
        // An LDCP peer that writes each reply's CRLF apart from its JSON and answers settings/persist late.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            var ns = client.GetStream();
            var reader = new StreamReader(ns);
            for (string line; (line = reader.ReadLine()) != null;)
            {
                var request = JObject.Parse(line);
                var late = (string)request["method"] == "settings/persist";
                // Only settings/persist is held back, for 1500 ms, which is longer than the 1000
                // ms timeout used for it.
                Thread.Sleep(late ? 1500 : 0);
                // Requests whose params entry is scan.frequency get 10, and every other request
                // gets 0.
                var result = (string)request["params"]?["entry"] == "scan.frequency" ? 10 : 0;
                // The JSON is written first and the CRLF 50 ms later, so each reply reaches the
                // client in two separate writes.
                ns.Write(System.Text.Encoding.ASCII.GetBytes($"{{\"jsonrpc\":\"2.0\",\"id\":{request["id"]},\"result\":{result}}}"));
                Thread.Sleep(50);
                ns.Write("\r\n"u8);
            }
        });
        var device = new Device(new NetworkLocation(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port)) { Timeout = 10000 };

        // Only the persist waits 1 s, so a slow machine still opens and reads within the long timeout.
        device.Open();
        // The timeout is lowered only for the persist call, so it fails with TimeoutException
        // before the delayed reply arrives.
        device.Timeout = 1000;
        Assert.Throws<TimeoutException>(device.PersistSettings);
        device.Timeout = 10000;
        // Waiting lets the late persist reply arrive first; both frequency reads must still return
        // 10, so that stray reply is never taken as their answer.
        Thread.Sleep(1500);
        Assert.Equal(10, device.GetScanFrequency());
        Assert.Equal(10, device.GetScanFrequency());
        device.Close();
        listener.Stop();
    }
}
