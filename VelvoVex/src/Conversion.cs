using System;
using System.Globalization;

namespace VelvoVex {
    /// <summary>
    /// Result from the GetIntFromHexString function
    /// </summary>
    public class GetIntFromHexStringResult {
        #region Data Member
        /// <summary>
        /// True if the function was able to get an int from string
        /// </summary>
        public bool Success;
        /// <summary>
        /// Integer value retrieved from the hex string
        /// </summary>
        public int Result;
        /// <summary>
        /// True if function found String with leading bits not zero (in which case it cutted the String)
        /// </summary>
        public bool IsCut;
        #endregion Data Member

        #region Construction
        /// <summary>
        /// Constructor for GetIntFromHexStringResult
        /// with Success default is false and Result default is 0
        /// IsCut default is false
        /// </summary>
        public GetIntFromHexStringResult() : this(false, 0, false) { }
        /// <summary>
        /// Constructor for GetIntFromHexStringResult
        /// IsCut default is false
        /// </summary>
        /// <param name="pSuccess">True if the function was able to get an int from string</param>
        /// <param name="pResult">Integer value retrieved from the hex string</param>
        public GetIntFromHexStringResult(bool pSuccess, int pResult) : this(pSuccess, pResult, false) { }
        /// <summary>
        /// Constructor for GetIntFromHexStringResult
        /// </summary>
        /// <param name="pSuccess">True if the function was able to get an int from string</param>
        /// <param name="pResult">Integer value retrieved from the hex string</param>
        /// <param name="pIsCut">True if function found String with leading bits not zero (in which case it cutted the String)</param>
        public GetIntFromHexStringResult(bool pSuccess, int pResult, bool pIsCut) {
            Success = pSuccess;
            Result = pResult;
            IsCut = pIsCut;
        }
        #endregion Construction
    }

