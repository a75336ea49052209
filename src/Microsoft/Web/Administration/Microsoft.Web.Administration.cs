using Microsoft.Web.Administration;

using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;

namespace Microsoft.Web.Administration {
	/// <summary>
	/// Represents a binding of a site.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("Protocol = {Protocol}, BindingInformation = {BindingInformation}")]
	public partial class Binding : ConfigurationElement {

		/// <summary>
		/// The server manager that hosts this binding.
		/// </summary>
		private ServerManager _serverManager;

		/// <summary>
		/// The cached end point.
		/// </summary>
		private IPEndPoint _endPoint;

		/// <summary>
		/// The cached host.
		/// </summary>
		private string _host;

		/// <summary>
		/// The cached isIPPortHostBinding.
		/// </summary>
		private bool _isIPPortHostBinding;

		/// <summary>
		/// The cached cert hash.
		/// </summary>
		private byte[] _certificateHash;
		
		/// <summary>
		/// The cached certificate store name.
		/// </summary>
		private string _certificateStoreName;
		
		/// <summary>
		/// The cached DS mapper flag.
		/// </summary>
		private bool _useDsMapper;
		
		/// <summary>
		/// Whether the DS mapper flag has been set.
		/// </summary>
		private bool _conventionAttemptMade;
		
		/// <summary>
		/// Creates a new instance of the <see cref="Binding" /> class.
		/// </summary>
		/// <param name="serverManager">
		/// The hosting server.
		/// </param>
		internal Binding(ServerManager serverManager) {
			_serverManager = serverManager;
		}

		/// <summary>
		/// Gets or sets the binding information for a protocol used by a site.
		/// </summary>
		/// <value>
		/// The string that defines the permitted format of the binding
		/// information for a protocol used by a site.
		/// </value>
		public String BindingInformation {
			get { return (string)this["bindingInformation"]; }
			set { SetAttributeValue("bindingInformation", value); }
		}

		/// <summary>
		/// Gets or sets the CA X509 certificate hash.
		/// </summary>
		/// <value>
		/// The CA X509 certificate hash.
		/// </value>
		public byte[] CertificateHash {
			get {
				// The hash is read from configuration only for an https binding whose information
				// parses to an end point. A missing or empty attribute leaves the field null, so
				// the next get tries again. Once cached, the value is not re-read.
				if (_certificateHash == null && IsHttpsBinding()) {
					IPEndPoint ep = EndPoint;
					if (ep != null) {
						// look in config for this binding
						string certHash = (string)GetAttributeValue("certificateHash");
						if (!String.IsNullOrEmpty(certHash)) {
							// The attribute holds the hash as hex text, two characters per byte,
							// so a 20-byte hash is stored as 40 characters.
							_certificateHash = CertificateHelpers.HttpServiceConfig.FromHexString(certHash);
						}
					}
				}
				return _certificateHash;
			}
			set {
                // This reads through the getter and may load the hash from configuration. A
                // replace is queued only when a hash is already present. Otherwise the new value
                // is only kept, and BindingCollection.Add queues the import later.
                if (CertificateHash != null) {
				_certificateHash = value;
					IPEndPoint ep = EndPoint;
					// With no protocol or no parsable end point there is nothing to rebind, so the
					// value stays local.
					if (String.IsNullOrEmpty(Protocol) || ep == null) return;

					if (IsHttpsBinding()) {
						// The same protocol and end point are passed as both old and new values,
						// so commit changes only the certificate at that end point.
						_serverManager.kfAJeyjwv().RecordReplaceBinding(
                            this,
                            Protocol,
                            ep,
                            Protocol,
                            ep,
                            _certificateHash, 
                            CertificateStoreName);
				}
			}
                else {
                    _certificateHash = value;
                }
            }
		}
		
