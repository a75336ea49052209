/*
 * Supplies fixed sets of characters to reject in URLs, site names and file names. Each method
 * builds a new array on every call, so a caller may change the result without affecting later
 * calls.
 */
namespace CharTables
{
    /// <summary>
    /// 非法字符
    /// </summary>
    internal static class UriCharSets
    {
        /// <summary>
        /// 非法文件字符
        /// </summary>
        /// <returns></returns>
        internal static char[] GetSpecialUriChars()
        {
            // 15 characters; GetSpecialUriCharsAlt returns the same set.
            char[] illegal = { '\\', '?', ';', ':', '@', '&', '=', '+', '$', ',', '|', '"', '<', '>', '*' };
            return illegal;
        }

        /// <summary>
        /// 非法网站名字符
        /// </summary>
        /// <returns></returns>
        internal static char[] GetReservedPathChars()
        {

            // 17 characters; compared with GetReservedUriChars it adds '*', '[' and ']' and leaves
            // out '$'.
            char[] illegal = { '\\', '/', '"', '|', '<', '>', ':', '*', '?', ']', '[', '+', '=', ';', ',', '@', '&' };
            return illegal;
        }

        /// <summary>
        /// 非法URL字符
        /// </summary>
        /// <returns></returns>
        internal static char[] GetReservedUriChars()
        {
            // The same as GetSpecialUriChars, except that '/' takes the place of '*'.
            char[] illegal = { '\\', '/', '?', ';', ':', '@', '&', '=', '+', '$', ',', '|', '"', '<', '>' };
            return illegal;
        }

        /// <summary>
        /// 非法Lunx文件字符
        /// </summary>
        /// <returns></returns>
        internal static char[] GetSpecialUriCharsAlt()
        {
            char[] illegal = { '\\', '?', ';', ':', '@', '&', '=', '+', '$', ',', '|', '"', '<', '>', '*' };
            return illegal;
        }

    }
}
