/*
 * Wraps one scanner frame for saving. Save ignores dir and returns the frame object itself, or
 * null when Frame is unset.
 */
using Contracts;

namespace _3iT1ScannerLib.Models
{
    public class _3iT1ScannerSavedFrameModel : ISavedFrame
    {
        public object Save(string dir)
        {
            object result = null;

            if (Frame != null)
            {
                result = Frame;
            }

            return result;
        }

        public _3iT1ScannerFrameModel Frame { get; set; }
    }
}
