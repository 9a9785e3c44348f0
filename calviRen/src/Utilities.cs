/*
 * Computes a checksum as the plain sum of byte values from a list of strings, one string or raw
 * bytes, each overload feeding the next; the int sum is returned either as its 4 raw BitConverter
 * bytes or encrypted through Crypting.EncodeInt.
 */
using System.Collections.Generic;

namespace calviRen
{
    public static class Utilities
    {
        public static byte[] CalculateCheckSum(List<string> pStrList, bool pEncypt)
        {
            try
            {
                string lCsStr = "";
                // Strings are joined without separators and then summed, so neither split points
                // nor order change the result: ["ab","c"] and ["c","ab"] give the same checksum.
                foreach (string lStr in pStrList)
                {
                lCsStr += lStr;
                }
                return CalculateCheckSum(lCsStr, pEncypt);
            }
            catch
            {
                throw;
            }
        }

        public static byte[] CalculateCheckSum(string pStr, bool pEncypt)
        {
            try
            {
                // Non-ASCII characters become '?' (63) here.
                return CalculateCheckSum(System.Text.ASCIIEncoding.ASCII.GetBytes(pStr), pEncypt);
            }
            catch
            {
                throw;
            }
        }

        public static byte[] CalculateCheckSum(byte[] pBytes, bool pEncypt)
        {
            try
            {
                byte[] lArrR = null;
                int lVal = 0;
                foreach (byte b in pBytes)
                {
                    // "AB" gives 65 + 66 = 131; in an unchecked context a very long input wraps
                    // the int.
                    lVal += b;
                }
                if (pEncypt)
                {
                    // Every Crypting instance uses the same key and IV, so the encrypted checksum
                    // decodes with DecodeInt on any instance.
                    Crypting lCrypting = new Crypting();
                    lArrR = lCrypting.EncodeInt(lVal);
                }
                else
                {
                    lArrR = System.BitConverter.GetBytes(lVal);
                }
                return lArrR;
            }
            catch
            {
                throw;
            }
        }
    }
}
