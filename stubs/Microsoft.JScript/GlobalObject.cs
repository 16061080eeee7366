// Stand-in for Microsoft.JScript.GlobalObject: only encodeURIComponent, which HostBridge calls.
using System;
using System.Text;

namespace Microsoft.JScript
{
    public class GlobalObject
    {
        /// <summary>
        /// Keeps A-Z a-z 0-9 and - _ . ! ~ * ' ( ), and writes every other character as %XX of
        /// its UTF-8 bytes; a surrogate pair is encoded as one character.
        /// </summary>
        public static String encodeURIComponent(String uriComponent)
        {
            var ret = new StringBuilder();
            for (int idx = 0; idx < uriComponent.Length; ++idx)
            {
                char c = uriComponent[idx];
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "-_.!~*'()".IndexOf(c) >= 0)
                {
                    ret.Append(c);
                    continue;
                }
                int count = char.IsHighSurrogate(c) && idx + 1 < uriComponent.Length ? 2 : 1;
                foreach (byte b in Encoding.UTF8.GetBytes(uriComponent.Substring(idx, count)))
                {
                    ret.AppendFormat("%{0:X2}", b);
                }
                idx += count - 1;
            }
            return ret.ToString();
        }
    }
}
