namespace Microsoft.Web.Administration {
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// An element of applicationHost.config. Its attributes are read from and written to the XML
    /// element it wraps; an element made by CreateElement is not in the file until it is added.
    /// </summary>
    public class ConfigurationElement {

        /// <summary>
        /// Attributes that IIS types as boolean. They read as bool, false when absent; all others
        /// read as their text, null when absent.
        /// </summary>
        private static readonly string[] BooleanAttributes = { "serverAutoStart", "enable32BitAppOnWin64", "useDsMapper" };

        /// <summary>
        /// The XML element behind this configuration element.
        /// </summary>
        internal XElement Element { get; set; }

        /// <summary>
        /// Gets or sets an attribute value, as GetAttributeValue and SetAttributeValue do.
        /// </summary>
        public object this[string attributeName] {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }

        /// <summary>
        /// Gets the configuration methods that can run on this element.
        /// </summary>
        public ConfigurationMethodCollection Methods {
            get { return new ConfigurationMethodCollection(this); }
        }

        /// <summary>
        /// Gets an attribute of this element by name.
        /// </summary>
        public ConfigurationAttribute GetAttribute(string attributeName) {
            return new ConfigurationAttribute(this, attributeName);
        }

        /// <summary>
        /// Gets the typed value of an attribute.
        /// </summary>
        public object GetAttributeValue(string attributeName) {
            string text = (string)Element.Attribute(attributeName);
            if (Array.IndexOf(BooleanAttributes, attributeName) < 0) return text;
            return text != null && bool.Parse(text);
        }

        /// <summary>
        /// Sets an attribute value. A bool is written as IIS writes it, "true" or "false".
        /// </summary>
        public void SetAttributeValue(string attributeName, object value) {
            string text = value is bool ? XmlConvert.ToString((bool)value) : Convert.ToString(value, CultureInfo.InvariantCulture);
            Element.SetAttributeValue(attributeName, text);
        }

        /// <summary>
        /// Runs a configuration method of this element. Elements that have none refuse every name.
        /// </summary>
        internal virtual void ExecuteMethod(string methodName, ConfigurationElement input) {
            throw new NotSupportedException(methodName);
        }

        /// <summary>
        /// Gets the first child element with the given name, adding it when there is none.
        /// </summary>
        internal static XElement GetOrAddChild(XElement parent, string name) {
            XElement child = parent.Element(name);
            if (child == null) {
                child = new XElement(name);
                parent.Add(child);
            }
            return child;
        }
    }

    /// <summary>
    /// An attribute of a configuration element.
    /// </summary>
    public sealed class ConfigurationAttribute {
        private readonly ConfigurationElement _element;
        private readonly string _name;

        internal ConfigurationAttribute(ConfigurationElement element, string name) {
            _element = element;
            _name = name;
        }

        /// <summary>
        /// Gets or sets the typed value of the attribute.
        /// </summary>
        public object Value {
            get { return _element.GetAttributeValue(_name); }
            set { _element.SetAttributeValue(_name, value); }
        }
    }
}
