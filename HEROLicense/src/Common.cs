using System;
using System.Text;

namespace HERO_License
{
    /// <summary>
    /// Helpers shared by the licence classes: byte arrays written as text (two upper-case hex
    /// digits a byte, as in the registry key names) and the activation key of this library.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The key every class of this library is activated with; the starter passes the same
        /// eight zero bytes. A copy is returned each time.
        /// </summary>
        public static byte[] ActivationKey
        {
            get { return new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; }
        }

        public static string GetStringFromByteArray(byte[] pBytes)
        {
            StringBuilder _result = new StringBuilder(pBytes.Length * 2);
            foreach (byte b in pBytes)
            {
                _result.Append(b.ToString("X2"));
            }
            return _result.ToString();
        }

        /// <summary>
        /// Reads back GetStringFromByteArray's text; text of odd length or with non-hex digits
        /// throws FormatException.
        /// </summary>
        public static byte[] GetByteArrayFromString(string pString)
        {
            if (pString.Length % 2 != 0)
            {
                throw new FormatException();
            }
            byte[] _result = new byte[pString.Length / 2];
            for (int i = 0; i < _result.Length; i++)
            {
                _result[i] = Convert.ToByte(pString.Substring(i * 2, 2), 16);
            }
            return _result;
        }
    }
}
