namespace Microsoft.Web.Administration {
    using System.Xml.Linq;

    /// <summary>
    /// The configuration methods of an element, looked up by name.
    /// </summary>
    public sealed class ConfigurationMethodCollection {
        private readonly ConfigurationElement _element;

        internal ConfigurationMethodCollection(ConfigurationElement element) {
            _element = element;
        }

        public ConfigurationMethod this[string name] {
            get { return new ConfigurationMethod(_element, name); }
        }
    }

    /// <summary>
    /// A configuration method of an element.
    /// </summary>
    public sealed class ConfigurationMethod {
        private readonly ConfigurationElement _element;
        private readonly string _name;

        internal ConfigurationMethod(ConfigurationElement element, string name) {
            _element = element;
            _name = name;
        }

        /// <summary>
        /// Creates one call of this method, with its own input.
        /// </summary>
        public ConfigurationMethodInstance CreateInstance() {
            return new ConfigurationMethodInstance(_element, _name);
        }
    }

    /// <summary>
    /// One call of a configuration method: its input attributes are set, then it is executed.
    /// </summary>
    public sealed class ConfigurationMethodInstance {
        private readonly ConfigurationElement _element;
        private readonly string _name;

        internal ConfigurationMethodInstance(ConfigurationElement element, string name) {
            _element = element;
            _name = name;
            Input = new ConfigurationElement { Element = new XElement("input") };
        }

        /// <summary>
        /// Gets the input of the call.
        /// </summary>
        public ConfigurationElement Input { get; private set; }

        /// <summary>
        /// Runs the method on its element.
        /// </summary>
        public void Execute() {
            _element.ExecuteMethod(_name, Input);
        }
    }
}