		/// <summary>
		/// Gets or sets the certificate store name.
		/// </summary>
		/// <value>
		/// The certificate store name.
		/// </value>
		public string CertificateStoreName {
			get {
				// The store name is loaded the same way as the hash. A null attribute leaves the
				// field null and is read again on the next get.
				if (_certificateStoreName == null && IsHttpsBinding()) {
					IPEndPoint ep = EndPoint;
					if (ep != null) {
						_certificateStoreName = 
                            (string)GetAttributeValue("certificateStoreName");
					}
				}
				return _certificateStoreName;
			}
			set {
                // Null and empty both count as absent. A replace is queued only when a store name
                // is already present, carrying the current hash.
                if (!string.IsNullOrEmpty(CertificateStoreName)) {
				_certificateStoreName = value;
					IPEndPoint ep = EndPoint;
					if (string.IsNullOrEmpty(Protocol) || ep == null) return;

					if (IsHttpsBinding()) {

						_serverManager.kfAJeyjwv().RecordReplaceBinding(
                            this,
                            Protocol,
                            ep,
                            Protocol,
                            ep,
                            CertificateHash, 
                            _certificateStoreName);
					}
				}
                else {
                    _certificateStoreName = value;
                }
            }
        }

		/// <summary>
		/// Gets the end point used by the binding, it is either an address
		/// that defines how to listen for connections or a port number to be
		/// used on any incoming IP address.
		/// </summary>
		/// <value>
		/// The end point.
		/// </value>
		public IPEndPoint EndPoint {
			get {
				// Every get reparses BindingInformation, because ProcessBinding resets the cached
				// fields first.
				ProcessBinding();
				return _endPoint;
			}
		}

		/// <summary>
		/// Gets the host name used by the binding, it is the host header part
		/// of the binding information. This property must not be specified if
		/// the <see cref="IsIPPortHostBinding" /> is false.
		/// </summary>
		/// <value>
		/// The host name represented in Punycode.
		/// </value>
		public String Host {
			get {
				ProcessBinding();
				// Never returns null. The result is empty when the information did not parse.
				if (_host == null) return String.Empty;
				return _host;
			}
		}

