/*
 * X and Y mirror that coordinate; Z reverses the contour order in the format classes.
 */
using System.ComponentModel;

namespace SyreRix.FormatProcessor.Shared
{
    public enum ReflectionType
    {
        [Description("X coordinate is reflected")] X,
        [Description("Y coordinate is reflected")] Y,
        [Description("Z coordinate is reflected")] Z,
    }
}
