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
                // An IPv6 address has 16 bytes, so only its fourth byte changes.
                if (bytes.Length > 3)
                {
                    bytes[3] = 255;
                    result = new IPAddress(bytes).ToString();
                }
            }

            return result;
        }
    }
}
