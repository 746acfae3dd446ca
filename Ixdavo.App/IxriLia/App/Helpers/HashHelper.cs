/*
 * Returns the MD5 hash string of the text through the xBrainLab library.
 */
using xBrainLab.Security.Cryptography;

namespace IxriLia.App.Helpers
{
    public class HashHelper
    {
        public static string SimpleHash(string text) => xBrainLab.Security.Cryptography.MD5.GetHashString(text);
    }
}
