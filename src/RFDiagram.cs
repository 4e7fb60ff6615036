/*
 * Declares RFDiagram, a CircuitDiagram subclass that adds only an empty constructor.
 */
namespace Peltania.Electronics
{
    public class RFDiagram : CircuitDiagram
    {

        public RFDiagram()
        {

        }
    }
}
