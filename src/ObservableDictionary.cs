/*
 * Keeps key-value pairs in a plain list, appended by Add and emptied by Clear, and raises
 * CollectionChanged and then a "Count" PropertyChanged after either change. ReadXml rebuilds the
 * pairs through Add and WriteXml writes them in list order, so a round trip keeps the order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Peltania.Electronics
{
    /// <summary>
    /// Key-value pairs in insertion order that report their changes. Adding a key that is already
    /// present leaves the entry alone: loading a diagram adds each Smith frequency again after its
    /// noise entries were read. It writes itself to XML as Key and Value elements, because
    /// XmlSerializer cannot handle a dictionary.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged, INotifyPropertyChanged, IXmlSerializable
    {
        /// <summary>
        /// Static, so each closed generic type builds its two serializers once; the root names are
        /// the element names ReadXml expects.
        /// </summary>
        private static readonly XmlSerializer keySerializer = new XmlSerializer(typeof(TKey), new XmlRootAttribute("Key"));
        private static readonly XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue), new XmlRootAttribute("Value"));

        /// <summary>
        /// A list rather than a Dictionary keeps insertion order, so the key check in Add scans
        /// every entry.
        /// </summary>
        private readonly List<KeyValuePair<TKey, TValue>> items = new List<KeyValuePair<TKey, TValue>>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Appends the pair unless the key is already present.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // Keys are matched with TKey's default equality; a duplicate returns without raising
            // any event.
            if (this.items.Exists(item => EqualityComparer<TKey>.Default.Equals(item.Key, key)))
            {
                return;
            }
            KeyValuePair<TKey, TValue> pair = new KeyValuePair<TKey, TValue>(key, value);
            this.items.Add(pair);
            // Count - 1 is the index of the pair just appended.
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, pair, this.items.Count - 1));
        }

        public void Clear()
        {
            this.items.Clear();
            // A Reset carries no items, so listeners must reread the whole collection.
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, e);
            }
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs("Count"));
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // This must be read before ReadStartElement moves past the tag; an empty element has
            // no end tag for ReadEndElement to consume.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }
            // MoveToContent skips whitespace, and the loop stops at the wrapper's end tag; each
            // pass reads one Key element and then one Value element.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                TKey key = (TKey)keySerializer.Deserialize(reader);
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                // Through Add, a key repeated in the file keeps its first value.
                this.Add(key, value);
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only the child elements are written; the serializer writes the wrapper element that
            // ReadXml opens and closes.
            foreach (KeyValuePair<TKey, TValue> pair in this.items)
            {
                keySerializer.Serialize(writer, pair.Key);
                valueSerializer.Serialize(writer, pair.Value);
            }
        }
    }
}
