namespace Peltania.Electronics
{
    /// <summary>
    /// The side a pin faces; Multi marks the origin of a route.
    /// </summary>
    public enum PinSide
    {
        Right,
        Top,
        Left,
        Bottom,
        Multi,
    }
}
