/*
 * Capture states: idle, stopped and started, numbered 0, 1 and 2.
 */
namespace Contracts.Enums
{
    public enum CaptureModeEnum : int
    {
        cmIDLE,
        cmSTOPPED,
        cmSTARTED
    }
}
