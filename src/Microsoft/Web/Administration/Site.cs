namespace Microsoft.Web.Administration {
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// A site: the &lt;site&gt; element under system.applicationHost/sites.
    /// </summary>
    public sealed class Site : ConfigurationElement {
        private readonly ServerManager _serverManager;
        private BindingCollection _bindings;
        private ApplicationCollection _applications;

        internal Site(ServerManager serverManager) {
            _serverManager = serverManager;
        }

        public string Name {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        public BindingCollection Bindings {
            get {
                if (_bindings == null) {
                    _bindings = new BindingCollection(_serverManager);
                    _bindings.Initialize(GetOrAddChild(Element, "bindings"), "binding");
                }
                return _bindings;
            }
        }

        public ApplicationCollection Applications {
            get {
                if (_applications == null) {
                    _applications = new ApplicationCollection();
                    _applications.Initialize(Element, "application");
                }
                return _applications;
            }
        }
    }

    /// <summary>
    /// The sites of the server.
    /// </summary>
    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site> {
        private readonly ServerManager _serverManager;

        internal SiteCollection(ServerManager serverManager) {
            _serverManager = serverManager;
        }

        /// <summary>
        /// Gets the site with this name, or null.
        /// </summary>
        public new Site this[string name] {
            get { return Find("name", name); }
        }

        /// <summary>
        /// Adds a site with the next free id, one binding, and a root application whose root
        /// virtual directory points at the physical path.
        /// </summary>
        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath) {
            int id = 0;
            foreach (Site existing in this) {
                id = Math.Max(id, (int?)existing.Element.Attribute("id") ?? 0);
            }
            Site site = CreateElement();
            site.Name = name;
            site["id"] = id + 1;
            site.Element.Add(new XElement("application", new XAttribute("path", "/"),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath))));
            // A binding that does not parse throws here, before the site joins the collection.
            site.Bindings.Add(bindingInformation, bindingProtocol);
            return Add(site);
        }

        protected override Site CreateNewElement(string elementTagName) {
            return new Site(_serverManager);
        }
    }
}
