using System.Net;
using System.Net.Sockets;

namespace ScanSystem.Tests;

public static class Loopback
{
    /// <summary>
    /// A loopback port that nothing listens on (one the system just gave out and took back).
    /// </summary>
    public static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// A peer on a free loopback port that takes one client and runs serve on its stream.
    /// </summary>
    public static int Serve(Action<NetworkStream> serve)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            using var client = listener.AcceptTcpClient();
            listener.Stop();
            serve(client.GetStream());
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
