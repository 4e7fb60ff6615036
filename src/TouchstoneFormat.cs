namespace Peltania.Electronics
{
    /// <summary>
    /// The number format of a Touchstone file. The names are written to and parsed from the
    /// option line, so they must stay exactly as they are; DB is the default.
    /// </summary>
    public enum TouchstoneFormat
    {
        DB,
        MA,
        RI,
    }
}
