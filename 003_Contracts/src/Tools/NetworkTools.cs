using System.Net;

namespace Contracts.Tools
{
    public static class NetworkTools
    {
        public static string Host2Broadcast(string sip)
        {
            string result = IPAddress.None.ToString();
            if (IPAddress.TryParse(sip, out var ip))
            {
                var bytes = ip.GetAddressBytes();
                // Only an IPv4 address has a broadcast; any other keeps the None fallback.
                if (bytes.Length == 4)
                {
                    bytes[3] = 255;
                    result = new IPAddress(bytes).ToString();
                }
            }

            return result;
        }
    }
}
