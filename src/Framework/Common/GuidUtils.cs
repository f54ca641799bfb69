using System.Security.Cryptography;
using System.Text;

namespace GALREVAN.Framework.Common
{
    public static class GuidUtils
    {
        /// <summary>
        /// One string always gives the same Guid: the MD5 hash of its UTF-8 bytes.
        /// </summary>
        public static Guid GenerateGuidFromString(this string input)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
