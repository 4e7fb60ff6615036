/*
 * Concrete DataItemBase subclass that adds only an empty constructor.
 */
namespace Peltania.Electronics
{
    public class DataItem : DataItemBase
    {
        public DataItem()
        {
        }
    }
}
