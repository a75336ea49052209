namespace Microsoft.Web.Administration {
    using System;

    /// <summary>
    /// A worker process of an application pool.
    /// </summary>
    public sealed class WorkerProcess : ConfigurationElement {
        public int ProcessId {
            get { return Convert.ToInt32(this["processId"]); }
        }
    }
}
