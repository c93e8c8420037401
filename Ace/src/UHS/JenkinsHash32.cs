using System.Globalization;
using System.Text;

namespace Ace.UHS
{
    /// <summary>
    /// Jenkins one-at-a-time hash, used to sign cloud log-in requests.
    /// </summary>
    internal static class JenkinsHash32
    {
        /// <summary>
        /// The hash of the parts' UTF-8 bytes, one after the other, as eight hex digits.
        /// </summary>
        public static string GetString(string date, string path, string id)
        {
            uint hash = 0;
            foreach (byte value in Encoding.UTF8.GetBytes(date + path + id))
            {
                hash += value;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return hash.ToString("x8", CultureInfo.InvariantCulture);
        }
    }
}
