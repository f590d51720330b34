using Contracts.Enums;

using System.Collections.Generic;

namespace Contracts.Contours
{
    /// <summary>
    /// A file format holding contours, marked in files by its signature.
    /// </summary>
    public interface IContour2DFormat
    {
        /// <summary>
        /// File signature
        /// </summary>
        ulong Signature { get; }

        /// <summary>
        /// Contours
        /// </summary>
        List<IContour2D> Contours { get; set; }

        /// <summary>
        /// Format tag
        /// </summary>
        string Tag { get; set; }

        /// <summary>
        /// Load contours from file
        /// </summary>
        void LoadFromFile(string path);

        /// <summary>
        /// Save contours to file
        /// </summary>
        void SaveToFile(string path);

        /// <summary>
        /// Reflection by specified coordinate
        /// </summary>
        void Reflect(ReflectionType reflectionType);
    }
}
