namespace Peltania.Electronics
{
    /// <summary>
    /// The severity of a message shown to the user.
    /// </summary>
    public enum MessageType
    {
        Info,
        Warning,
    }
}
