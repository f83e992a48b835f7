using System;
using System.Security.Cryptography;
using System.Text;

namespace DraroVia.Utils
{
    public static class GuidHelper
    {
        /// <summary>
        /// The same GUID for the same text (MD5 of its UTF-8 bytes).
        /// </summary>
        public static Guid GetGuid(string text)
        {
            // MD5 gives exactly the 16 bytes a Guid needs. Null and empty text give the same Guid.
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }
    }

    /// <summary>
    /// Marks types whose <see cref="object.ToString"/> gives their display text.
    /// </summary>
    public interface IOverrideToString
    {
        string ToString();
    }
}
