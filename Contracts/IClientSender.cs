/*
 * Sends a byte buffer along with an expected length and reports success as a bool.
 */
namespace Contracts
{
    public interface IClientSender
    {
        bool Send(byte[] data, int expectedlength);
    }
}
