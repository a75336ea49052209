namespace Microsoft.Web.Administration {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml.Linq;

    /// <summary>
    /// A collection of configuration elements: the child elements with one tag name under the XML
    /// element it wraps. Each child keeps one wrapper, so the same object comes back every time.
    /// </summary>
    public abstract class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement {
        private readonly List<T> _items = new List<T>();
        private string _itemTagName;

        /// <summary>
        /// Wraps the children of an XML element that carry the item tag name.
        /// </summary>
        internal void Initialize(XElement element, string itemTagName) {
            Element = element;
            _itemTagName = itemTagName;
            foreach (XElement child in element.Elements(itemTagName)) {
                T item = CreateNewElement(itemTagName);
                item.Element = child;
                _items.Add(item);
            }
        }

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        public int Count {
            get { return _items.Count; }
        }

        /// <summary>
        /// Gets the element at a position.
        /// </summary>
        public T this[int index] {
            get { return _items[index]; }
        }

        /// <summary>
        /// Makes the wrapper for one element of this collection.
        /// </summary>
        protected abstract T CreateNewElement(string elementTagName);

        /// <summary>
        /// Creates an element that belongs to no collection until it is added.
        /// </summary>
        public T CreateElement() {
            T element = CreateNewElement(_itemTagName);
            element.Element = new XElement(_itemTagName);
            return element;
        }

        /// <summary>
        /// Adds an element at the end of the collection.
        /// </summary>
        public T Add(T element) {
            Element.Add(element.Element);
            _items.Add(element);
            return element;
        }

        /// <summary>
        /// Removes an element.
        /// </summary>
        public void Remove(T element) {
            element.Element.Remove();
            _items.Remove(element);
        }

        /// <summary>
        /// Removes the element at a position.
        /// </summary>
        public void RemoveAt(int index) {
            Remove(_items[index]);
        }

        /// <summary>
        /// Finds the first element whose attribute has the value, ignoring case as IIS does; null
        /// when there is none.
        /// </summary>
        internal T Find(string attributeName, string value) {
            foreach (T item in _items) {
                if (string.Equals((string)item.Element.Attribute(attributeName), value, StringComparison.OrdinalIgnoreCase)) return item;
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator() {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
