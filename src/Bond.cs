namespace Peltania.Electronics
{
    /// <summary>
    /// A bond between parts of a diagram; it holds nothing yet.
    /// </summary>
    public class Bond
    {
    }
}
