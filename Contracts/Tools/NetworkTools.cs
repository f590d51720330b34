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

        /// <summary>
        /// The four bytes of an IPv4 address. A string that does not parse, or an address of
        /// another family, throws a FormatException, so no device field gets a bogus address.
        /// </summary>
        public static byte[] IPv4Bytes(string sip)
        {
            if (!IPAddress.TryParse(sip, out var ip) || ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                throw new FormatException($"{sip}: an IPv4 address is required.");
            return ip.GetAddressBytes();
        }
    }
}
