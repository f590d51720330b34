namespace ScanViewer.Interfaces
{
    /// <summary>
    /// Marks the per-type parameter models edited in the scanner parameters dialog.
    /// </summary>
    public interface IScannerParameter
    {
    }
}
