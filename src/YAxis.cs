/*
 * Lists the quantities a plot's y-axis can show, with each Description giving the label text; the
 * members have no explicit values, so they number 0 to 9 in the order listed.
 */
using System.ComponentModel; 
using System.Numerics; 
using Newtonsoft.Json; 
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra;

#nullable enable
namespace Peltania.Electronics
{
    public enum YAxis
    {
        [Description("dB")]
        dB,
        [Description("Magnitude")]
        Magnitude,
        [Description("Real")]
        Real,
        [Description("Imaginary")]
        Imaginary,
        /// <summary>
        /// Only this label names a unit, degrees.
        /// </summary>
        [Description("Phase (°)")]
        Phase,
        [Description("KFactor")]
        KFactor,
        [Description("Noise")]
        Noise,
        [Description("Gain")]
        Gain,
        [Description("VSWR")]
        VSWR,
        [Description("Time")]
        Time,
    }
}
