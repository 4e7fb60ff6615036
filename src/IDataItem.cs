namespace Peltania.Electronics
{
    /// <summary>
    /// Marks a part whose data comes from a Touchstone file.
    /// </summary>
    public interface IDataItem
    {
    }
}
