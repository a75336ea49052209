namespace Microsoft.Web.Administration {

    /// <summary>
    /// The messages of this library.
    /// </summary>
    internal static class Resources {
        internal const string BindingInvalidHttpsBinding = "The binding information must have the form ip:port:hostname or ip:port.";
    }
}
