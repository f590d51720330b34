/*
 * Save ignores dir and returns the stored Frame, which may be null.
 */
using Contracts;

namespace XTL302Lib.Models;

public class XTL302ScannerSavedFrameModel : ISavedFrame
{
  public object Save(string dir)
  {
    return this.Frame;
  }
  public XTL302ScannerFrameModel? Frame { get; set; } = null;
}