    /// <summary>
    /// Class for data conversion
    /// </summary>
    public static class Conversion {
        #region Methods
        #region Data Conversion - Memory word bases
        /// <summary>
        /// Convert numeric data into a array containing 1 memory word (2 bytes) using Little Endian conversion
        /// e.g. '0x0E0A' -> [0x0E, 0x0A]
        /// </summary>
        /// <param name="pInt">Integer value to convert</param>
        /// <returns>The integer value converted in 1 word</returns>
        public static byte[] IntToByteArray(int pInt) {
            return IntToByteArray(pInt, 2);
        }
        /// <summary>
        /// Convert numeric data into a array containing 1 memory word (2 bytes) using Little Endian conversion
        /// e.g. '0x0E0A' -> [0x0E, 0x0A]
        /// </summary>
        /// <param name="pInt">Integer value to convert</param>
        /// <param name="pLenght">Number of bytes in the array</param>
        /// <returns>The integer value converted in 1 word</returns>
        public static byte[] IntToByteArray(int pInt, int pLenght) {
            try {
                long xLittleEndian;
                byte[] xWord = new byte[pLenght];
                for (int xCount = 0; xCount < pLenght; xCount++) {
                    // 256^k is computed as a double and cast to long. This is exact for every byte
                    // position an int or long can hold.
                    xLittleEndian = (long)Math.Pow(256, xCount); //XArray conversion
                    // Byte k of the value is stored k places from the end, so the last element
                    // holds the lowest byte. For example, 0x0E0A with length 2 puts 0x0A at index
                    // 1 and 0x0E at index 0, giving [0x0E, 0x0A]. The int is widened to long
                    // before masking and keeps its sign, so a negative value fills the upper bytes
                    // with 0xFF: -1 with length 2 gives [0xFF, 0xFF].
                    xWord[pLenght - xCount - 1] = (byte)((pInt & (255 * xLittleEndian)) / xLittleEndian);
                }
                return xWord;
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing 1 memory word (2 bytes) in integer using Little Endian conversion
        /// e.g. [0x0E, 0x0A] -> '0x0E0A'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert (it must have at least 2 bytes)</param>
        /// <returns>The integer value converted in 1 word</returns>
        public static int ByteArrayToInt(byte[] pByteArray) {
            try {
                int xValue = 0;
                long xLittleEndian;
                for (int xCount = 0; xCount < pByteArray.Length; xCount++) {
                    xLittleEndian = (long)Math.Pow(256, xCount); //XArray conversion
                    // The last element has weight 1 and each earlier element is worth 256 times
                    // more. For example, [0x0E, 0x0A] gives 0x0E*256 + 0x0A = 3594. The sum is an
                    // int, so an array longer than four bytes, or a four-byte array whose first
                    // byte is 0x80 or above, does not keep its full value. An empty array returns
                    // 0.
                    xValue += (int)(pByteArray[pByteArray.Length - xCount - 1] * xLittleEndian);
                }
                return xValue;
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing a number of byte from a start, given a number of byte lenght using Little Endian conversion
        /// e.g. [0x01, 0x0E, 0x0A, 0x0F] -> '0x0E0A'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert</param>
        /// <param name="pStart">Start index of the byte sequence in the array of bytes</param>
        /// <param name="pLenght">Lenght of the byte sequence in the array of bytes</param>
        /// <returns>The integer value converted by the considered sequence of bytes</returns>
        public static int ByteArrayToInt(byte[] pByteArray, int pStart, int pLenght) {
            try {
                byte[] xWord = new byte[pLenght];
                for (int xCount = 0; xCount < pLenght; xCount++) {
                    // The window is copied and then decoded with the whole-array overload. If
                    // pStart + pLenght runs past the end of the array, this throws
                    // IndexOutOfRangeException.
                    xWord[xCount] = pByteArray[pStart + xCount];
                }
                return ByteArrayToInt(xWord);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing a number of byte from a start, given a number of byte lenght using LSB First conversion
        /// e.g. [0x01, 0x0E, 0x0A, 0x0F] -> '0x0A0E'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert</param>
        /// <param name="pStart">Start index of the byte sequence in the array of bytes</param>
        /// <param name="pLenght">Lenght of the byte sequence in the array of bytes</param>
        /// <returns>The integer value converted by the considered sequence of bytes</returns>
        public static int ByteArrayToIntLSBFirst(byte[] pByteArray, int pStart, int pLenght) {
            try {
                byte[] xWord = new byte[pLenght];
                for (int xCount = 0; xCount < pLenght; xCount++) {
                    // The window is copied in reverse, so the first byte of the window becomes the
                    // least significant one. For example, [0x01, 0x0E, 0x0A, 0x0F] with start 1
                    // and length 2 copies to [0x0A, 0x0E], which gives 0x0A0E.
                    xWord[xCount] = pByteArray[pStart + pLenght - 1 - xCount];
                }
                return ByteArrayToInt(xWord);
            } catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Convert a array containing 2 decim Float value in 1 memory word (2 bytes) using Little Endian conversion
        /// e.g. '1.10f' -> [0x00, 0x6E]
        /// </summary>
        /// <param name="pFloat">Float value to convert (only 2 decimals will be converted)</param>
        /// <returns>The Float value converted in 1 word</returns>
        public static byte[] DoubleToByteArray(double pFloat) {
            return DoubleToByteArray(pFloat, 2, 2);
        }
        /// <summary>
        /// Convert a array containing 2 decim Float value in 1 memory word (2 bytes) using Little Endian conversion
        /// e.g. '1.10f' -> [0x00, 0x6E]
        /// </summary>
        /// <param name="pFloat">Float value to convert</param>
        /// <param name="pLenght">Number of bytes in the array</param>
        /// <param name="pDigits">Number of digits in the float value</param>
        /// <returns>The Float value converted in 1 word</returns>
        public static byte[] DoubleToByteArray(double pFloat, int pLenght, int pDigits) {
            try {
                // The value is always rounded to 2 decimals, whatever pDigits is, and then scaled
                // by 10^pDigits. For example, 1.10 with 2 digits becomes 110, which is [0x00,
                // 0x6E]. A double outside the decimal range throws OverflowException here. The
                // cast to int drops any fraction that is left.
                pFloat = (double)Math.Round((decimal)pFloat, 2);
                return IntToByteArray((int)((decimal)pFloat * (decimal)Math.Pow(10, pDigits)), pLenght);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing 2 decim in integer referring a PLC tension value in Float of a determined digits using Little Endian conversion
        /// e.g. [0x00, 0x6E] -> '1.10 V'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert (it must have at least 2 bytes)</param>
        /// <param name="pDigits">Number of digits used in the Float conversion</param>
        /// <returns>The Float value converted in integer word</returns>
        public static double ByteArrayToDouble(byte[] pByteArray, int pDigits) {
            try {
                // The word is read as a whole integer and divided back by 10^pDigits. For example,
                // [0x00, 0x6E] is 110, and 110 / 100 = 1.10.
                return ByteArrayToInt(pByteArray) / Math.Pow(10, pDigits);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing 2 decim in integer referring a PLC tension value in Float (2 decimals) using Little Endian conversion
        /// e.g. [0x00, 0x6E] -> '1.10 V'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert (it must have at least 2 bytes)</param>
        /// <returns>The Float value converted in integer word</returns>
        public static double ByteArrayToDouble(byte[] pByteArray) {
            return ByteArrayToDouble(pByteArray, 2);
        }
        /// <summary>
        /// Convert a array containing 2 decim in integer referring a PLC tension value in Float (2 decimals) using Little Endian conversion
        /// e.g. [0x00, 0x6E] -> '1.10 V'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert</param>
        /// <param name="pStart">Start index of the byte sequence in the array of bytes</param>
        /// <param name="pLenght">Lenght of the byte sequence in the array of bytes</param>
        /// <returns>The Float value converted in integer word</returns>
        public static double ByteArrayToDouble(byte[] pByteArray, int pStart, int pLenght) {
            return ByteArrayToDouble(pByteArray, pStart, pLenght, 2);
        }
        /// <summary>
        /// Convert a array containing 2 decim in integer referring a PLC tension value in Float of a determined digits using Little Endian conversion
        /// e.g. [0x00, 0x6E] -> '1.10 V'
        /// </summary>
        /// <param name="pByteArray">Array of bytes to convert</param>
        /// <param name="pStart">Start index of the byte sequence in the array of bytes</param>
        /// <param name="pLenght">Lenght of the byte sequence in the array of bytes</param>
        /// <param name="pDigits">Number of digits used in the Float conversion</param>
        /// <returns>The Float value converted in integer word</returns>
        public static double ByteArrayToDouble(byte[] pByteArray, int pStart, int pLenght, int pDigits) {
            try {
                // This is the same scaling as the whole-array version, applied only to the
                // selected window of bytes.
                return ByteArrayToInt(pByteArray, pStart, pLenght) / Math.Pow(10, pDigits);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing 16 consecutive bit in 2 bytes array that can be worded in a memory word
        /// e.g. [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> [0x00, 0x00]
        ///      [true, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> [0x00, 0x01]
        /// </summary>
        /// <param name="pBitArray">Array of bool containing the bits to convert (if the array is larger than 16 bits it will use the first 16 ones)</param>
        /// <returns>The array of bytes containing all the 16 bits</returns>
        public static byte[] BoolBitArrayToByteArray(bool[] pBitArray) {
            try {
                int xLength;
                // The byte count is the number of bits divided by 8, rounded up. For example, 16
                // bits need 2 bytes, 15 or 9 bits also need 2, and 8 bits need 1. An empty array
                // gives a length of 0 and so an empty byte array.
                xLength = (int)Math.Floor((decimal)pBitArray.Length / 8);
                // The comparison is done in decimal, so a remainder of any bits adds exactly one
                // more byte.
                if (xLength < (decimal)pBitArray.Length / 8) xLength++;
                return BoolBitArrayToByteArray(pBitArray, xLength);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing 16 consecutive bit in 2 bytes array that can be worded in a memory word
        /// e.g. [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> [0x00, 0x00]
        ///      [true, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> [0x00, 0x01]
        /// </summary>
        /// <param name="pBitArray">Array of bool containing the bits to convert</param>
        /// <param name="pLenght">Lenght of the byte sequence in the array of bytes</param>
        /// <returns>The array of bytes containing all the 16 bits</returns>
        public static byte[] BoolBitArrayToByteArray(bool[] pBitArray, int pLenght) {
            try {
                return IntToByteArray(Conversion.BoolBitArrayToInt(pBitArray), pLenght);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing any number of consecutive bit in integer value
        /// e.g. [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> 0x0000
        ///      [true, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> 0x0001
        /// </summary>
        /// <param name="pBitArray">Array of bool containing the bits to convert</param>
        /// <returns>The integer value correspondent to the considered bits</returns>
        public static int BoolBitArrayToInt(bool[] pBitArray) {
            try {
                int xValue = 0;
                for (int xCount = 0; xCount < pBitArray.Length; xCount++) {
                    if (pBitArray[xCount]) {
                        // Element 0 is bit 0, the least significant bit, so [true, false, ...]
                        // gives 1. An int only holds up to 31 value bits; longer flag sets belong
                        // in the long variant.
                        xValue += (int)Math.Pow(2, xCount);
                    }
                }
                return xValue;
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing any number of consecutive bit in integer value
        /// e.g. [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> 0x0000
        ///      [true, false, false, false, false, false, false, false, false, false, false, false, false, false, false] -> 0x0001
        /// </summary>
        /// <param name="pBitArray">Array of bool containing the bits to convert</param>
        /// <returns>The long value correspondent to the considered bits</returns>
        public static long BoolBitArrayToLong(bool[] pBitArray) {
            try {
                long xValue = 0;
                for (int xCount = 0; xCount < pBitArray.Length; xCount++) {
                    if (pBitArray[xCount]) {
                        // This uses the same bit order as the int version: element n adds 2^n.
                        xValue += (long)Math.Pow(2, xCount);
                    }
                }
                return xValue;
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a array containing any number of consecutive bit in integer value
        /// e.g. [false, false, false, false, false, false, false, false] -> 0x00
        ///      [true, false, false, false, false, false, false, false] -> 0x01
        /// </summary>
        /// <param name="pBitArray">Array of bool containing the bits to convert</param>
        /// <returns>The byte value correspondent to the considered bits</returns>
        public static byte BoolBitArrayToByte(bool[] pBitArray) {
            try {
                // Only the low 8 bits survive the cast to byte. Flags at index 8 or above are
                // dropped.
                return (byte)BoolBitArrayToInt(pBitArray);
            } catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Convert an integer value in a sequence of bits
        /// e.g. [0x0000] -> [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false]
        /// </summary>
        /// <param name="pInt">Int value to convert</param>
        /// <param name="pBits">number of bit in the wanted sequence</param>
        /// <returns>The sequence of bits corresponding to the Int value</returns>
        public static bool[] IntToBoolBitArray(int pInt, int pBits) {
            try {
                bool[] xBits = new bool[pBits];
                for (int xCount = 0; xCount < pBits; xCount++) {
                    // The result is read back with element n being bit n. For example, 5 with 4
                    // bits gives [true, false, true, false]. Bits above pBits are ignored.
                    xBits[xCount] = ((pInt & (int)Math.Pow(2, xCount)) != 0);
                }
                return xBits;
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert an long value in a sequence of bits
        /// e.g. [0x0000] -> [false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false]
        /// </summary>
        /// <param name="pLong">Long value to convert</param>
        /// <param name="pBits">number of bit in the wanted sequence</param>
        /// <returns>The sequence of bits corresponding to the Long value</returns>
        public static bool[] LongToBoolBitArray(long pLong, int pBits) {
            try {
                bool[] xBits = new bool[pBits];
                for (int xCount = 0; xCount < pBits; xCount++) {
                    // This uses the same bit order as the int version, on a long value.
                    xBits[xCount] = ((pLong & (long)Math.Pow(2, xCount)) != 0);
                }
                return xBits;
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert an int value in a sequence of bits
        /// e.g. [0x00] -> [false, false, false, false, false, false, false, false]
        /// </summary>
        /// <param name="pByte">Byte value to convert</param>
        /// <returns>The sequence of bits corresponding to the Byte value</returns>
        public static bool[] ByteToBoolBitArray(byte pByte) {
            try {
                // A byte always gives exactly 8 flags, with the least significant bit first.
                return IntToBoolBitArray(pByte, 8);
            } catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Convert an Hex string BCD value in Unsigned Int
        /// </summary>
        /// <param name="pHexBCDString">Hex BCD string value to convert</param>
        /// <returns>The string converted in uint</returns>
        public static uint HexBCDStringToUint(string pHexBCDString) {
            try {
                // BCD written out in hex shows the same digits as the decimal number, so the text
                // is parsed as decimal. For example, "1234" gives 1234. Letters A–F cause a
                // FormatException.
                return uint.Parse(pHexBCDString);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert an uint value to a string containing HEX value of BCD value of the number
        /// </summary>
        /// <param name="pUInt">Unsigned int to convert</param>
        /// <param name="pNOfWords">Number of memory word to be written</param>
        /// <returns>The string converted in hex BCD</returns>
        public static string UintToHexBCDString(uint pUInt, int pNOfWords) {
            try {
                // The decimal digits are used directly as BCD hex text, padded to four characters
                // per word. For example, 42 with 1 word gives "0042". Longer text is not cut.
                return ResizeHexString(pUInt.ToString(), pNOfWords * 4);
            } catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// Convert a String containing a Hex value in Int
        /// e.g. '0E0F' -> 0x0E0F
        /// </summary>
        /// <param name="pHexStringValue">The string to be converted (it must only contains up to 2 hex byte)</param>
        /// <param name="pAllowEmptyString">Flag used to allow the empty string ("") to be considered as a value of 0</param>
        /// <param name="pLSBFirst">Flag for the Least Significant Byte as First conversion, otherwise Little Endian conversion</param>
        /// <returns>The object GetIntFromHexStringResult containing the result of the conversion</returns>
        public static GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue, bool pAllowEmptyString, bool pLSBFirst) {
            GetIntFromHexStringResult xRet = new GetIntFromHexStringResult();
            try {
                // Only the empty string is controlled by pAllowEmptyString. A null string fails on
                // Length below and ends in the catch with Success false.
                if (pHexStringValue == "") {
                    xRet.Success = pAllowEmptyString;
                    xRet.Result = 0;
                } else {
                    // Only the last four characters are kept, which are the two low-order bytes.
                    // For example, "12345" becomes "2345" and IsCut is set.
                    if (pHexStringValue.Length > 4) {
                        xRet.IsCut = true;
                        pHexStringValue = pHexStringValue.Substring(pHexStringValue.Length - 4, 4);
                    }
                    // The text is padded to exactly four characters so that both two-character
                    // substrings exist. For example, "E" becomes "000E".
                    pHexStringValue = ResizeHexString(pHexStringValue);
                    string xB0, xB1;
                    // By default the first pair is the high byte, so "0E0F" gives 0x0E0F. With
                    // pLSBFirst the first pair is the low byte, so "0E0F" gives 0x0F0E.
                    if (!pLSBFirst) {
                        xB0 = pHexStringValue.Substring(0, 2);
                        xB1 = pHexStringValue.Substring(2, 2);
                    } else {
                        xB1 = pHexStringValue.Substring(0, 2);
                        xB0 = pHexStringValue.Substring(2, 2);
                    }
                    // The result always lies between 0 and 65535.
                    xRet.Result = 256 * int.Parse(xB0, NumberStyles.HexNumber) + int.Parse(xB1, NumberStyles.HexNumber);
                    xRet.Success = true;
                }
            } catch { xRet = new GetIntFromHexStringResult(); }
            return xRet;
        }
        /// <summary>
        /// Check the String in input to resize it to minimum size, otherwise adding leading 0
        /// </summary>
        /// <param name="pHexStringValue">The string to be checked</param>
        /// <param name="pMinSize">Number of character of the minimum string size</param>
        /// <returns>A string with at least pMinSize characters</returns>
        public static string ResizeHexString(string pHexStringValue, int pMinSize) {
            // This only pads on the left and never shortens. A string already at or above pMinSize
            // is returned unchanged.
            for (int xCount = pHexStringValue.Length; xCount < pMinSize; xCount++) {
                pHexStringValue = "0" + pHexStringValue;
            }
            return pHexStringValue;
        }
        /// <summary>
        /// Check the String in input to resize it to 4 hex character, otherwise adding leading 0
        /// </summary>
        /// <param name="pHexStringValue">The string to be checked</param>
        /// <returns>A string with at least 4 characters</returns>
        public static string ResizeHexString(string pHexStringValue) {
            return ResizeHexString(pHexStringValue, 4);
        }
        /// <summary>
        /// Convert a String containing a Hex value in Int using Little Endian conversion
        /// e.g. '0E0F' -> 0x0E0F
        /// </summary>
        /// <param name="pHexStringValue">The string to be converted (it must only contains up to 2 hex byte)</param>
        /// <param name="pAllowEmptyString">Flag used to allow the empty string ("") to be considered as a value of 0</param>
        /// <returns>The object GetIntFromHexStringResult containing the result of the conversion</returns>
        public static GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue, bool pAllowEmptyString) {
            return GetIntFromHexString(pHexStringValue, pAllowEmptyString, false);
        }
        /// <summary>
        /// Convert a String containing a Hex value in Int using Little Endian conversion
        /// e.g. '0E0F' -> 0x0E0F
        /// </summary>
        /// <param name="pHexStringValue">The string to be converted (it must only contains up to 2 hex byte)</param>
        /// <returns>The object GetIntFromHexStringResult containing the result of the conversion</returns>
        public static GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue) {
            return GetIntFromHexString(pHexStringValue, false, false);
        }
        /// <summary>
        /// Get an hex string from an integer and resize it to be of the minimum size (4 characters)
        /// </summary>
        /// <param name="pNumericValue">Integer value to convert</param>
        /// <returns>Hexadecimal String representing the Integer or an empty String in case of errors</returns>
        public static string GetHexStringFromInt(int pNumericValue) {
            // Errors are turned into an empty string and are not thrown, so callers must check for
            // "".
            string xHex = "";
            try {
                xHex = GetHexStringFromInt(pNumericValue, 4);
            } catch { xHex = ""; }
            return xHex;
        }
        /// <summary>
        /// Get an hex string from an integer and resize it to be of the minimum size
        /// </summary>
        /// <param name="pNumericValue">Integer value to convert</param>
        /// <param name="pMinSize">Number of characters of the minimum string size</param>
        /// <returns>Hexadecimal String representing the Integer or an empty String in case of errors</returns>
        public static string GetHexStringFromInt(int pNumericValue, int pMinSize) {
            string xHex = "";
            try {
                // Only argument index 1 is formatted; both arguments hold the same value. The text
                // is upper-case hex with no fixed width, and a negative value gives eight
                // characters, for example -1 gives "FFFFFFFF".
                xHex = String.Format("{1:X}", pNumericValue, pNumericValue);
                xHex = MemoryWord.ResizeHexString(xHex, pMinSize);
            } catch { xHex = ""; }
            return xHex;
        }

        /// <summary>
        /// Convert a String in data that could be sent to PLC
        /// e.g. '\0x0Eci0' -> [0x0E, 0x63, 0x69, 0x30]
        /// </summary>
        /// <param name="pString">The string to be converted</param>
        /// <param name="pNOfWords">Number of memory word to be written</param>
        /// <returns>The string in PLC data format</returns>
        public static string StringToPLCCommunicationString(string pString, int pNOfWords) {
            try {
                string xHex = "";
                for (int xCount = 0; xCount < pString.Length; xCount++) {
                    // The cast keeps only the low 8 bits of each UTF-16 character.
                    byte xASCIIValue = (byte)pString[xCount];
                    // The format has a width of two, so a byte below 0x10 keeps its leading zero.
                    // For example, 0x0E gives "0E".
                    xHex += String.Format("{1:X2}", xASCIIValue, xASCIIValue);
                }
                // The text is padded on the left to four hex characters per word. Text longer than
                // that is returned whole.
                return ResizeHexString(xHex, pNOfWords * 4);
            } catch (Exception ex) { throw ex; }
        }
        /// <summary>
        /// Convert a PLC communication string result in an ASCII string
        /// e.g. '48454C4C4F00' -> 'HELLO'
        /// </summary>
        /// <param name="pPLCCommunicatonString">The PLC string to be converted (it must have an even number of characters)</param>
        /// <returns>The string converted in ASCII</returns>
        public static string PLCCommunicationStringToString(string pPLCCommunicatonString) {
            try {
                string xString = "";
                // The string is read two characters at a time. An odd length makes the last
                // Substring throw ArgumentOutOfRangeException.
                for (int xCount = 0; xCount < pPLCCommunicatonString.Length; xCount += 2) {
                    string xHex = pPLCCommunicatonString.Substring(xCount, 2);
                    // "00" pairs are skipped wherever they occur, so zero padding and terminators
                    // are removed. For example, '48454C4C4F00' gives 'HELLO'.
                    if (xHex != "00") {
                        // Each remaining pair must be valid hex, otherwise a FormatException is
                        // thrown.
                        byte xByteValue = byte.Parse(xHex, NumberStyles.HexNumber);
                        xString += ((char)xByteValue).ToString();
                    }
                }
                return xString;
            } catch (Exception ex) { throw ex; }
        }
        #endregion Data Conversion - Memory word bases
        #endregion Methods
    }
}
