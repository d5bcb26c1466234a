using System;
using System.Security.Cryptography;
using System.Text;

namespace alroVel.IO
{
    public static class dravivioSaveCheckValidator
    {
        /// <summary>
        /// SHA-256 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string GetSaveHash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
