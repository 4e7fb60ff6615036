namespace Peltania.Electronics
{
    /// <summary>
    /// How the navigator routes a wire between two points.
    /// </summary>
    public enum PathMode
    {
        ShortestLine,
        NoCutThrough,
        AllSnapToGrid,
    }
}
