namespace Microsoft.Web.Administration {

    /// <summary>
    /// An application pool: an &lt;add&gt; element under system.applicationHost/applicationPools.
    /// </summary>
    public sealed class ApplicationPool : ConfigurationElement {
        public string Name {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        public bool Enable32BitAppOnWin64 {
            get { return (bool)this["enable32BitAppOnWin64"]; }
            set { this["enable32BitAppOnWin64"] = value; }
        }
    }

    /// <summary>
    /// The application pools of the server.
    /// </summary>
    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool> {

        /// <summary>
        /// Gets the pool with this name, or null.
        /// </summary>
        public new ApplicationPool this[string name] {
            get { return Find("name", name); }
        }

        /// <summary>
        /// Adds a pool with this name.
        /// </summary>
        public ApplicationPool Add(string name) {
            ApplicationPool pool = CreateElement();
            pool.Name = name;
            return Add(pool);
        }

        protected override ApplicationPool CreateNewElement(string elementTagName) {
            return new ApplicationPool();
        }
    }
}
