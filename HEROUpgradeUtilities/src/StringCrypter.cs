/*
 * Each call builds its own TripleDES object from the shared static key and IV, so the two methods
 * share no state and stay consistent only while key and IV are unchanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// The info file's crypted fields (IsCrypted=1): TripleDES over the UTF-8 text, written in
    /// Base64; Decrypt inverts Crypt. An empty field stays empty.
    /// </summary>
    public static class StringCrypter
    {
        /// <summary>
        /// 24 ASCII bytes, the three-key TripleDES key length; changing it leaves fields already
        /// written undecryptable.
        /// </summary>
        private static readonly byte[] _Key = Encoding.ASCII.GetBytes("HERO_UpgradeInfoFile_Key");
        /// <summary>
        /// 8 bytes, one TripleDES block, the length the IV needs.
        /// </summary>
        private static readonly byte[] _IV = Encoding.ASCII.GetBytes("InfoFile");

        public static string Crypt(string pText)
        {
            if (string.IsNullOrEmpty(pText)) return "";
            byte[] VW_Bytes = Encoding.UTF8.GetBytes(pText);
            using (TripleDES VW_Des = TripleDES.Create())
            {
                return Convert.ToBase64String(VW_Des.CreateEncryptor(_Key, _IV).TransformFinalBlock(VW_Bytes, 0, VW_Bytes.Length));
            }
        }

        public static string Decrypt(string pText)
        {
            if (string.IsNullOrEmpty(pText)) return "";
            // Text that is not valid Base64 throws FormatException here.
            byte[] VW_Bytes = Convert.FromBase64String(pText);
            using (TripleDES VW_Des = TripleDES.Create())
            {
                return Encoding.UTF8.GetString(VW_Des.CreateDecryptor(_Key, _IV).TransformFinalBlock(VW_Bytes, 0, VW_Bytes.Length));
            }
        }
    }
}
