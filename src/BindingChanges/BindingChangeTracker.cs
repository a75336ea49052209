using Microsoft.Web.Administration;
using System;
using System.Collections.Generic;
using System.Net;

namespace BindingChanges {

    /// <summary>
    /// Represents an ordered collection of pending SSL changes for bindings.
    /// </summary>
    internal sealed partial class BindingChangeTracker {

        /// <summary>
        /// An ordered collection of pending changes.
        /// </summary>
        private List<ChangeEntry> _operations;
        
        /// <summary>
        /// The server in which this configuration is defined.
        /// </summary>
        private ServerManager _serverManager;
        
        /// <summary>
        /// Creates a new instanece of the <see cref="BindingChangeTracker" />
        /// class.
        /// </summary>
        /// <param name="serverManager">
        /// The hosting server manager.
        /// </param>
        internal BindingChangeTracker(ServerManager serverManager) {
            _serverManager = serverManager;
        }

        /// <summary>
        /// Gets a collection of operations.
        /// </summary>
        private IList<ChangeEntry> Operations {
            get {
                // The list is created lazily. After Commit the field is null, so the next record
                // starts a fresh list.
                if (_operations == null) _operations = new List<ChangeEntry>();
                return _operations;
            }
        }

        /// <summary>
        /// Queues up the setting of the <see cref="Binding.CertificateHash" />
        /// and <see cref="Binding.CertificateStoreName" /> attributes.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <param name="certificateHash">
        /// The certificate hash, as a byte array.
        /// </param>
        /// <param name="certificateStoreName">
        /// The name of the certificate store.
        /// </param>
        public void RecordImportCertificate(Binding binding, byte[] certificateHash, string certificateStoreName) {
            ChangeEntry operation = ChangeEntry.CreateImportChange(binding, certificateHash, certificateStoreName);
            Operations.Add(operation);
        }
        
        /// <summary>
        /// Queues up the setting of the properties of an SSL binding.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <param name="originalProtocol">
        /// The original protocol, which is
        /// used to delete the binding.
        /// </param>
        /// <param name="originalEndPoint">
        /// The original end point, which is
        /// used to delete the binding.
        /// </param>
        /// <param name="newProtocol">
        /// The new protocol.
        /// </param>
        /// <param name="newEndPoint">
        /// The new end point.
        /// </param>
        /// <param name="certificateHash">
        /// The certificate hash.
        /// </param>
        /// <param name="certificateStoreName">
        /// The certificate store name.
        /// </param>
        public void RecordReplaceBinding(Binding binding, string originalProtocol, IPEndPoint originalEndPoint, 
                               string newProtocol, IPEndPoint newEndPoint, 
                               byte[] certificateHash, string certificateStoreName) {
            _serverManager.ex();
            ChangeEntry operation = ChangeEntry.CreateReplaceChange(binding, originalEndPoint, originalProtocol, newEndPoint,
                                                            newProtocol, certificateHash, certificateStoreName);
            Operations.Add(operation);
        }
        
        /// <summary>
        /// Queues up the DS mapper flag to be set. This only applies to SSL bindings.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        /// <param name="useDsMapper">
        /// Whether to use the active directory mapper.
        /// </param>
        public void RecordSetDsMapper(Binding binding, bool useDsMapper) {
            ChangeEntry operation = ChangeEntry.CreateDsMapperChange(binding, useDsMapper);
            Operations.Add(operation);
        }

        /// <summary>
        /// Queues up the deletion of the SSL binding.
        /// </summary>
        /// <param name="binding">
        /// The binding.
        /// </param>
        public void RecordDeleteBinding(Binding binding) {
            ChangeEntry operation = ChangeEntry.CreateDeleteChange(binding);
            Operations.Add(operation);
        }
        
        /// <summary>
        /// Removes the queued changes for a binding.
        /// </summary>
        /// <param name="userVisibleBinding">
        /// The binding.
        /// </param>
        internal void RemoveChangesFor(Binding userVisibleBinding) {
            // Iterating backwards keeps RemoveAt from shifting entries not yet visited. Removing
            // index 3 of 5 leaves indices 0 to 2 unchanged.
            for (int i = Operations.Count - 1; i >= 0; i--) {
                var operation = Operations[i];
                // The object casts force a reference comparison, so only this exact instance
                // matches, never another binding with equal values.
                if ((object)operation.GetTargetBinding() == (object)userVisibleBinding) {                    
                    Operations.RemoveAt(i);
                }
            }
        }
        
        /// <summary>
        /// Applies the queued changes.
        /// </summary>
        public void Commit() {
            try {
                // Operations are applied strictly in the order they were recorded. An exception
                // stops the loop, and the remaining entries are not applied.
                for (int i = 0; i < Operations.Count; i++) {
                    var operation = Operations[i];
                    operation.Apply();
                }
            }
            finally {
                // The queue is cleared even when an Apply throws. A later Commit never re-applies
                // entries from a failed one.
                _operations = null;
            }
        }

        /// <summary>
        /// Represents a single operation for IIS.
        /// </summary>
        private class ChangeEntry {
            /// <summary>
            /// An operation.
            /// </summary>
            private ChangeKind _operation;
            
            /// <summary>
            /// The binding the operation applies to.
            /// </summary>
            private Binding _binding;
            
            /// <summary>
            /// An optional hash for the SSL certificate.
            /// </summary>
            private byte[] _certHash;

            /// <summary>
            /// An optional certificate store name.
            /// </summary>
            private string _certStoreName;

            /// <summary>
            /// An optional DS mapper.
            /// </summary>
            private bool _dsMapper;

