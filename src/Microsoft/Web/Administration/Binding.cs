namespace Microsoft.Web.Administration {
    using System;
    using System.IO;
    using System.Net;
    using CertificateHelpers;

    public partial class Binding {

        /// <summary>
        /// Acts on the certificate binding at this binding's end point: "certificateHash" removes
        /// it, "True" or "False" sets its DS-mapper flag. A missing one throws
        /// FileNotFoundException.
        /// </summary>
        private void xo2qxlDLZ(string value) {
            IPEndPoint ep = EndPoint;
            if (value == "certificateHash") {
                if (!HttpServiceConfig.DeleteSslBinding(ep)) throw new FileNotFoundException();
                return;
            }
            HttpServiceConfig.SslBindingSettings settings = HttpServiceConfig.GetSslBinding(ep);
            if (settings == null) throw new FileNotFoundException();
            // The DS mapper is bit 1 of the flags, as QueryBinding reads it.
            settings.Flags = bool.Parse(value) ? settings.Flags | 1U : settings.Flags & ~1U;
            HttpServiceConfig.SetSslBinding(ep, settings);
        }

        /// <summary>
        /// SetSslCertificate binds the certificate (hashHexString, storeName) at this binding's
        /// end point and keeps both on the binding.
        /// </summary>
        internal override void ExecuteMethod(string methodName, ConfigurationElement input) {
            if (methodName != "SetSslCertificate") {
                base.ExecuteMethod(methodName, input);
                return;
            }
            string hashHexString = (string)input.GetAttributeValue("hashHexString");
            string storeName = (string)input.GetAttributeValue("storeName");
            HttpServiceConfig.BindCertHash(EndPoint, HttpServiceConfig.FromHexString(hashHexString), storeName);
            this["certificateHash"] = hashHexString;
            this["certificateStoreName"] = storeName;
        }
    }
}
