/*
 * Numbers the device functions. Each value indexes Sdk.DataFlags to pick the flag that starts a
 * request or response payload.
 */
namespace Pavo2Lib.Sdk
{
    public enum Function
    {
        Lock = 0,
        Sn = 5,
        Capture = 6,
        AngleRange = 7,
        AngleResolution = 8,
        MotorSpeed = 9,
        Intensity = 10,
        Echo = 13,
        Ip = 15,
        Port = 16,
        OutdoorStrengthen = 18,
        Frame = 23
    }
}
