namespace ScanViewer.Models
{
    /// <summary>
    /// Expanded view mode: the last frame in 2D, or the recorded frames stacked in 3D.
    /// </summary>
    public enum ViewMode
    {
        m2D,
        m3D
    }
}
