namespace Microsoft.Web.Administration {

    /// <summary>
    /// An application of a site.
    /// </summary>
    public sealed class Application : ConfigurationElement {
        private VirtualDirectoryCollection _virtualDirectories;

        public string ApplicationPoolName {
            get { return (string)this["applicationPool"]; }
            set { this["applicationPool"] = value; }
        }

        public VirtualDirectoryCollection VirtualDirectories {
            get {
                if (_virtualDirectories == null) {
                    _virtualDirectories = new VirtualDirectoryCollection();
                    _virtualDirectories.Initialize(Element, "virtualDirectory");
                }
                return _virtualDirectories;
            }
        }
    }

    /// <summary>
    /// The applications of a site.
    /// </summary>
    public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application> {

        /// <summary>
        /// Gets the application at this virtual path, such as "/", or null.
        /// </summary>
        public new Application this[string path] {
            get { return Find("path", path); }
        }

        protected override Application CreateNewElement(string elementTagName) {
            return new Application();
        }
    }

    /// <summary>
    /// A virtual directory of an application.
    /// </summary>
    public sealed class VirtualDirectory : ConfigurationElement {
        public string PhysicalPath {
            get { return (string)this["physicalPath"]; }
            set { this["physicalPath"] = value; }
        }
    }

    /// <summary>
    /// The virtual directories of an application.
    /// </summary>
    public sealed class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory> {
        protected override VirtualDirectory CreateNewElement(string elementTagName) {
            return new VirtualDirectory();
        }
    }
}
