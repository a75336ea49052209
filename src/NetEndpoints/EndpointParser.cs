/*
 * Parses strings of the form ip:port or ip:port:remark into IPEndPoint values, and checks and
 * normalizes host strings. GetEndpointPart does the splitting that ParseEndpointWithError and
 * GetPartForScheme build on, and ParseEndpoint drops the remark. Bad ports or addresses give null
 * or empty strings instead of exceptions.
 */
namespace NetEndpoints
{
    using System;
    using System.Net;
    using System.Security.Cryptography;

    #region IP字符串转换

    /// <summary>
    /// IP字符串转换
    /// </summary>
    internal static class EndpointParser
    {
        /// <summary>
        /// 解析IP与端口
        /// </summary>
        /// <param name="ipstring">xxx.xxx.xxx.xxx:port</param>
        /// <returns></returns>
        public static IPEndPoint ParseEndpoint(string ipstring)
        {
            string remark = string.Empty;
            // The remark is filled in and then discarded.
            return ParseEndpointWithError(ipstring, out remark);
        }


        /// <summary>
        /// 解析IP与端口
        /// </summary>
        /// <param name="ipstring">xxx.xxx.xxx.xxx:port</param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public static IPEndPoint ParseEndpointWithError(string ipstring, out string remark)
        {
            IPEndPoint ipe = null;
            string ip = GetEndpointPart(ipstring, 0);
            string port = GetEndpointPart(ipstring, 1);
            remark = GetEndpointPart(ipstring, 2);

            int port2 = 0;
            // A missing or non-numeric port returns null without parsing the address.
            if (int.TryParse(port, out port2))
            {
                try
                {
                    if (ip == "*" || string.IsNullOrEmpty(ip))
                    {
                        ipe = new IPEndPoint(IPAddress.Any, port2);
                    }
                    else
                    {
                        // A bad address, or a port outside 0 to 65535 that IPEndPoint rejects,
                        // throws and is caught below, so the result stays null.
                        IPAddress ipadd = IPAddress.Parse(ip);
                        ipe = new IPEndPoint(ipadd, port2);
                    }
                }
                catch (Exception)
                {
                }
            }
            return ipe;
        }


        /// <summary>
        /// 判断IP地址合法性，如果是IPV6地址，自动加上[]
        /// </summary>
        /// <param name="ipstring"></param>
        /// <returns></returns>
        public static bool TryNormalizeHost(string ipstring, out string ipstring2)
        {
            ipstring2 = string.Empty;
            // Surrounding spaces are removed before any check.
            ipstring = ipstring.Trim();
            if (ipstring == "*")
            {
                ipstring2 = "*";
                return true;
            }
            System.Net.IPAddress ip = null;
            if (System.Net.IPAddress.TryParse(ipstring, out ip))
            {
                // ToString gives the canonical form, and an IPv6 address gets brackets, so "::1"
                // becomes "[::1]", the form used in front of a port.
                ipstring2 = ip.ToString();
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    ipstring2 = "[" + ipstring2 + "]";
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 拆分IP字符串：0为IP，1为端口，2为备注
        /// </summary>
        /// <param name="ipstring"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetEndpointPart(string ipstring, int index)
        {
            string ip = string.Empty;
            string port = string.Empty;
            string remark = string.Empty;
            // Because the split happens on every colon, IPv6 hosts produce more than three parts,
            // which the last branch handles.
            string[] parts = ipstring.Split(new char[] { ':' });
            // Two or three parts map directly; a single part, from a string with no colon, leaves
            // host, port and remark all empty.
            if (parts.Length == 3)
            {
                ip = (string)parts[0];
                port = (string)parts[1];
                remark = (string)parts[2];
            }
            else if (parts.Length == 2)
            {
                ip = (string)parts[0];
                port = (string)parts[1];
            }
            else if (parts.Length > 2)
            {
                //IPV6特殊文本格式04A1:BC71:1888:F7F3:C07D:6288:6B6D:1D9E:80
                //前面为IP
                int lastindex = ipstring.LastIndexOf(':');
                // The last two colon-separated fields become port and remark, and everything
                // before them becomes the host: "fe80::1:443:web" gives "fe80::1", "443" and
                // "web".
                string ipstring2 = ipstring.Substring(0, lastindex);
                int lastindex2 = ipstring2.LastIndexOf(':');
                ip = ipstring.Substring(0, lastindex2);
                port = parts[parts.Length - 2];
                remark = parts[parts.Length - 1];
            }
            if (index == 0)
            {
                return ip;
            }
            else if (index == 1)
            {
                return port;
            }
            else if (index == 2)
            {
                return remark;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 按类型获取IP字符串的一部分
        /// </summary>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string GetPartForScheme(string type, string key, int index)
        {
            // Type names are matched without regard to case, using the invariant culture; any
            // other type returns an empty string.
            string type2 = type.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
            if (type2.Equals("ADAPTERREMARK") || type2.Equals("IP") || type2.Equals("SN"))
            {
                return GetEndpointPart(key, index);
            }
            else
            {
                return string.Empty;
            }
        }

    }
    #endregion
}
