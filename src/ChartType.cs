namespace Peltania.Electronics
{
    /// <summary>
    /// The chart a diagram plots. The first letter of the name is used as the S/Y/Z prefix of
    /// the series labels, so the names must keep their initials.
    /// </summary>
    public enum ChartType
    {
        SParams,
        YParams,
        ZParams,
        SmithChart,
        LinearChart,
    }
}
