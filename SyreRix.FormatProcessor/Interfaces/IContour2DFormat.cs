/*
 * Common shape of the format classes: a file signature, the contour list, a display tag, loading
 * and saving a file, and reflecting the contours in place.
 */
using System.Collections.Generic;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor.Interfaces
{
    public interface IContour2DFormat
    {
        ulong Signature { get; }
        List<IContour2D> Contours { get; set; }
        string Tag { get; set; }
        void LoadFromFile(string path);
        void SaveToFile(string path);
        void Reflect(ReflectionType reflectionType);
    }
}
