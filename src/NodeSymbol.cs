/*
 * Declares NodeSymbol, a Symbol with property-change notification and an empty constructor.
 */
namespace Peltania.Electronics
{
    public class NodeSymbol : Symbol, System.ComponentModel.INotifyPropertyChanged
    {
        public NodeSymbol()
        {
        }
    }
}
