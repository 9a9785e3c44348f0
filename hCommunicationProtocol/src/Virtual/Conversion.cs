/*
 * Formats bytes as uppercase hex text, two digits per byte, each followed by a separator.
 */
using System.Collections.Generic;

namespace hCommunicationProtocol.Virtual
{
    public static class Conversion
    {
        public static string GetStringFromBytes(IEnumerable<byte> pList, string pByteSeparator)
        {
            string result = "";
            // Any exception while enumerating is swallowed, and the text built so far is returned.
            try
            {
                foreach (byte data in pList)
                {
                    // Bytes 0x0A, 0xFF with separator " " give "0A FF ", with the separator after
                    // the last byte too.
                    result += string.Format("{0:X}", data).PadLeft(2, '0') + pByteSeparator;
                }
            }
            catch { }
            return result;
        }

        public static string GetStringFromBytes(IEnumerable<byte> pList)
        {
            return GetStringFromBytes(pList, "");
        }
    }
}
