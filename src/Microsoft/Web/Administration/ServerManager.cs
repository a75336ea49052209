namespace Microsoft.Web.Administration {
    using System;
    using System.Xml.Linq;
    using BindingChanges;

    /// <summary>
    /// The web server's configuration, read from %windir%\system32\inetsrv\config\applicationHost.config.
    /// Changes stay in memory until CommitChanges.
    /// </summary>
    public sealed class ServerManager {
        private readonly string _path;
        private readonly XDocument _document;
        private SiteCollection _sites;
        private ApplicationPoolCollection _applicationPools;
        private BindingChangeTracker _bindingChanges;
        private bool _changed;

        public ServerManager() {
            _path = Environment.ExpandEnvironmentVariables(@"%windir%\system32\inetsrv\config\applicationHost.config");
            _document = XDocument.Load(_path);
            _document.Changed += delegate { _changed = true; };
        }

        public SiteCollection Sites {
            get {
                if (_sites == null) {
                    _sites = new SiteCollection(this);
                    _sites.Initialize(GetApplicationHostSection("sites"), "site");
                }
                return _sites;
            }
        }

        public ApplicationPoolCollection ApplicationPools {
            get {
                if (_applicationPools == null) {
                    _applicationPools = new ApplicationPoolCollection();
                    _applicationPools.Initialize(GetApplicationHostSection("applicationPools"), "add");
                }
                return _applicationPools;
            }
        }

        public Configuration GetApplicationHostConfiguration() {
            return new Configuration(_document);
        }

        /// <summary>
        /// Applies the pending certificate changes, then writes the file when anything changed.
        /// </summary>
        public void CommitChanges() {
            if (_bindingChanges != null) _bindingChanges.Commit();
            if (_changed) {
                _document.Save(_path);
                _changed = false;
            }
        }

        /// <summary>
        /// Gets the pending certificate changes of this server, made on first use.
        /// </summary>
        internal BindingChangeTracker kfAJeyjwv() {
            if (_bindingChanges == null) _bindingChanges = new BindingChangeTracker(this);
            return _bindingChanges;
        }

        /// <summary>
        /// Marks the configuration as changed. A certificate replace can be queued by a setter that
        /// writes no attribute, and it must still count as a change to commit.
        /// </summary>
        internal void ex() {
            _changed = true;
        }

        private XElement GetApplicationHostSection(string name) {
            return ConfigurationElement.GetOrAddChild(ConfigurationElement.GetOrAddChild(_document.Root, "system.applicationHost"), name);
        }
    }
}
