/*
 * Collection of worker process configuration elements, each created empty by CreateNewElement and
 * looked up by process id.
 */
namespace Microsoft.Web.Administration {
    using System.Diagnostics;

    /// <summary>
    ///  Represents the urn:WorkerProcess element in the ApplicationHost.config file.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public sealed class WorkerProcessCollection : ConfigurationElementCollectionBase<WorkerProcess> {
        internal WorkerProcessCollection(){
        }

        protected override WorkerProcess CreateNewElement(string elementTagName) {
            return new WorkerProcess();
        }

        /// <summary>
        /// Scans linearly, skips null entries and returns the first element whose ProcessId
        /// matches, or null when none does.
        /// </summary>
        public WorkerProcess GetWorkerProcess(int processId) {
            foreach (WorkerProcess workerProcess in this) {
                if (workerProcess != null && workerProcess.ProcessId == processId) return workerProcess;
            }

            return null;
        }
    }
}
