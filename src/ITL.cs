namespace Peltania.Electronics
{
    /// <summary>
    /// Marks a transmission line part.
    /// </summary>
    public interface ITL
    {
    }
}
