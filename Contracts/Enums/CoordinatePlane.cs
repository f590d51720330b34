/*
 * Lists the six ordered pairs of the X, Y and Z axes, each with a display description.
 */
using System.ComponentModel;

namespace Contracts.Enums
{
    public enum CoordinatePlane: int
    {
        [Description("XY")]
        XY,
        [Description("XZ")]
        XZ,
        [Description("YZ")]
        YZ,
        [Description("YX")]
        YX,
        [Description("ZX")]
        ZX,
        [Description("ZY")]
        ZY
    }
}
