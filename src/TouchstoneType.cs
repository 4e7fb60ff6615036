namespace Peltania.Electronics
{
    /// <summary>
    /// The parameter of a Touchstone file; the first letter goes into the option line.
    /// </summary>
    public enum TouchstoneType
    {
        SnP,
        YnP,
        ZnP,
    }
}