            /// <summary>
            /// An optional end point, used to delete a binding.
            /// </summary>
            private IPEndPoint _endPoint;

            /// <summary>
            /// An optional new end point, used to create a binding.
            /// </summary>
            private IPEndPoint _newEndPoint;

            /// <summary>
            /// An optional protocol, used to delete a binding.
            /// </summary>
            private string _protocol;

            /// <summary>
            /// An optional new protocol, used to create a binding.
            /// </summary>
            private string _newProtocol;
            
            /// <summary>
            /// Creates an empty operation.
            /// </summary>
            private ChangeEntry() {}
            
            /// <summary>
            /// Gets the binding.
            /// </summary>
            internal Binding GetTargetBinding() {
                return _binding;
            }
            
            /// <summary>
            /// Creates a new instance of the <see cref="ChangeEntry" />
            /// class.
            /// </summary>
            /// <param name="binding">
            /// The binding
            /// </param>
            /// <param name="dsMapper">
            /// Whether to use the DS mapper.
            /// </param>
            /// <returns>
            /// A new operation.
            /// </returns>
            public static ChangeEntry CreateDsMapperChange(Binding binding, bool dsMapper) {
                ChangeEntry operation = new ChangeEntry();
                // Only the binding and flag are set. The hash, store and end point fields stay at
                // their defaults.
                operation._operation = ChangeKind.SetSslFlags;
                operation._binding = binding;
                operation._dsMapper = dsMapper;
                return operation;
            }
            
            /// <summary>
            /// Creates a new instance of the <see cref="ChangeEntry" />
            /// class.
            /// </summary>
            /// <param name="binding">
            /// The binding.
            /// </param>
            /// <returns>
            /// A new operation.
            /// </returns>
            internal static ChangeEntry CreateDeleteChange(Binding binding) {
                ChangeEntry operation = new ChangeEntry();
                operation._operation = ChangeKind.DeleteSslBindings;
                operation._binding = binding;
                return operation;
            }

            /// <summary>
            /// Creates a new instance of the <see cref="ChangeEntry" />
            /// class.
            /// </summary>
            /// <param name="binding">
            /// The binding.
            /// </param>
            /// <param name="endPoint">
            /// The end point.
            /// </param>
            /// <param name="protocol">
            /// The protocol.
            /// </param>
            /// <param name="newEndPoint">
            /// The new end point.
            /// </param>
            /// <param name="newProtocol">
            /// The new protocol.
            /// </param>
            /// <param name="certHash">
            /// The certificate hash.
            /// </param>
            /// <param name="certStoreName">
            /// The name of the certificate store.
            /// </param>
            /// <returns>
            /// A new operation.
            /// </returns>
            internal static ChangeEntry CreateReplaceChange(Binding binding, IPEndPoint endPoint,
                string protocol, IPEndPoint newEndPoint, string newProtocol, byte[] certHash,
                string certStoreName) {
                ChangeEntry operation = new ChangeEntry();
                operation._operation = ChangeKind.SetBinding;
                // The parameter order here is end point before protocol, the reverse of
                // RecordReplaceBinding. Swapped arguments would still compile because the types
                // differ.
                operation._endPoint = endPoint;
                operation._binding = binding;
                operation._protocol = protocol;
                operation._newEndPoint = newEndPoint;
                operation._newProtocol = newProtocol;
                operation._certHash = certHash;
                operation._certStoreName = certStoreName;
                return operation;
            }
            
            /// <summary>
            /// Creates a new instance of the <see cref="ChangeEntry" />
            /// class.
            /// </summary>
            /// <param name="binding">
            /// The binding.
            /// </param>
            /// <param name="certHash">
            /// The certificate hash.
            /// </param>
            /// <param name="certStoreName">
            /// The name of the certificate store.
            /// </param>
            /// <returns>
            /// A new operation.
            /// </returns>
            internal static ChangeEntry CreateImportChange(Binding binding, byte[] certHash,
                                             string certStoreName) {
                ChangeEntry operation = new ChangeEntry();
                operation._operation = ChangeKind.SetSSLCertificate;
                operation._binding = binding;
                operation._certHash = certHash;
                operation._certStoreName = certStoreName;
                return operation;
            }
            
            /// <summary>
            /// Applies the changes.
            /// </summary>
            internal void Apply() {
                switch (_operation) {
                    case ChangeKind.SetSSLCertificate:
                        _binding.ImportCertificate(_certHash, _certStoreName);
                        break;
                        
                    case ChangeKind.SetBinding:
                        // This step runs only when the original protocol was https, matched
                        // case-insensitively.
                        if (string.Equals(_protocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) {
                            CertificateHelpers.HttpServiceConfig.DeleteSslBinding(_endPoint);
                        }
                        // The new binding is made only for https with both an end point and a
                        // hash. For an https to http change only the step above runs. When old and
                        // new end points match, both steps run on it in order.
                        if (string.Equals(_newProtocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) && 
                            _newEndPoint != null && 
                            _certHash != null) {
                            CertificateHelpers.HttpServiceConfig.BindCertHash(_newEndPoint, _certHash, _certStoreName);
                        }
                        break;
                            
                    case ChangeKind.DeleteSslBindings:
                        // Works through the binding instance, so it reads that binding's state at
                        // commit time.
                        _binding.DeleteBinding();
                        break;
                            
                    case ChangeKind.SetSslFlags:
                        // Applies the flag captured when the change was recorded, not the
                        // binding's current value.
                        _binding.SetUseDsMapper(_dsMapper);
                        break;
                }
            }
        }
        
    }

}
