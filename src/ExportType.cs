namespace Peltania.Electronics
{
    /// <summary>
    /// The kind of file FileExporter writes.
    /// </summary>
    public enum ExportType
    {
        Touchstone,
        Csv,
        Ascii,
    }
}
