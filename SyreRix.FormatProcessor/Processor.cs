/*
 * Opens a contour file by choosing a format class from its extension, loading the file into it
 * and, if asked, reflecting it. For an unknown extension both Parse and Reflect return null, and
 * the file is not read.
 */
using System.IO;
using SyreRix.FormatProcessor.Interfaces;
using SyreRix.FormatProcessor.Models;
using SyreRix.FormatProcessor.Shared;

namespace SyreRix.FormatProcessor
{
    /// <summary>
    /// Picks a format reader from the file extension. Reflect loads the file and reflects what it
    /// loaded.
    /// </summary>
    public class Processor
    {
        private readonly string _path;
        /// <summary>
        /// Used only for .bin files, as the multi-sensor version; it must be null or a boxed int,
        /// because the unboxing cast throws for other types.
        /// </summary>
        private readonly object _parameter;

        public Processor(string path, object parameter = null)
        {
            _path = path;
            _parameter = parameter;
        }

        public IContour2DFormat Parse()
        {
            var format = GetFormat();
            format?.LoadFromFile(_path);
            return format;
        }

        public IContour2DFormat Reflect(ReflectionType reflectionType = ReflectionType.X)
        {
            var format = Parse();
            format?.Reflect(reflectionType);
            return format;
        }

        private IContour2DFormat GetFormat()
        {
            IContour2DFormat format = null;
            // The extension is lowercased, so .BCP matches as well; a path with no extension gives
            // an empty string and so null.
            switch (Path.GetExtension(_path).ToLower())
            {
                case ".bcp":
                    format = new ContourBcpFormat();
                    break;
                case ".ccp":
                    format = new ContourCcpFormat();
                    break;
                case ".bin":
                    format = new ContourMultiSensorFormat((int)(_parameter ?? 1));
                    break;
            }

            return format;
        }
    }
} 
