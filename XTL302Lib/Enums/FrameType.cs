/*
 * Packet kinds: Stream frames carry points, Response frames answer pending requests.
 */
namespace XTL302Lib.Enums
{
    public enum FrameType : int
    {
        Request = 0,
        Response = 1,
        Stream = 2,
    };
}
