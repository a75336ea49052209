/*
 * Sets and queries HTTP.sys SSL certificate bindings for an IP endpoint through the native HTTP
 * Server API in httpapi.dll, alongside hex and certificate-store helpers. A bind request flows
 * from BindCertificate to BindCertHash, which fills a SslBindingSettings, and then to
 * SetSslBinding. SetSslBinding initializes the API, converts the settings into the unmanaged
 * SslConfigRecord layout, calls DeleteSslBinding for the endpoint and then sets the new record.
 * The unmanaged memory for that record is owned by SetSslBinding and is freed in its finally
 * block, which also calls TerminateHttpApi. The static httpApiInitialized flag links
 * InitializeHttpApi to TerminateHttpApi, so terminate only takes effect after a successful
 * initialize.
 */
namespace CertificateHelpers
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Net;

    #region IIS标准函数

    /// <summary>
    /// 对HTTPAPI中有关sslc的操作
    /// </summary>
    internal sealed partial class HttpServiceConfig
    {
        /// <summary>
        /// Windows personal certificate store name, used by BindCertHash when no store name is
        /// passed.
        /// </summary>
        private const string MyStoreName = "MY";
        /// <summary>
        /// Win32 error codes returned by the httpapi.dll calls; SetSslBinding checks the same
        /// values written as the literals 0, 2, 50 and 0x7a (122).
        /// </summary>
        public const uint ErrorSuccess = 0U;
        public const uint ErrorFileNotFound = 2U;
        public const uint ErrorNotSupported = 50U;
        public const uint ErrorInsufficientBuffer = 122U;
        public const uint ErrorAlreadyExists = 183U;
        public const uint ErrorNoMoreItems = 259U;
        /// <summary>
        /// The bit values 1 and 2 also appear as literals in QueryBinding, which tests them against
        /// the Flags field for UseDsMapper and NegotiateClientCert.
        /// </summary>
        public const uint ConfigFlagOne = 1U;
        public const uint ConfigFlagTwo = 2U;
        public const uint ControlFlagOne = 1U;
        public const uint ControlFlagTwo = 2U;
        /// <summary>
        /// Uppercase hex digits indexed by nibble value 0 to 15, filled in by the static
        /// constructor.
        /// </summary>
        private static readonly char[] HexChars;
        /// <summary>
        /// Set to true only after HttpInitialize succeeds; while it is false, TerminateHttpApi
        /// skips HttpTerminate.
        /// </summary>
        private static bool httpApiInitialized;
        /// <summary>
        /// App id that BindCertHash puts into every binding it builds; the static constructor
        /// assigns it.
        /// </summary>
        public static readonly Guid DefaultAppId;

        static HttpServiceConfig()
        {
            HexChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
            DefaultAppId = new Guid("00000000-0000-0000-0000-000000000000");
        }

        /// <summary>
        /// Must be paired with HttpTerminate using the same flags; InitializeHttpApi and
        /// TerminateHttpApi both pass 3.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpInitialize", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint HttpInitialize(HttpVersion p0, uint p1, nint p2);

        [DllImport("httpapi.dll", EntryPoint = "HttpTerminate", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint HttpTerminate(uint p0, nint p1);

        /// <summary>
        /// Reads one configuration record into the caller's output buffer; p6 carries the buffer
        /// size in and the returned size out.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpQueryServiceConfiguration", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint HttpQueryServiceConfiguration(nint p0, ServiceHandle p1, ref SslQueryRecord p2, uint p3, ServiceConfigBuffer p4, uint p5, [In, Out] ref uint p6, nint p7);

        /// <summary>
        /// Takes the record by reference together with its byte size, which SetSslBinding computes
        /// with Marshal.SizeOf.
        /// </summary>
        [DllImport("httpapi.dll", EntryPoint = "HttpSetServiceConfiguration", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint HttpSetServiceConfiguration(nint p0, ServiceHandle p1, ref SslConfigRecord p2, uint p3, nint p4);

        [DllImport("httpapi.dll", EntryPoint = "HttpDeleteServiceConfiguration", ExactSpelling = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern uint HttpDeleteServiceConfiguration(nint p0, ServiceHandle p1, ref SslConfigRecord p2, uint p3, nint p4);

        #region convert fucntions
        /*
         * Converts a byte array into a string.
Parameters
bytes
Type: array<System::Byte>
The byte array to convert.
Return Value
Type: System::String
The byte array in string format.
         */
        public static string ToHexString(byte[] e)
        {
            // Delegates to the offset-and-length overload over the whole array, so e must not be
            // null.
            return ToHexString(e, 0U, (uint)e.Length);
        }

        /*
         * Converts a string into a byte array.
Parameters
str
Type: System::String
The string to convert.
Return Value
Type: array<System::Byte>
         */
        public static byte[] FromHexString(string e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("str");
            }
            // Set when the character two places after any prefix is a space, meaning the bytes are
            // written as space-separated pairs such as "0A 1B".
            bool unknownByte3NotNull = false;
            int start = 0;
            int end = e.Length;
            // A leading 0x or 0X is skipped, and end then counts only the characters after it.
            if ((end >= 2) && (e[0] == '0') && ((e[1] == 'x') || (e[1] == 'X')))
            {
                end = e.Length - 2;
                start = 2;
            }
            byte[] bytes;
            // Spaced input for n bytes has 3n-1 characters, so end/3+1 recovers n; for "0A 1B",
            // 5/3+1 gives 2 bytes.
            if ((end >= 3) && (e[start + 2] == ' '))
            {
                unknownByte3NotNull = true;
                bytes = new byte[(end / 3) + 1];
            }
            else
            {
                // Unspaced input holds two characters per byte: "0x0A1B" has end 4, giving 2
                // bytes, 0x0A and 0x1B.
                bytes = new byte[end / 2];
            }
            int value2;
            int value;
            int j = 0;
            while (start < e.Length)
            {
                // The first character is the high nibble; for "1B", 1 shifted left by 4 and ORed
                // with 11 gives 27 (0x1B).
                value2 = HexDigitValue(e[start]);
                value = HexDigitValue(e[start + 1]);
                bytes[j] = (byte)(value | (value2 << 4));
                // Steps over the separating space so that the next pair starts three characters
                // later.
                if (unknownByte3NotNull == true)
                {
                    start = start + 1;
                }
                start = start + 2;
                j++;
            }
            return bytes;
        }

        /*
         Converts a 16-bit Unicode character to its byte equivalent.
Parameters
c
Type: System::Char
The character to convert.
Return Value
Type: System::Int32
         */
        public static int HexDigitValue(char e)
        {
            // Both letter cases are accepted; any other character, such as 'G' or a space, maps to
            // 0 instead of throwing.
            if ((e <= '9') && (e >= '0'))
            {
                return (e - '0');
            }
            if ((e >= 'a') && (e <= 'f'))
            {
                return ((e - 'a') + 10);
            }
            if ((e >= 'A') && (e <= 'F'))
            {
                return ((e - 'A') + 10);
            }
            return 0;
        }
        #endregion
        /*
         * Binds a certificate to all available addresses on a port.
Parameters
ipEndPoint
Type: System.Net::IPEndPoint
The IP end point.
cert
Type: System.Security.Cryptography.X509Certificates::X509Certificate2
The certificate.
applicationId
Type: System::String
The application id.
         */
        public static void BindCertificate(IPEndPoint e, X509Certificate2 m, string o)
        {
            if (m == null)
            {
                throw new ArgumentNullException("cert");
            }
            // GetCertHash returns the certificate's SHA-1 thumbprint bytes, which HTTP.sys uses to
            // find the certificate in the named store.
            byte[] certHash = m.GetCertHash();
            if (certHash == null)
            {
                throw new ArgumentNullException("certHash");
            }
            BindCertHash(e, certHash, o);
        }
        /*
         *
Binds a certificate to all available addresses on a port.
Parameters
ipEndPoint
Type: System.Net::IPEndPoint
The IP end point.
certHash
Type: array<System::Byte>
The certificate hash.
applicationId
Type: System::String
The application id.
         */
        public static void BindCertHash(IPEndPoint e, byte[] m, string o)
        {
            if (e == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }
            SslBindingSettings settings = new SslBindingSettings();
            settings.CertHash = m;
            settings.AppId = DefaultAppId;
            // o is used as the certificate store name, not as an app id. A null, empty or
            // whitespace value becomes the personal store, "MY".
            if ((o == null) || string.IsNullOrEmpty(o.Trim()))
            {
                settings.CertStoreName = MyStoreName;
            }
            else
            {
                settings.CertStoreName = o;
            }
            SetSslBinding(e, settings);
        }

        /*
         * Sets a SSL certificate configuration.
Parameters
ipEndPoint
Type: System.Net::IPEndPoint
The IP end point.
sslcParameters
Type: HttpServiceConfig::SslBindingSettings
SSLCParameters object that contains the certificate configuration.
        */
        public static void SetSslBinding(IPEndPoint e, SslBindingSettings m)
        {
            if (e == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }
            if (m == null)
            {
                throw new ArgumentNullException("sslcParameters");
            }
            // Every call initializes the API itself, and the finally block below terminates it
            // again.
            uint errorNumber = InitializeHttpApi();
            if (errorNumber != 0)
            {
                throw new SystemException();
            }
            // Allocates two unmanaged blocks, for the endpoint and the hash, which the finally
            // block frees.
            SslConfigRecord configRecord = BuildSslConfigRecord(e, m);
            try
            {
                // The delete runs before the set because HttpSetServiceConfiguration fails with
                // ErrorAlreadyExists (183) when a record for the same key is already present.
                DeleteSslBinding(e);
                errorNumber = HttpSetServiceConfiguration(IntPtr.Zero, ServiceHandle.SslCertInfo, ref configRecord, (uint)Marshal.SizeOf(configRecord), IntPtr.Zero);
                // Error 2 (ErrorFileNotFound) becomes a FileNotFoundException; 50, 122 and every
                // other non-zero code become a Win32Exception that carries the code.
                if (errorNumber == 2)
                {
                    throw new FileNotFoundException();
                }
                switch (errorNumber)
                {
                    case 0:
                        return;

                    case 50:
                    case 0x7a:
                        throw new Win32Exception((int)errorNumber);
                }
                throw new Win32Exception((int)errorNumber);
            }
            finally
            {
                // Each pointer is checked against zero because BuildSslConfigRecord leaves
                // CertHashPtr at zero when there is no hash.
                if (configRecord.KeyDescriptor.IpPortPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(configRecord.KeyDescriptor.IpPortPtr);
                }
                if (configRecord.ParamDescriptor.CertHashPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(configRecord.ParamDescriptor.CertHashPtr);
                }
                // Runs even when the set call throws, and pairs with the InitializeHttpApi call
                // made at the start.
                TerminateHttpApi();
            }
        }

        public static uint InitializeHttpApi()
        {
            // Requests version 1.0 of the HTTP Server API.
            HttpVersion p = new HttpVersion
            {
                Major = 1,
                Minor = 0
            };
            // On failure, the error code is returned and httpApiInitialized keeps its earlier
            // value.
            uint r = HttpInitialize(p, 3, IntPtr.Zero);
            if (r != 0)
            {
                return r;
            }
            httpApiInitialized = true;
            return r;
        }

        /*
         * Gets a X509Certificate2 object.
Parameters
certHash
Type: System::String
The certificate hash.
Return Value
Type: System.Security.Cryptography.X509Certificates::X509Certificate2
         */
        public static X509Certificate2 FindCertificateByThumbprint(string e)
        {
            X509Certificate2 certificate = null;
            X509Store store = null;
            try
            {
                // Searches only the LocalMachine personal store; OpenExistingOnly makes Open fail
                // instead of creating a store that is missing.
                store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.OpenExistingOnly);
                // validOnly is false, so expired or untrusted certificates still match; e is
                // compared as a thumbprint hex string.
                X509Certificate2Collection certificates = store.Certificates.Find(X509FindType.FindByThumbprint, e, false);
                if (certificates.Count < 1)
                {
                    return null;
                }
                // When several certificates match, the first one is returned.
                certificate = (X509Certificate2)certificates[0];
            }
            finally
            {
                store.Close();
            }
            return certificate;
        }

        /*
         * Serialize endpoint to buffer
         */
        private static byte[] SerializeEndPoint(IPEndPoint e)
        {
            byte[] buffer = null;
            // Copies the native socket address bytes (family, port and address), for example 16
            // bytes for IPv4 and 28 for IPv6, which IpPortKey later points at.
            SocketAddress address = e.Serialize();
            buffer = new byte[address.Size];
            for (int i = 0; i < address.Size; i++)
            {
                buffer[i] = address[i];
            }
            return buffer;
        }


        /*
         *
Queries a SSL certificate configuration parameter for a given IP-port.
Parameters
ipEndPoint
Type: System.Net::IPEndPoint
The IP end point.
param
Type: HttpServiceConfig::SslBindingProperty
sslc parameter to query.
         */
        public static object QueryBinding(IPEndPoint e, SslBindingProperty m)
        {
            object retValue = null;
            uint controlFlags = 0;
            if (e == null)
            {
                throw new ArgumentNullException("ipEndPoint");
            }
            // Every property is read from this one settings object; when it is null, every
            // property returns null.
            SslBindingSettings settings = GetSslBinding(e);
            if (settings == null)
            {
                return null;
            }
            switch (m)
            {
                case SslBindingProperty.CertHash:
                    // A binding without a hash returns null instead of an empty array.
                    if (settings.HashLength > 0)
                    {
                        retValue = settings.CertHash;
                    }
                    break;

                case SslBindingProperty.CertStoreName:
                    retValue = settings.CertStoreName;
                    break;

                case SslBindingProperty.AppId:
                    retValue = settings.AppId;
                    break;

                case SslBindingProperty.CertCheckMode:
                    retValue = settings.CertCheckMode;
                    break;

                case SslBindingProperty.RevocationFreshness:
                    retValue = settings.RevocationFreshness;
                    break;

                case SslBindingProperty.RevocationTimeout:
                    retValue = settings.RevocationTimeout;
                    break;

                case SslBindingProperty.SslCtlIdentifier:
                    retValue = settings.SslCtlIdentifier;
                    break;

                case SslBindingProperty.SslCtlStoreName:
                    retValue = settings.SslCtlStoreName;
                    break;

                case SslBindingProperty.UseDsMapper:
                    // Flags 3 makes both UseDsMapper and NegotiateClientCert true, and Flags 2
                    // makes only NegotiateClientCert true.
                    controlFlags = settings.Flags;
                    retValue = ((controlFlags & 1) != 0);
                    break;

                case SslBindingProperty.NegotiateClientCert:
                    controlFlags = settings.Flags;
                    retValue = ((controlFlags & 2) != 0);
                    break;

                case SslBindingProperty.Flags:
                    retValue = settings.Flags;
                    break;
            }
            // A property with no matching case leaves retValue null.
            return retValue;
        }

        /// <summary>
        /// Copies the endpoint and the hash into memory from AllocHGlobal; the caller owns both
        /// pointers and must release them with FreeHGlobal, as SetSslBinding does.
        /// </summary>
        private static SslConfigRecord BuildSslConfigRecord(IPEndPoint e, SslBindingSettings m)
        {
            IntPtr ptr;
            SslConfigRecord result;
            byte[] bytes = SerializeEndPoint(e);
            ptr = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, ptr, bytes.Length);
            result = new SslConfigRecord();
            result.KeyDescriptor = new IpPortKey();
            result.ParamDescriptor = new SslConfigParam();
            // A null hash leaves the pointer at zero and the length at 0, so the record carries no
            // certificate.
            if (m.CertHash == null)
            {
                result.ParamDescriptor.CertHashPtr = IntPtr.Zero;
                result.ParamDescriptor.HashLength = 0;

            }
            else
            {
                IntPtr ptr2 = Marshal.AllocHGlobal(m.CertHash.Length);
                Marshal.Copy(m.CertHash, 0, ptr2, m.CertHash.Length);
                result.ParamDescriptor.CertHashPtr = ptr2;
                // The length comes from the array itself; m.HashLength is ignored when the record
                // is built.
                result.ParamDescriptor.HashLength = (uint)m.CertHash.Length;
            }
            result.KeyDescriptor.IpPortPtr = ptr;
            result.ParamDescriptor.AppId = m.AppId;
            // Strings are assigned as they are and are marshaled as LPWStr when the record is
            // passed to the native call.
            result.ParamDescriptor.CertStoreName = m.CertStoreName;
            result.ParamDescriptor.CertCheckMode = m.CertCheckMode;
            result.ParamDescriptor.RevocationFreshness = m.RevocationFreshness;
            result.ParamDescriptor.RevocationTimeout = m.RevocationTimeout;
            result.ParamDescriptor.SslCtlIdentifier = m.SslCtlIdentifier;
            result.ParamDescriptor.SslCtlStoreName = m.SslCtlStoreName;
            result.ParamDescriptor.Flags = m.Flags;
            return result;
        }

        /// <summary>
        /// Returns 0 without calling HttpTerminate unless an initialize has succeeded.
        /// </summary>
        public static uint TerminateHttpApi()
        {
            uint num = 0;
            if (httpApiInitialized)
            {
                num = HttpTerminate(3, IntPtr.Zero);
            }
            return num;
        }

        #region 结构
 
        /// <summary>
        /// Managed form of one binding; BuildSslConfigRecord converts it for the native call, and
        /// QueryBinding reads its fields back.
        /// </summary>
        public class SslBindingSettings
        {
            public uint HashLength;
            public byte[] CertHash;
            public Guid AppId;
            public string CertStoreName;
            public uint CertCheckMode;
            public uint RevocationFreshness;
            public uint RevocationTimeout;
            public string SslCtlIdentifier;
            public string SslCtlStoreName;
            public uint Flags;
        }

        /// <summary>
        /// Field order and types mirror the native SSL parameter structure of the HTTP Server API,
        /// so reordering or retyping a field breaks the marshaled layout.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct SslConfigParam
        {
            public uint HashLength;
            public IntPtr CertHashPtr;
            public Guid AppId;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string CertStoreName;
            public uint CertCheckMode;
            public uint RevocationFreshness;
            public uint RevocationTimeout;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string SslCtlIdentifier;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string SslCtlStoreName;
            public uint Flags;
        }

        /// <summary>
        /// The key followed by its parameters, passed by reference to the set and delete calls.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct SslConfigRecord
        {
            public IpPortKey KeyDescriptor;
            public SslConfigParam ParamDescriptor;
        }

        /// <summary>
        /// Query input for HttpQueryServiceConfiguration; Token chooses which record to return when
        /// enumerating.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct SslQueryRecord
        {
            public ServiceConfigId ConfigId;
            public IpPortKey KeyDescriptor;
            public int Token;
        }

        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct HttpVersion
        {
            public ushort Major;
            public ushort Minor;
        }

        #endregion

        /// <summary>
        /// Holds a pointer to the serialized socket address, such as the block filled from
        /// SerializeEndPoint.
        /// </summary>
        [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public struct IpPortKey
        {
            public nint IpPortPtr;
        }
    }
    #endregion
}
