// Stand-in for xBrainLab.Security.Cryptography.MD5: a real MD5 digest (System.Security.Cryptography) of
// the text's UTF-8 bytes, as upper-case hex.
using System;
using System.Text;

namespace xBrainLab.Security.Cryptography
{
    public static class MD5
    {
        public static string GetHashString(string text)
        {
            var digest = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? ""));
            return Convert.ToHexString(digest);
        }
    }
}
