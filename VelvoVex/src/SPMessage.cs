/*
 * Serial-protocol message buffer that keeps a byte array and a matching string view in step. Every
 * Add, RemoveByte and setter builds the new data and then assigns either MsgByteArray, which
 * re-renders the string, or MsgString, which re-parses the bytes. How the string is read depends
 * on the mode: Normal maps each byte to one char, and HexView renders each byte as two uppercase
 * hex digits. Static GetMsgString, GetMsgByteArray and GetMsgCharArray overloads do the
 * conversions and can be used without an instance.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;
using System.IO.Compression;
using System.IO.Ports;
using System.Net.Sockets;
using LorleTor;

namespace VelvoVex
{
    [Serializable()]
    public class SPMessage
    {
        /// <summary>
        /// _MsgString is the rendering of _MsgByteArray in _StringMode. After the mode-only
        /// constructor it stays null until a setter or Clear runs, while the byte array starts
        /// empty.
        /// </summary>
        private string _MsgString;
        private E_SPMessageStringMode _StringMode;
        private byte[] _MsgByteArray = new byte[] { };

        /// <summary>
        /// The parameterless and single-argument constructors all chain to the mode-taking
        /// constructors with Normal mode.
        /// </summary>
        public SPMessage() : this(E_SPMessageStringMode.Normal)
        {
        }

        public SPMessage(string pMsgString) : this(E_SPMessageStringMode.Normal, pMsgString)
        {
        }

        public SPMessage(char[] pMsgCharArray) : this(E_SPMessageStringMode.Normal, pMsgCharArray)
        {
        }

        public SPMessage(byte[] pMsgByteArray) : this(E_SPMessageStringMode.Normal, pMsgByteArray)
        {
        }

        public SPMessage(E_SPMessageStringMode pStringMode)
        {
            try
            {
                this._StringMode = pStringMode;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parses the string into bytes according to the mode and keeps the string exactly as
        /// given. In HexView an input like "0a1" therefore stays "0a1" as text, while the bytes are
        /// only {0x0A}.
        /// </summary>
        public SPMessage(E_SPMessageStringMode pStringMode, string pMsgString)
        {
            try
            {
                this._StringMode = pStringMode;
                this._MsgString = pMsgString;
                this._MsgByteArray = SPMessage.GetMsgByteArray(this._MsgString, this._StringMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts the chars to bytes according to the mode, then re-renders the string from those
        /// bytes. In HexView this normalises the input: the chars '0', 'a', '1' give the bytes
        /// {0x0A} and the string "0A".
        /// </summary>
        public SPMessage(E_SPMessageStringMode pStringMode, char[] pMsgCharArray)
        {
            try
            {
                this._StringMode = pStringMode;
                this._MsgByteArray = GetMsgByteArray(pMsgCharArray, this._StringMode);
                this._MsgString = GetMsgString(this._MsgByteArray, this._StringMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Stores the passed array itself rather than a copy. Later changes the caller makes to
        /// that array show in MsgByteArray but not in MsgString.
        /// </summary>
        public SPMessage(E_SPMessageStringMode pStringMode, byte[] pMsgByteArray)
        {
            try
            {
                this._StringMode = pStringMode;
                this._MsgByteArray = pMsgByteArray;
                this._MsgString = GetMsgString(this._MsgByteArray, this._StringMode);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Setting the string re-derives the bytes in the current mode. In HexView a non-hex pair
        /// throws FormatException from byte.Parse after _MsgString has already been replaced.
        /// </summary>
        public string MsgString
        {
            get { return _MsgString; }
            set
            {
                try
                {
                    _MsgString = value;
                    _MsgByteArray = GetMsgByteArray(_MsgString, _StringMode);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// The getter returns the chars of the current string, so in HexView it yields hex-digit
        /// chars, not the raw bytes. The setter joins the chars and goes through MsgString, so they
        /// are parsed in the current mode.
        /// </summary>
        public char[] MsgCharArray
        {
            get
            {
                return GetMsgCharArray(this._MsgString);
            }
            set
            {
                try
                {
                    this.MsgString = GetMsgString(value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Every Add and RemoveByte call builds a new array and assigns it here, so the string is
        /// re-rendered from the new bytes.
        /// </summary>
        public byte[] MsgByteArray
        {
            get { return this._MsgByteArray; }
            set
            {
                this._MsgByteArray = value;
                this._MsgString = GetMsgString(this._MsgByteArray, this._StringMode);
            }
        }

        /// <summary>
        /// Changing the mode leaves the bytes untouched and only re-renders the string. For
        /// example, the bytes {0x41,0x0A} read as "A" plus a line feed in Normal and as "410A" in
        /// HexView. Any conversion error is swallowed.
        /// </summary>
        public E_SPMessageStringMode StringMode
        {
            get { return this._StringMode; }
            set
            {
                try
                {
                    this._StringMode = value;
                    _MsgString = GetMsgString(this._MsgByteArray, this._StringMode);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Goes through MsgString, so it works in either mode: an empty string yields an empty byte
        /// array in both Normal and HexView.
        /// </summary>
        public void Clear()
        {
            this.MsgString = "";
        }

        /// <summary>
        /// Removes pLenght bytes starting at pStart, trimming the count when it runs past the end;
        /// a negative pStart leaves the message unchanged. With bytes A B C D E, (1,2) leaves A D
        /// E, and (3,5) trims the count to 2 and leaves A B C.
        /// </summary>
        public void RemoveByte(int pStart, int pLenght)
        {
            try
            {
                if (pStart >= 0)
                {
                    if ((pStart + pLenght) > this._MsgByteArray.Length) pLenght = (this._MsgByteArray.Length - pStart);
                    byte[] localByteArray = new byte[(this._MsgByteArray.Length - pLenght)];
                    for (int j = 0; j < pStart; j++) { localByteArray[j] = this._MsgByteArray[j]; }
                    for (int j = (pStart + pLenght); j < this._MsgByteArray.Length; j++) { localByteArray[(j - pLenght)] = this._MsgByteArray[j]; }
                    this.MsgByteArray = localByteArray;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void RemoveByte(int pStart)
        {
            this.RemoveByte(pStart, 1);
        }

        /// <summary>
        /// Returns the held array itself, not a copy, unlike the ranged overloads below.
        /// </summary>
        public byte[] GetMsgByteArray()
        {
            return this._MsgByteArray;
        }

        /// <summary>
        /// A length of -1 makes the ranged overload take everything from pStart to the end.
        /// </summary>
        public byte[] GetMsgByteArray(int pStart)
        {
            return this.GetMsgByteArray(pStart, -1);
        }

        /// <summary>
        /// Returns a copy of a clamped range. A negative start becomes 0, a start at or past the
        /// end gives an empty array, and a negative or too-large length is cut to what remains.
        /// With 5 bytes, (2,-1) returns bytes 2 to 4 and (7,3) returns an empty array.
        /// </summary>
        public byte[] GetMsgByteArray(int pStart, int pLenght)
        {
            try
            {
                if (pStart < 0) pStart = 0;
                if (pStart >= this._MsgByteArray.Length) { pStart = this._MsgByteArray.Length; pLenght = 0; }
                if ((pLenght < 0) || (pLenght > (this._MsgByteArray.Length - pStart))) pLenght = (this._MsgByteArray.Length - pStart);
                byte[] localByteArray = new byte[(pLenght)];
                for (int j = 0; j < pLenght; j++) { localByteArray[j] = this._MsgByteArray[(j + pStart)]; }
                return localByteArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends the other message's bytes, so that message's string mode does not affect the
        /// result.
        /// </summary>
        public void Add(SPMessage pSPMessage)
        {
            try
            {
                this.Add(pSPMessage.MsgByteArray);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts a single byte at pStart by wrapping it in a one-element array for the array
        /// overload.
        /// </summary>
        public void Add(byte pByte, int pStart)
        {
            byte[] localByteArray = new byte[1];
            localByteArray[0] = pByte;
            this.Add(localByteArray, pStart);
        }

        /// <summary>
        /// Inserts pByteArray before the byte at pStart. A negative pStart does nothing, and a
        /// pStart beyond the current length throws IndexOutOfRangeException. Example: A B C with
        /// {X,Y} at 1 copies A, puts X Y at 1 and 2, then shifts B C up by two, giving A X Y B C.
        /// </summary>
        public void Add(byte[] pByteArray, int pStart)
        {
            try
            {
                byte[] localByteArray = new byte[(this._MsgByteArray.Length + pByteArray.Length)];
                if (pStart >= 0)
                {
                    for (int j = 0; j < pStart; j++) { localByteArray[j] = this._MsgByteArray[j]; }
                    for (int j = 0; j < pByteArray.Length; j++) { localByteArray[(j + pStart)] = pByteArray[j]; }
                    for (int j = (pStart + pByteArray.Length); j < localByteArray.Length; j++) { localByteArray[j] = this._MsgByteArray[(j - pByteArray.Length)]; }
                    this.MsgByteArray = localByteArray;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends one byte by copying the current bytes into an array one element longer.
        /// </summary>
        public void Add(byte pByte)
        {
            try
            {
                byte[] localByteArray = new byte[(this._MsgByteArray.Length + 1)];
                for (int j = 0; j < this._MsgByteArray.Length; j++) { localByteArray[j] = this._MsgByteArray[j]; }
                localByteArray[(localByteArray.Length - 1)] = pByte;
                this.MsgByteArray = localByteArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Add(byte[] pByteArray)
        {
            try
            {
                byte[] localByteArray = new byte[(this._MsgByteArray.Length + pByteArray.Length)];
                for (int j = 0; j < this._MsgByteArray.Length; j++) { localByteArray[j] = this._MsgByteArray[j]; }
                for (int j = 0; j < pByteArray.Length; j++) { localByteArray[(this._MsgByteArray.Length + j)] = pByteArray[j]; }
                this.MsgByteArray = localByteArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Casts the char straight to a byte, so in the default unchecked context only its low 8
        /// bits are kept. 'A' gives 0x41 whatever the mode.
        /// </summary>
        public void Add(char pChar)
        {
            try
            {
                this.Add((byte)pChar);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Appends text to the string view and re-parses the whole string, so in HexView pString
        /// must be hex digits. A null _MsgString from the mode-only constructor counts as empty in
        /// the concatenation.
        /// </summary>
        public void Add(string pString)
        {
            try
            {
                this.MsgString = this._MsgString + pString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Clona l'oggetto.
        /// </summary>
        public SPMessage Clone()
        {
            try
            {
                // Copies the bytes and builds the copy in Normal mode first. The StringMode setter
                // then re-renders the string in the source's mode, so the clone matches the source
                // in both views without sharing its array.
                return new SPMessage((byte[])this._MsgByteArray.Clone()) { StringMode = this._StringMode };
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public static string GetMsgString(byte[] pMsgByteArray)
        {
            try
            {
                return GetMsgString(pMsgByteArray, E_SPMessageStringMode.Normal);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the string byte by byte: Normal casts each byte to a char, and HexView writes two
        /// uppercase hex digits, so 0x0A becomes "0A" and 0xFF becomes "FF". A null array, or a
        /// mode other than these two, gives an empty string.
        /// </summary>
        public static string GetMsgString(byte[] pMsgByteArray, E_SPMessageStringMode pStringMode)
        {
            try
            {
                string localString = "";
                if (pMsgByteArray != null)
                {
                    for (int j = 0; j < pMsgByteArray.Length; j++)
                    {
                        switch (pStringMode)
                        {
                            case E_SPMessageStringMode.Normal:
                                localString += ((char)pMsgByteArray[j]).ToString();
                                break;
                            case E_SPMessageStringMode.HexView:
                                localString += string.Format("{1:X}", pMsgByteArray[j], pMsgByteArray[j]).PadLeft(2, '0');
                                break;
                        }
                    }
                }
                return localString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Joins the chars into one string; a null array gives an empty string.
        /// </summary>
        public static string GetMsgString(char[] pMsgCharArray)
        {
            try
            {
                string localString = "";
                if (pMsgCharArray != null)
                {
                    for (int j = 0; j < pMsgCharArray.Length; j++) { localString += pMsgCharArray[j].ToString(); }
                }
                return localString;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static byte[] GetMsgByteArray(string pMsgString)
        {
            try
            {
                return GetMsgByteArray(pMsgString, E_SPMessageStringMode.Normal);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Normal converts each char to one byte. HexView reads two chars at a time as one hex byte
        /// and skips a trailing odd char, so "0A1" gives {0x0A}, and a non-hex pair throws
        /// FormatException. A null string throws in both modes, and any other mode returns null.
        /// </summary>
        public static byte[] GetMsgByteArray(string pMsgString, E_SPMessageStringMode pStringMode)
        {
            try
            {
                byte[] localByteArray = null;
                switch (pStringMode)
                {
                    case E_SPMessageStringMode.Normal:
                        localByteArray = GetMsgByteArray(pMsgString.ToCharArray(), pStringMode);
                        break;
                    case E_SPMessageStringMode.HexView:
                        {
                            List<byte> lbyteArray = new List<byte>();
                            for (int j = 0; j < (pMsgString.Length - 1); j = (j + 2))
                            {
                                byte localByte;
                                localByte = byte.Parse(pMsgString.Substring(j, 2), System.Globalization.NumberStyles.HexNumber);
                                lbyteArray.Add(localByte);
                            }
                            localByteArray = lbyteArray.ToArray();
                        }
                        break;
                }
                return localByteArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static byte[] GetMsgByteArray(char[] pMsgCharArray)
        {
            try
            {
                return GetMsgByteArray(pMsgCharArray, E_SPMessageStringMode.Normal);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Normal casts each char to a byte; HexView joins the chars and parses them as hex through
        /// the string overload.
        /// </summary>
        public static byte[] GetMsgByteArray(char[] pMsgCharArray, E_SPMessageStringMode pStringMode)
        {
            try
            {
                byte[] localByteArray = null;
                switch (pStringMode)
                {
                    case E_SPMessageStringMode.Normal:
                        localByteArray = new byte[(pMsgCharArray.Length)];
                        for (int j = 0; j < pMsgCharArray.Length; j++) { localByteArray[j] = (byte)pMsgCharArray[j]; }
                        break;
                    case E_SPMessageStringMode.HexView:
                        localByteArray = GetMsgByteArray(GetMsgString(pMsgCharArray), pStringMode);
                        break;
                }
                return localByteArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the string's chars unchanged, with no mode applied; a null string throws
        /// NullReferenceException.
        /// </summary>
        public static char[] GetMsgCharArray(string pMsgString)
        {
            try
            {
                return pMsgString.ToCharArray();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static char[] GetMsgCharArray(byte[] pMsgByteArray)
        {
            try
            {
                return GetMsgCharArray(pMsgByteArray, E_SPMessageStringMode.Normal);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Normal maps each byte to one char. HexView renders the hex string first, so each byte
        /// becomes two chars and the result is twice as long.
        /// </summary>
        public static char[] GetMsgCharArray(byte[] pMsgByteArray, E_SPMessageStringMode pStringMode)
        {
            try
            {
                char[] localCharArray = null;
                switch (pStringMode)
                {
                    case E_SPMessageStringMode.Normal:
                        localCharArray = new char[(pMsgByteArray.Length)];
                        for (int j = 0; j < pMsgByteArray.Length; j++) { localCharArray[j] = (char)pMsgByteArray[j]; }
                        break;
                    case E_SPMessageStringMode.HexView:
                        localCharArray = GetMsgCharArray(GetMsgString(pMsgByteArray, pStringMode));
                        break;
                }
                return localCharArray;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
