namespace ScanViewer.Models
{
    /// <summary>
    /// Scanner model; settings.xml stores it by name.
    /// </summary>
    public enum ScannerType
    {
        XTL302,
        Pavo2,
        LSD102A,
        LSHS1,
        SickLMC5xx,
        GL,
        _3i,
        ILSF13,
        CX1S3
    }
}
