namespace Peltania.Electronics
{
    /// <summary>
    /// Constants of the schematic canvas.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The side of a free-node block; half of it is the routing grid.
        /// </summary>
        public const double GRID = 18;
    }
}
