/*
 * Reads and removes SSL certificate bindings through the HTTP Server API, and formats bytes as hex
 * text. GetSslBinding and DeleteSslBinding follow the same pattern. Each one initializes the API
 * first. It builds a record keyed on the end point with BuildSslConfigRecord, and it frees that
 * record's IpPortPtr and terminates the API in finally. The not-found error means there is no
 * binding and returns null or false. Any other error code except success becomes a Win32Exception.
 */
namespace CertificateHelpers
{
    using System;
    using System.ComponentModel;
    using System.Net;
    using System.Runtime.InteropServices;

    internal sealed partial class HttpServiceConfig
    {
        /// <summary>
        /// The kind of configuration the HTTP Server API calls act on.
        /// </summary>
        public enum ServiceHandle
        {
            SslCertInfo = 0
        }

        /// <summary>
        /// The query type of HttpQueryServiceConfiguration: one binding, by its end point.
        /// </summary>
        public enum ServiceConfigId
        {
            QueryExact = 0
        }

        /// <summary>
        /// The settings of an SSL binding that QueryBinding can return.
        /// </summary>
        public enum SslBindingProperty
        {
            CertHash,
            CertStoreName,
            AppId,
            CertCheckMode,
            RevocationFreshness,
            RevocationTimeout,
            SslCtlIdentifier,
            SslCtlStoreName,
            UseDsMapper,
            NegotiateClientCert,
            Flags
        }

        /// <summary>
        /// The output buffer of a query, passed to the API as a plain pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ServiceConfigBuffer
        {
            public nint Pointer;
        }

        /*
         * Converts length bytes of e, from offset m, into upper-case hex text, two characters per
         * byte.
         */
        public static string ToHexString(byte[] e, uint m, uint o)
        {
            // The output has two characters per byte, so o = 3 gives six characters. The caller
            // must keep m + o within e, or the indexing throws.
            char[] chars = new char[o * 2];
            for (uint i = 0; i < o; i++)
            {
                byte b = e[m + i];
                // b >> 4 picks the high four bits and b & 15 the low four. For example, byte 171
                // gives indices 10 and 11.
                chars[i * 2] = HexChars[b >> 4];
                chars[i * 2 + 1] = HexChars[b & 15];
            }
            return new string(chars);
        }

        /*
         * Gets the SSL binding at an end point, or null when there is none.
         */
        public static SslBindingSettings GetSslBinding(IPEndPoint e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }
            // A failed start throws before the try block, so nothing has been allocated and
            // TerminateHttpApi is not called.
            uint errorNumber = InitializeHttpApi();
            if (errorNumber != 0)
            {
                throw new SystemException();
            }
            SslQueryRecord query = new SslQueryRecord();
            query.ConfigId = ServiceConfigId.QueryExact;
            // Only the key descriptor of a record built from empty settings is used. Its IpPortPtr
            // is unmanaged memory that finally releases.
            query.KeyDescriptor = BuildSslConfigRecord(e, new SslBindingSettings()).KeyDescriptor;
            ServiceConfigBuffer buffer = new ServiceConfigBuffer();
            // The API writes the needed byte count into size.
            uint size = 0;
            try
            {
                // The first call has no buffer and gives the size needed.
                errorNumber = HttpQueryServiceConfiguration(IntPtr.Zero, ServiceHandle.SslCertInfo, ref query, (uint)Marshal.SizeOf(query), buffer, 0, ref size, IntPtr.Zero);
                // Any other error on the first call skips the second call and falls through to the
                // checks below.
                if (errorNumber == ErrorInsufficientBuffer)
                {
                    // buffer.Pointer stays zero unless it is allocated here, and finally frees it
                    // only when it is nonzero.
                    buffer.Pointer = Marshal.AllocHGlobal((int)size);
                    errorNumber = HttpQueryServiceConfiguration(IntPtr.Zero, ServiceHandle.SslCertInfo, ref query, (uint)Marshal.SizeOf(query), buffer, size, ref size, IntPtr.Zero);
                }
                // The finally block still runs on this early return, so the key memory is freed
                // and the API is terminated.
                if (errorNumber == ErrorFileNotFound)
                {
                    return null;
                }
                if (errorNumber != ErrorSuccess)
                {
                    throw new Win32Exception((int)errorNumber);
                }
                // The buffer is read as an SslConfigRecord only after success, so the allocated
                // memory holds a result.
                SslConfigParam param = ((SslConfigRecord)Marshal.PtrToStructure(buffer.Pointer, typeof(SslConfigRecord))).ParamDescriptor;
                SslBindingSettings settings = new SslBindingSettings();
                settings.HashLength = param.HashLength;
                settings.CertHash = new byte[param.HashLength];
                // The hash is copied into a managed array of HashLength bytes, so the returned
                // settings hold no unmanaged hash pointer.
                Marshal.Copy(param.CertHashPtr, settings.CertHash, 0, (int)param.HashLength);
                settings.AppId = param.AppId;
                settings.CertStoreName = param.CertStoreName;
                settings.CertCheckMode = param.CertCheckMode;
                settings.RevocationFreshness = param.RevocationFreshness;
                settings.RevocationTimeout = param.RevocationTimeout;
                settings.SslCtlIdentifier = param.SslCtlIdentifier;
                settings.SslCtlStoreName = param.SslCtlStoreName;
                settings.Flags = param.Flags;
                return settings;
            }
            finally
            {
                Marshal.FreeHGlobal(query.KeyDescriptor.IpPortPtr);
                if (buffer.Pointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer.Pointer);
                }
                TerminateHttpApi();
            }
        }

        /*
         * Removes the SSL binding at an end point. Returns false when there was none.
         */
        public static bool DeleteSslBinding(IPEndPoint e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }
            uint errorNumber = InitializeHttpApi();
            if (errorNumber != 0)
            {
                throw new SystemException();
            }
            // The record is built before the try block, so its IpPortPtr exists whenever finally
            // runs.
            SslConfigRecord configRecord = BuildSslConfigRecord(e, new SslBindingSettings());
            try
            {
                // The whole record is passed, but it was built from empty settings, so only its
                // key says which binding to delete.
                errorNumber = HttpDeleteServiceConfiguration(IntPtr.Zero, ServiceHandle.SslCertInfo, ref configRecord, (uint)Marshal.SizeOf(configRecord), IntPtr.Zero);
                if (errorNumber == ErrorFileNotFound)
                {
                    return false;
                }
                if (errorNumber != ErrorSuccess)
                {
                    throw new Win32Exception((int)errorNumber);
                }
                return true;
            }
            finally
            {
                Marshal.FreeHGlobal(configRecord.KeyDescriptor.IpPortPtr);
                TerminateHttpApi();
            }
        }
    }
}