		/// <summary>
		/// Determines if the binding uses the HTTP protocol.
		/// </summary>
		/// <returns>
		/// true if the binding uses HTTP; otherwise, false.
		/// </returns>
        private bool IsHttpBinding() {
			return String.Equals(Protocol, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines if the binding uses the HTTPS protocol.
		/// </summary>
		/// <returns>
		/// true if the binding uses HTTPS; otherwise, false.
		/// </returns>
        private bool IsHttpsBinding() {
			return String.Equals(Protocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
		}

        /// <summary>
        /// Gets a value indicating whether this is an IP, port, and host
        /// binding.
        /// </summary>
        /// <value>
        /// true if the binding is an IP, port, and host binding; otherwise,
        /// false.
        /// </value>
        public bool IsIPPortHostBinding {
            get {
				ProcessBinding();
				return _isIPPortHostBinding;
			}
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the certificate
        /// mapper.
        /// </summary>
        /// <value>
        /// <c>true</c> to use the certificate mapper; otherwise, <c>false</c>.
        /// </value>
        public bool UseDsMapper {
            get {
                // Configuration is read on every get until the setter has run. After that the
                // explicitly set value always wins.
                if (!_conventionAttemptMade && IsHttpsBinding()) {
                    IPEndPoint ep = EndPoint;
                    if (ep != null) {
                        _useDsMapper = (bool)GetAttributeValue(
                            "useDsMapper");
                    }
                }
                return _useDsMapper;
			}
			set {
				// This marks the flag as explicit, so the getter stops reading configuration and
				// BindingCollection.Add queues it again after an import.
				_conventionAttemptMade = true;
				_useDsMapper = value;
                // Without a protocol or end point the value is only kept. Add queues it once the
                // binding joins a collection.
                if (String.IsNullOrEmpty(Protocol) || EndPoint == null) return;

                if (IsHttpsBinding()) {
                    _serverManager.kfAJeyjwv().RecordSetDsMapper(this, _useDsMapper);
				}
			}
		}
		
        /// <summary>
        /// Gets a value indicating whether to use the certificate
        /// mapper.
        /// </summary>
        /// <value>
        /// <c>true</c> to use the certificate mapper; otherwise, <c>false</c>.
        /// </value>
        internal bool GetUseDsMapper() {
            // Returns the field without loading from configuration, unlike UseDsMapper. It stays
            // false unless set or loaded earlier.
            return _useDsMapper;
		}
		
		/// <summary>
		/// Gets a value indicating whether the DS mapper flag has been set.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the DS mapper flag has been set; otherwise, <c>false</c>.
		/// </returns>
		internal bool IsDsMapperLoaded() {
			return _conventionAttemptMade;
		}
		
        /// <summary>
        /// Gets or sets the binding protocol.
        /// </summary>
        /// <value>
        /// A string with the binding protocol.
        /// </value>
        public string Protocol {
            get { return (string)this["protocol"]; }
            set { SetAttributeValue("protocol", value); }
        }
		
		/// <summary>
		/// Processes the binding.
		/// </summary>
		private void ProcessBinding() {
			// All three values are reset first, so a failed parse never leaves a stale end point
			// from earlier binding information.
			_isIPPortHostBinding = false;
			_host = String.Empty;
			_endPoint = null;
			
			// Empty information leaves the end point null. Callers treat a null end point as
			// nothing to queue.
			if (String.IsNullOrEmpty(this.BindingInformation)) return;
			
			// Only http and https information is parsed, in the form ip:port:hostname or ip:port.
			// Other protocols always keep a null end point and IsIPPortHostBinding false.
			if (IsHttpBinding() || IsHttpsBinding()) {
				String host;
				IPEndPoint ep = NetEndpoints.EndpointParser.ParseEndpointWithError(this.BindingInformation, out host);
				if (ep != null) {
					_host = host;
					_endPoint = ep;
					_isIPPortHostBinding = true;
				}
			}
		}
		
		/// <summary>
		/// Sets an attribute value and processes this binding
		/// information.
		/// </summary>
		/// <param name="attributeName">
		/// The attribute.
		/// </param>
		/// <param name="value">
		/// The new value.
		/// </param>
		private void SetAttributeValue(string attributeName, string value) {
			// save old
			IPEndPoint originalEndPoint = this.EndPoint;
			// The old values must be captured before the write, because these getters derive their
			// values from the attributes and would return the new ones afterwards.
			string originalProtocol = this.Protocol;
			byte[] originalHash = this.CertificateHash;
			string originalStoreName = this.CertificateStoreName;
			
			this[attributeName] = value;
			
			ProcessBinding();
			// A binding that had no protocol or end point before the write has nothing to replace.
			// Its certificate is queued by Add instead.
			if (String.IsNullOrEmpty(originalProtocol) || originalEndPoint == null) return;
			
            // A replace is queued when either side is https. Going https to http must drop the old
            // certificate binding, and going http to https must create one.
            if (String.Equals(originalProtocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(this.Protocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) {
                _serverManager.kfAJeyjwv().RecordReplaceBinding(
                    this,
                    originalProtocol, 
                    originalEndPoint,
                    this.Protocol, 
                    EndPoint,
                    originalHash, 
                    originalStoreName);
            }
		}

        /// <summary>
        /// Returns a binding information string.
        /// </summary>
        /// <returns>
        /// A string that contains the IP address, port and host name
        /// if the binding is IPPortHost, or else the protocol and binding information.
        /// </returns>
        public override string ToString() {
            // Uses the cached fields without reparsing, so the output reflects the last parse done
            // by EndPoint, Host or IsIPPortHostBinding.
            if (_isIPPortHostBinding == false) {
                return "[protocol='" + this.Protocol + "', bindingInformation='" + this.BindingInformation + "']";
            }
            else {
                string ipAddress = null;
                // IPAddress.Any prints as "*".
                if (_endPoint.Address.Equals(IPAddress.Any)) {
                    // the address is 0.0.0.0 which is IPAddress.Any, use '*'.
                    ipAddress = "*";
                }
                else {
                    ipAddress = _endPoint.Address.ToString();
                }

                // Clearing the cached host has no lasting effect, since every reader runs
                // ProcessBinding before using it.
                if (_host == "*") {
                    // display an empty string for any host name
                    _host = String.Empty;
                }
                return string.Format(System.Globalization.CultureInfo.InvariantCulture.NumberFormat,
                                     "[ip='{0}', port='{1}', hostname='{2}']",
                                     ipAddress,
                                     _endPoint.Port,
                                     _host);
            }
		}

		/// <summary>
		/// Deletes the certificate binding.
		/// </summary>
		internal void DeleteBinding() {
			try {
				// A FileNotFoundException is ignored. Any other exception propagates out of
				// Commit.
				xo2qxlDLZ("certificateHash");
			}
            catch (FileNotFoundException) {
				// do nothing
			}
		}

		/// <summary>
		/// Sets the DS mapper.
		/// </summary>
		/// <param name="isDsMapperEnabled">
		/// Is the DS mapper enabled.
		/// </param>
		internal void SetUseDsMapper(bool isDsMapperEnabled) {
			if (isDsMapperEnabled) {
				xo2qxlDLZ("True");
				return;
            }
			xo2qxlDLZ("False");
		}
		
		/// <summary>
		/// Invokes the set certificate configuration method. 
		/// </summary>
		/// <param name="hashBinary">
		/// The hash binary.
		/// </param>
		/// <param name="storeName">
		/// Name of the store.
		/// </param>
		internal void ImportCertificate(byte[] hashBinary, string storeName) {
			// A null or empty store name defaults to "MY".
			if (String.IsNullOrEmpty(storeName)) storeName = "MY";
			
			// emulate the script call through the Methods infrastructure
			String hashHexString = CertificateHelpers.HttpServiceConfig.ToHexString(hashBinary);
			
			// This runs the SetSslCertificate configuration method immediately. In this code it is
			// called only from ChangeEntry.Apply during Commit.
			ConfigurationMethodInstance mi = Methods["SetSslCertificate"].CreateInstance();
			mi.Input.SetAttributeValue("hashHexString", hashHexString);
			mi.Input.SetAttributeValue("storeName", storeName);
			
			// invoke it
			mi.Execute();
		}
	}
	
	/// <summary>
	/// Represents a collection of web server bindings.
	/// </summary>
	public sealed class BindingCollection : ConfigurationElementCollectionBase<Binding> {

		/// <summary>
		/// The server in which this configuration is defined.
		/// </summary>
		private ServerManager _serverManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="BindingCollection" />
		/// class.
		/// </summary>
		/// <param name="serverManager">
		/// The server in which this configuration is defined.
		/// </param>
		internal BindingCollection(ServerManager serverManager) {
			_serverManager = serverManager;
		}

		/// <summary>
		/// Adds binding information by generating a <see cref="Binding" />
		/// instance and invoking the
		/// <see cref="Add(Microsoft.Web.Administration.Binding)" />
		/// method.
		/// </summary>
		/// <param name="bindingInformation">
		/// A string that defines the binding information that binds the site
		/// to a port on the corresponding protocol.
		/// </param> 
		/// <param name="bindingProtocol">
		/// A string that defines the protocol to use.
		/// </param>
		/// <returns>
		/// The new <see cref="Binding">binding</see>.
		/// </returns>
		public Binding Add(String bindingInformation, String bindingProtocol) {
			// Protocol is set before BindingInformation. Neither write queues a replace, because
			// the binding has no earlier protocol and end point yet.
			Binding mb = CreateElement();
			mb.Protocol = bindingProtocol;
			mb.BindingInformation = bindingInformation;
			return Add(mb);
		}

		/// <summary>
		/// Adds binding information by generating a <see cref="Binding" />
		/// instance and invoking the
		/// <see cref="Add(Microsoft.Web.Administration.Binding)" />
		/// method. 
		/// </summary>
		/// <param name="bindingInformation">
		/// A string that defines the binding information that binds the site
		/// to a port on the corresponding protocol.
		/// </param>
		/// <param name="certificateHash">
		/// A byte array that defines the certificate hash.
		/// </param>
		/// <param name="certificateStoreName">
		/// A string that defines the name of the certificate store.
		/// </param>
		/// <returns>
		/// The new <see cref="Binding">binding</see>.
		/// </returns>
		public Binding Add(String bindingInformation, byte[] certificateHash, String certificateStoreName) {
			// Protocol is assigned last, so the hash and store setters only keep their values
			// while the binding is not yet https. Nothing is queued before Add records the import.
			Binding mb = CreateElement();
			mb.BindingInformation = bindingInformation;
			mb.CertificateHash = certificateHash;
			mb.CertificateStoreName = certificateStoreName;
			mb.Protocol = "https";
			return Add(mb);
		}

		/// <summary>
		/// Creates a new <see cref="Binding" />.
		/// </summary>
		/// <param name="elementTagName">
		/// Not used for this instance.
		/// </param>
		/// <returns>
		/// A new <see cref="Binding" /> instance.
		/// </returns>
		protected override Binding CreateNewElement(String elementTagName) {
			return new Binding(_serverManager);
		}
		
		/// <summary>
		/// Adds a new binding to this collection.
		/// </summary>
		/// <param name="binding">
		/// The binding.
		/// </param>
		/// <returns>
		/// The binding.
		/// </returns>
		public Binding Add(Binding binding) {
			// Both http and https bindings must parse to an end point, otherwise an
			// ArgumentException is thrown. Other protocols are added without checks.
			if (binding == null) throw new ArgumentNullException("binding");
			
			// for http or https, check the binding and queue its certificate
			if (String.Equals(binding.Protocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(binding.Protocol, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)) {
				// it must be of the form ip:port:hostname or ip:port for https
				IPEndPoint ep = NetEndpoints.EndpointParser.ParseEndpoint(binding.BindingInformation);
				if (ep == null) {
					throw new ArgumentException(Resources.BindingInvalidHttpsBinding);
				}
				// Earlier queued changes for this instance are dropped so that setter replaces are
				// not applied alongside the import. Without a hash nothing is queued.
				if (binding.CertificateHash != null) {
					_serverManager.kfAJeyjwv().RemoveChangesFor(binding);
					_serverManager.kfAJeyjwv().RecordImportCertificate(
						binding, 
						binding.CertificateHash, 
						binding.CertificateStoreName);
					// The DS mapper flag is queued only if it was explicitly set. It goes after
					// the import, so commit applies it second.
					if (binding.IsDsMapperLoaded()) {
						_serverManager.kfAJeyjwv().RecordSetDsMapper(binding, binding.GetUseDsMapper());
					}
				}
			}
			
			return base.Add(binding);
		}
		
		/// <summary>
		/// Removes the binding from the collection.
		/// </summary>
		/// <param name="element">
		/// The binding to remove.
		/// </param>
		public void Remove(Binding element) {
			base.Remove(element);
			RemoveSslBindingIfNeeded(element);
		}
		
		/// <summary>
		/// Removes the binding at specified position from collection.
		/// </summary>
		/// <param name="index">
		/// Position of the binding to be removed.
		/// </param>
		public void RemoveAt(int index) {
			// The element is read before removal, because afterwards the index no longer refers to
			// it.
			var element = this[index];
			base.RemoveAt(index); 
			RemoveSslBindingIfNeeded(element);
		}
		
		/// <summary>
		/// Removes the SSL bindings if needed.
		/// </summary>
		/// <param name="binding">
		/// The binding.
		/// </param>
		private void RemoveSslBindingIfNeeded(Binding binding) {
			// Only an https binding with a parsable end point queues a delete. Removing an http
			// binding queues nothing.
			if (binding != null && 
                String.Equals(binding.Protocol, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)) {
				IPEndPoint ep = binding.EndPoint;
				if (ep != null) {
					_serverManager.kfAJeyjwv().RecordDeleteBinding(binding);
				}
			}
		}
	}
}
