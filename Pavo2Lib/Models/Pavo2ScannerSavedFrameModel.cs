/*
 * Wraps a frame for ISavedFrame. Save ignores the directory and returns the wrapped frame object.
 */
using Contracts;

using Pavo2Lib.Model;

namespace Pavo2Lib.Models
{
    public class Pavo2ScannerSavedFrameModel : ISavedFrame {
        public Pavo2ScannerFrameModel Frame { get; set; }

        public object Save(string dir) {
            return Frame;
        }
    }
}
