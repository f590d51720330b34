/*
 * Wraps a frame for saving; Save ignores dir and returns the Frame object itself.
 */
using Contracts;

namespace CX1S3Lib.Models;

public class CX1S3ScannerSavedFrameModel : ISavedFrame
{
    public object Save(string dir)
    {
        return Frame;
    }
    
    public CX1S3ScannerFrameModel Frame { get; set; }
}
