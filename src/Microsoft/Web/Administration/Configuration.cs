namespace Microsoft.Web.Administration {
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// The configuration held in applicationHost.config, where settings for one path sit in
    /// &lt;location path="..."&gt; elements.
    /// </summary>
    public sealed class Configuration {
        private readonly XDocument _document;

        internal Configuration(XDocument document) {
            _document = document;
        }

        /// <summary>
        /// Gets a section, such as "system.applicationHost/sites", inside the location of a path.
        /// The location and the section are added when they are missing.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath, string locationPath) {
            XElement element = FindLocation(locationPath);
            if (element == null) {
                element = new XElement("location", new XAttribute("path", locationPath));
                _document.Root.Add(element);
            }
            foreach (string name in sectionPath.Split('/')) {
                element = ConfigurationElement.GetOrAddChild(element, name);
            }
            return new ConfigurationSection { Element = element };
        }

        /// <summary>
        /// Moves the settings of a location path to a new path.
        /// </summary>
        public void RenameLocationPath(string oldLocationPath, string newLocationPath) {
            XElement location = FindLocation(oldLocationPath);
            if (location != null) location.SetAttributeValue("path", newLocationPath);
        }

        private XElement FindLocation(string locationPath) {
            foreach (XElement location in _document.Root.Elements("location")) {
                if (string.Equals((string)location.Attribute("path"), locationPath, StringComparison.OrdinalIgnoreCase)) return location;
            }
            return null;
        }
    }

    /// <summary>
    /// A configuration section, such as system.applicationHost/sites.
    /// </summary>
    public sealed class ConfigurationSection : ConfigurationElement {
    }
}
