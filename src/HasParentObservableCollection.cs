/*
 * Inserts only items implementing IHasParent, first setting their Parent to this collection; null
 * and other items are skipped without error.
 */
using System.Collections.ObjectModel;

namespace Peltania.Electronics
{
    public class HasParentObservableCollection<T> : ObservableCollection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            if (item != null && item is IHasParent)
            {
                (item as IHasParent).Parent = this;
                base.InsertItem(index, item);
            }
        }
    }
}
