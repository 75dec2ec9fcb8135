using System.Security.Cryptography;
using System.Text;

namespace Melbetra.Helpers
{
    public static class NexiUtils
    {
        /// <summary>
        /// The MAC of a Nexi request: the SHA-1 digest of the UTF-8 text as lower-case hex, for
        /// example "abc" gives "a9993e364706816aba3e25717850c26c9cd0d89d".
        /// </summary>
        public static string HashMac(string text)
        {
            using (var sha1 = SHA1.Create())
            {
                byte[] digest = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                var hex = new StringBuilder(digest.Length * 2);
                foreach (byte b in digest)
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }
    }
}
