using System.Numerics; 
using Newtonsoft.Json; 
using Microsoft.FSharp.Collections;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.LinearAlgebra;
using Meta.Numerics.Matrices;

#nullable enable
namespace Peltania.Electronics
{
    public enum WireDirection
    {
        /// <summary>
        /// Values are explicit, so stored or serialized numbers keep meaning if members are
        /// reordered.
        /// </summary>
        HorizontalFirst = 0,
        VerticalFirst = 1,
    }
}
