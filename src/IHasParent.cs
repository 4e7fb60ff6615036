namespace Peltania.Electronics
{
    /// <summary>
    /// An item that knows the collection holding it.
    /// </summary>
    public interface IHasParent
    {
        object Parent { get; set; }
    }
}
