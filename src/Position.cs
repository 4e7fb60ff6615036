namespace Peltania.Electronics
{
    using System.Globalization;

    /// <summary>
    /// A point on the schematic canvas, in canvas units with Y growing downward. It is a class so
    /// that edits through a reference (Pathfinder.Offset) take effect.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Gets/Sets the horizontal coordinate.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets/Sets the vertical coordinate.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Initialize a position at the origin.
        /// </summary>
        public Position()
        {
        }

        /// <summary>
        /// Initialize a position at the given coordinates.
        /// </summary>
        public Position(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// The coordinates as "X,Y" in the invariant culture; wire ends are matched by this text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", this.X, this.Y);
        }
    }
}
