using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Contracts;
using Xunit;

namespace ScanSystem.Tests;

/// <summary>The network clients and the TCP server of Contracts against peers made here on 127.0.0.1.</summary>
public class NetworkClientTests
{
    /// <summary>
    /// Shared limit for Next, the socat link and the signal waits.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

    /// <summary>Records what a client raises.</summary>
    sealed class Events
    {
        public readonly BlockingCollection<object> Data = new();
        public readonly BlockingCollection<string> Errors = new();

        public Events(AbstractNetworkClient client)
        {
            client.DataReceived += (s, e) => Data.Add(e.Data);
            client.ErrorRaised += (s, e) => Errors.Add(e.ErrorText);
        }
    }

    /// <summary>A TCP peer on loopback that answers each request with the replies the test gives it.</summary>
    static (TcpListener listener, BlockingCollection<byte[]> requests) TcpPeer(params byte[][] replies)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var requests = new BlockingCollection<byte[]>();
        // The peer reads once per reply and answers it, so each request must come in one read of
        // at most 256 bytes. After the last reply it keeps reading without answering until the
        // client closes.
        Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            var ns = client.GetStream();
            var buf = new byte[256];
            foreach (var reply in replies)
            {
                int n = ns.Read(buf, 0, buf.Length);
                // buf[..n] copies the n bytes read, so later reads into buf do not change what was
                // queued.
                requests.Add(buf[..n]);
                ns.Write(reply);
            }
            while (ns.Read(buf, 0, buf.Length) > 0) { } // silent from here until the client goes
        });
        return (listener, requests);
    }

    /// <summary>The next thing raised or sent, waiting at most <see cref="Wait"/>.</summary>
    static T Next<T>(BlockingCollection<T> raised)
    {
        Assert.True(raised.TryTake(out var item, Wait), "nothing came");
        return item!;
    }

    static int Port(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>
    /// A system-chosen loopback port, released at once, for the servers that must be given a port
    /// number: HttpListener and ScanSystemTcpServerSync.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = Port(l);
        l.Stop();
        return port;
    }

    [Fact]
    public void TcpClientRaisesTheReplyAndReportsASilentPeer()
    {
        var (listener, requests) = TcpPeer(new byte[] { 0xA1, 0xA2, 0xA3, 0xA4 });
        using var client = new ScanSystemTCPClient("127.0.0.1", Port(listener), 1000);
        var events = new Events(client);

        Assert.True(client.Connect());
        // The second argument is the reply length to wait for; the peer's 4-byte reply matches it
        // and is raised as one block.
        client.Send(new byte[] { 1, 2, 3 }, 4);
        Assert.Equal(new byte[] { 1, 2, 3 }, Next(requests));
        Assert.Equal(new byte[] { 0xA1, 0xA2, 0xA3, 0xA4 }, Next(events.Data));

        // The peer has no reply left, so the 2 expected bytes never come: the client raises the
        // timeout message and no data.
        client.Send(new byte[] { 9 }, 2);
        Assert.Contains("Время ожидания данных истекло", Next(events.Errors));
        Assert.Empty(events.Data);
        listener.Stop();
    }

    [Fact]
    public void TcpClientCutsRepliesToTheExpectedLengthsAcrossReads()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var secondPart = new SemaphoreSlim(0);
        // The peer answers the first request with 2 bytes, then holds back the other 3 until the
        // test releases secondPart.
        Task.Run(() =>
        {
            using var peer = listener.AcceptTcpClient();
            var ns = peer.GetStream();
            ns.Read(new byte[16], 0, 16);
            ns.Write(new byte[] { 1, 2 });
            secondPart.Wait(Wait);
            ns.Write(new byte[] { 3, 4, 5 });
            ns.Read(new byte[16], 0, 16);
        });
        using var client = new ScanSystemTCPClient("127.0.0.1", Port(listener), 1000);
        var events = new Events(client);
        Assert.True(client.Connect());

        client.Send(new byte[] { 0x10 }, 4); // 2 of 4 bytes: nothing yet
        Assert.Empty(events.Data);
        secondPart.Release();
        client.Send(null); // polls: the 4 bytes go out, the 5th waits for the next reply

        // The block joins bytes from two reads: 1 and 2 from the first, 3 and 4 from the second.
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, Next(events.Data));
        Assert.Empty(events.Errors);
        listener.Stop();
    }

    [Fact]
    public void TcpClientSendFailsOnAResetConnectionAndKeepsNoLengthForIt()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var reset = new ManualResetEventSlim();
        Task.Run(() =>
        {
            using (var first = listener.AcceptTcpClient())
                first.LingerState = new LingerOption(true, 0); // closing it resets the connection
            reset.Set();
            using var second = listener.AcceptTcpClient();
            var ns = second.GetStream();
            ns.Read(new byte[16], 0, 16);
            ns.Write(new byte[] { 0xB1, 0xB2 });
            ns.Read(new byte[16], 0, 16);
        });
        using var client = new ScanSystemTCPClient("127.0.0.1", Port(listener), 1000);
        var events = new Events(client);
        Assert.True(client.Connect());
        Assert.True(reset.Wait(Wait));
        client.Send(null); // takes in the reset

        // The send on the reset connection returns false. If its expected length of 4 were still
        // queued, the 2-byte reply after reconnecting would not complete it and nothing would be
        // raised.
        Assert.False(client.Send(new byte[] { 1 }, 4));
        client.Disconnect();
        // The listener's second AcceptTcpClient takes this new connection.
        Assert.True(client.Connect());
        client.Send(new byte[] { 2 }, 2);
        Assert.Equal(new byte[] { 0xB1, 0xB2 }, Next(events.Data));
        listener.Stop();
    }

    [Fact]
    public void TcpClient2RaisesTheReplyAndReportsASilentPeer()
    {
        var (listener, requests) = TcpPeer(new byte[] { 7, 6, 5 });
        // ScanSystemTCPClient2 sends without an expected length and raises what the peer sent.
        using var client = new ScanSystemTCPClient2("127.0.0.1", Port(listener), 1000);
        var events = new Events(client);

        Assert.True(client.Connect());
        client.Send(new byte[] { 5, 6, 7 });
        Assert.Equal(new byte[] { 5, 6, 7 }, Next(requests));
        Assert.Equal(new byte[] { 7, 6, 5 }, Next(events.Data));

        client.Send(new byte[] { 9 });
        Assert.Contains("Время ожидания данных истекло", Next(events.Errors));
        Assert.Empty(events.Data);
        listener.Stop();
    }

    /// <summary>A UDP peer on loopback that answers one datagram with its bytes reversed.</summary>
    static UdpClient UdpPeer(BlockingCollection<byte[]> requests)
    {
        // A 5 s receive timeout ends the peer's task with an exception if no datagram comes.
        var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        peer.Client.ReceiveTimeout = 5000;
        Task.Run(() =>
        {
            var from = new IPEndPoint(IPAddress.Any, 0);
            var request = peer.Receive(ref from);
            requests.Add(request);
            // The bytes are reversed so that the reply differs from an echo of the request.
            peer.Send(request.Reverse().ToArray(), request.Length, from);
        });
        return peer;
    }

    [Fact]
    public void UdpClientRaisesTheReply()
    {
        var requests = new BlockingCollection<byte[]>();
        using var peer = UdpPeer(requests);
        // Local port 0 lets the system pick the client's port; the remote port is the peer's.
        using var client = new ScanSystemUDPClient(0, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint!).Port, 1000);
        var events = new Events(client);

        Assert.True(client.Connect());
        client.Send(new byte[] { 1, 2, 3 }, 3);

        Assert.Equal(new byte[] { 1, 2, 3 }, Next(requests));
        Assert.Equal(new byte[] { 3, 2, 1 }, Next(events.Data));
        Assert.Empty(events.Errors);
    }

    [Fact]
    public void UdpClient2ReturnsTheReply()
    {
        var requests = new BlockingCollection<byte[]>();
        using var peer = UdpPeer(requests);
        using var client = new ScanSystemUDPClient2(0, "127.0.0.1", ((IPEndPoint)peer.Client.LocalEndPoint!).Port, 1000);

        Assert.True(client.Connect());

        // ScanSystemUDPClient2 returns the reply from Send itself instead of raising it.
        Assert.Equal(new byte[] { 4, 5, 6 }, client.Send(new byte[] { 6, 5, 4 }));
        Assert.Equal(new byte[] { 6, 5, 4 }, Next(requests));
    }

    [Fact]
    public void UdpClientsFreeTheirLocalPortWhenConnectFails()
    {
        var makers = new Func<int, int, AbstractNetworkClient>[]
        {
            (local, remote) => new ScanSystemUDPClient(local, "127.0.0.1", remote, 1000),
            (local, remote) => new ScanSystemUDPClient2(local, "127.0.0.1", remote, 1000),
        };
        foreach (var make in makers)
        {
            int local;
            // The probe learns a free UDP port and gives it back when disposed.
            using (var probe = new UdpClient(0))
                local = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
            using var failed = make(local, 70000); // no such port: Connect fails after the bind
            Assert.False(failed.Connect());
            // This uses the same local port with a valid remote; since failed is not yet disposed,
            // the bind succeeds only if the failed Connect released the port.
            using var next = make(local, 9);
            Assert.True(next.Connect());
        }
    }

    [Fact]
    public void HttpClientGetRaisesThePageWithoutCommentBlocks()
    {
        int port = FreePort();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        var urls = new BlockingCollection<string>();
        Task.Run(async () =>
        {
            while (http.IsListening)
            {
                var ctx = await http.GetContextAsync();
                urls.Add(ctx.Request.RawUrl!);
                // The body holds two comment blocks; the client must remove both, leaving
                // <p>state=ok</p>.
                ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes("<p><!--#echo var=\"x\" -->state=<!-- 1 -->ok</p>"));
                ctx.Response.Close();
            }
        });
        using var client = new ScanSystemHTTPClient("127.0.0.1", port, 2000);
        var events = new Events(client);

        Assert.True(client.Connect());
        client.SetActionParameters(ScanSystemHTTPClient.HttpRequestTypeEnum.rtGET, "/status?id=1");
        client.StartAction();

        // RawUrl shows the path and query as the client sent them.
        Assert.Equal("/status?id=1", Next(urls));
        Assert.Equal("<p>state=ok</p>", Next(events.Data));
        Assert.Empty(events.Errors);
        client.SetActionParameters(); // StopAction on Dispose would send the request again
    }

    /// <summary>A pseudo-terminal made by socat that stands in for a serial device.</summary>
    sealed class Pty : IDisposable
    {
        /// <summary>
        /// Temporary directory for the link that socat creates to the pseudo-terminal.
        /// </summary>
        readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("pty");
        readonly Process _socat;
        public string Link => Path.Combine(_dir.FullName, "ttyV0");

        public Pty(string options, string device)
        {
            // socat joins a new pseudo-terminal to the given device; the terminal is linked at
            // Link and set to raw with no echo, so bytes pass unchanged, and the options go first.
            _socat = Process.Start("socat", $"{options} PTY,link={Link},raw,echo=0 {device}");
            var until = DateTime.Now + Wait;
            // Waits up to Wait for socat to create the link; on timeout it goes on without failing
            // here.
            while (!File.Exists(Link) && DateTime.Now < until)
                Thread.Sleep(20);
        }

        public void Dispose()
        {
            // The process is killed and awaited before the directory that holds its link is
            // deleted.
            _socat.Kill();
            _socat.WaitForExit();
            _dir.Delete(true);
        }
    }

    [Fact]
    public void ComClientRaisesTheExpectedBytesFromAnEchoingDevice()
    {
        // EXEC:cat writes back every byte it reads, so the device echoes each request.
        using var pty = new Pty("", "EXEC:cat");
        using var client = new ScanSystemCOMClient(pty.Link, 1000);
        var events = new Events(client);

        Assert.True(client.Connect());
        Assert.True(client.StartAction());
        client.SetActionParameters(new byte[] { 0x10, 0x20, 0x30 }, 3);

        Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, Next(events.Data));
        client.StopAction();
        Assert.Empty(events.Errors);
    }

    [Fact]
    public void ComClientBuiltOnASerialPortOpensItAndRaisesTheReply()
    {
        using var pty = new Pty("", "EXEC:cat");
        // The port is handed over unopened; the assert below shows that Connect opens it.
        var port = new SerialPort(pty.Link, 9600);
        using var client = new ScanSystemCOMClient(port, 1000);
        var events = new Events(client);

        Assert.True(client.Connect());
        Assert.True(port.IsOpen);
        client.StartAction();
        client.SetActionParameters(new byte[] { 0x55 }, 1);

        Assert.Equal(new byte[] { 0x55 }, Next(events.Data));
        client.StopAction();
    }

    [Fact]
    public void ComClientReportsASilentDevice()
    {
        // With -u, socat moves data one way only, from the pseudo-terminal to /dev/null, so
        // nothing ever comes back.
        using var pty = new Pty("-u", "OPEN:/dev/null");
        using var client = new ScanSystemCOMClient(pty.Link, 300);
        var events = new Events(client);
        Assert.True(client.Connect());
        client.StartAction();

        // Two bytes are awaited and none arrive, so the client raises its no-answer error and no
        // data.
        client.SetActionParameters(new byte[] { 0x40 }, 2);

        Assert.Contains("Нет ответа", Next(events.Errors));
        client.StopAction();
        Assert.Empty(events.Data);
    }

    [Fact]
    public void TcpServerRaisesTheDataAnswersInTheHandlerAndReportsTheClosedConnection()
    {
        int port = FreePort();
        var server = new ScanSystemTcpServerSync((ushort)port);
        var lost = new ManualResetEventSlim();
        // The handler answers inside DataReceived with each byte plus one, so {1, 2, 3} comes back
        // as {2, 3, 4}.
        server.DataReceived += (s, e) => server.Send(((byte[])e.Data).Select(b => (byte)(b + 1)).ToArray());
        server.ConnectionLostEvent += (s, e) => lost.Set();
        server.Start();
        try
        {
            using (var client = new TcpClient())
            {
                client.Connect("127.0.0.1", port);
                var ns = client.GetStream();
                ns.ReadTimeout = 5000;
                ns.Write(new byte[] { 1, 2, 3 });
                var reply = new byte[16];
                // The 3-byte reply is expected in one read, with the 5 s read timeout set above.
                int n = ns.Read(reply, 0, reply.Length);
                Assert.Equal(new byte[] { 2, 3, 4 }, reply[..n]);
                Assert.False(lost.IsSet);
            }
            // Disposing the client closes the connection, which the server reports through
            // ConnectionLostEvent.
            Assert.True(lost.Wait(Wait));
            // Send is retried until it returns false, which shows that the server has no client
            // left to write to.
            Assert.True(SpinWait.SpinUntil(() => !server.Send(new byte[] { 1 }), Wait));
        }
        finally { server.Stop(); }
    }
}
