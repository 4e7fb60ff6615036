/*
 * Lists SI prefixes where each member's integer value is the power-of-ten exponent it stands for
 * and its Description attribute holds the printed symbol, so Kilo is 3 for 10^3 and "k".
 */
using System.ComponentModel; 
using System.Numerics; 
using Newtonsoft.Json; 
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra;

#nullable enable
namespace Peltania.Electronics
{
    public enum UnitPrefix
    {
        /// <summary>
        /// None has no initializer and, as the first member, takes 0, so it means 10^0 with an
        /// empty symbol.
        /// </summary>
        [Description("")]
        None,
        [Description("Z")]
        Zetta = 21,
        [Description("E")]
        Exa = 18,
        [Description("P")]
        Peta = 15,
        [Description("T")]
        Tera = 12,
        [Description("G")]
        Giga = 9,
        [Description("M")]
        Mega = 6,
        [Description("k")]
        Kilo = 3,
        [Description("h")]
        Hecto = 2,
        [Description("da")]
        Deca = 1,
        [Description("d")]
        Deci = -1,
        [Description("c")]
        Centi = -2,
        [Description("m")]
        Milli = -3,
        [Description("μ")]
        Micro = -6,
        [Description("n")]
        Nano = -9,
        [Description("p")]
        Pico = -12,
        [Description("f")]
        femto = -15,
        [Description("a")]
        atto = -18,
        [Description("z")]
        zepto = -21,
    }
}
