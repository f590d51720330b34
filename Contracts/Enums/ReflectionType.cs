/*
 * Chooses the coordinate that Reflect mirrors. For Z, ContourBaseFormat reverses the contour order
 * instead.
 */
using System.ComponentModel;

namespace Contracts.Enums
{
    public enum ReflectionType : int
    {
        [Description("X coordinate is reflected")]
        X,
        [Description("Y coordinate is reflected")]
        Y,
        [Description("Z coordinate is reflected")]
        Z
    }
}
