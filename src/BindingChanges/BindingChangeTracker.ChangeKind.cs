namespace BindingChanges {

    internal sealed partial class BindingChangeTracker {

        /// <summary>
        /// The kinds of pending change, one for each way ChangeEntry.Apply acts.
        /// </summary>
        private enum ChangeKind {
            SetSSLCertificate,
            SetBinding,
            DeleteSslBindings,
            SetSslFlags
        }
    }
}
