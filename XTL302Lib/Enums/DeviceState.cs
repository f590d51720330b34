/*
 * Device operating states; SetState sends one and expects it echoed back.
 */
namespace XTL302Lib.Enums
{
    public enum DeviceState : int
    {
        Measurement = 0,
        Idle,
        Undefinite = 255,
    };
}
