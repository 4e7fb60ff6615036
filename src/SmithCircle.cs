namespace Peltania.Electronics
{
    /// <summary>
    /// Circle on the Smith chart at one frequency, in reflection-coefficient coordinates.
    /// </summary>
    public class SmithCircle
    {
        public double Frequency { get; set; }

        public DataPoint Center { get; set; }

        public double Radius { get; set; }

        /// <summary>
        /// The gain of a gain circle in dB; stability circles leave it 0.
        /// </summary>
        public virtual double DB { get; set; }
    }
}
