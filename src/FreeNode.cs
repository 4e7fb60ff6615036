/*
 * Declares FreeNode, a Component that also implements property-change notification, with an empty
 * constructor.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    public class FreeNode : Component, System.ComponentModel.INotifyPropertyChanged
    {
        public FreeNode()
        {
        }
    }
}
