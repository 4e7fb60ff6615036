/*
 * Selects whether a wire route starts with its horizontal or vertical leg, stored as 0 and 1.
 */
using System.Numerics; 
using Newtonsoft.Json; 
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra;

#nullable enable
namespace Peltania.Electronics
{
    public enum WireDirection
    {
        HorizontalFirst = 0,
        VerticalFirst = 1,
    }
}
