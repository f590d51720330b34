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
}
