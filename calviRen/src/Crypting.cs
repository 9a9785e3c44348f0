/*
 * Wraps one TripleDES instance, set up with a fixed 24-byte key and 8-byte IV when constructed, to
 * turn values into ciphertext and back. Each typed Encode method converts its value to bytes
 * (BitConverter, ASCII or UTF-16) and passes them to EncodeBytes. Each Decode method runs
 * DecodeBytes and converts the result back. EncodeBytes and DecodeBytes create a fresh encryptor
 * or decryptor on every call, feed it all blocks but the last through TransformBlock, and finish
 * with TransformFinalBlock. DecodeBytes also removes up to eight bytes from index 8 of its output
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace calviRen
{
    public class Crypting
    {
        #region Variables

        /// <summary>
        /// Created by OnInitialize in each constructor; every Encode and Decode call builds its
        /// transforms from it, so it must be set before any of them runs.
        /// </summary>
        TripleDES _Des;
        /// <summary>
        /// Twenty-four bytes selects three-key TripleDES; every instance gets these same bytes, so
        /// output from one instance decodes in another.
        /// </summary>
        byte[] _Keys = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24 };
        /// <summary>
        /// Eight bytes, matching the 64-bit TripleDES block.
        /// </summary>
        byte[] _IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };

        #endregion

        #region Construction Finalization

        public Crypting()
        {
            try
            {
                OnInitialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Goes through the same OnInitialize setup as the parameterless constructor.
        /// </summary>
        public Crypting(byte[] pActivationKey)
        {
            try
            {
                OnInitialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Public Methods

        public byte[] EncodeBytes(byte[] pSourceBytes)
        {
            int lPt = 0;
            List<byte> lTmp = new List<byte>();
            // Receives one block of output per TransformBlock call; BlockSize is in bits, so 64 /
            // 8 gives 8 bytes.
            byte[] lTmpResA = new byte[_Des.BlockSize / 8];
            int lTmpLenA = pSourceBytes.Length;
            ICryptoTransform trans = _Des.CreateEncryptor();
            int _InputBlockSize = trans.InputBlockSize;
            // If the transform reports it cannot handle multiple blocks, nothing is added and an
            // empty array is returned.
            try
            {
                // This implemenation of the encryptor can 
                // transform multiple blocks, so use it.
                if (trans.CanTransformMultipleBlocks)
                {
                    int lTmpA = 0;
                    // Strictly greater, so the last block, full or partial, is left for
                    // TransformFinalBlock, which pads it; an 8-byte double skips the loop and,
                    // under the default PKCS7 padding, comes back as 16 bytes of ciphertext, while
                    // a 4-byte int comes back as 8.
                    while (lTmpLenA - lPt > _InputBlockSize)
                    {
                        lTmpA = trans.TransformBlock(pSourceBytes, lPt, _InputBlockSize, lTmpResA, 0);
                        for (int ii = 0; ii < lTmpA; ii++)
                        {
                            lTmp.Add(lTmpResA[ii]);
                        }
                        // The read position advances by the count TransformBlock reports writing.
                        lPt += lTmpA;
                    }
                    // Handles the remaining 0 to 8 bytes; for empty input this call alone produces
                    // the output.
                    byte[] FinalBytesA = trans.TransformFinalBlock(pSourceBytes, lPt, lTmpLenA - lPt);
                    for (int ii = 0; ii < FinalBytesA.Length; ii++)
                    {
                        lTmp.Add(FinalBytesA[ii]);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            if (!trans.CanReuseTransform) { trans.Dispose(); }
            return lTmp.ToArray();
        }

        public byte[] DecodeBytes(byte[] pSourceBytes)
        {
            int lPt = 0;
            List<byte> lTmp = new List<byte>();
            byte[] lTmpResD = new byte[_Des.BlockSize / 8];
            int lTmpLenD = pSourceBytes.Length;
            ICryptoTransform transD = _Des.CreateDecryptor();
            int _InputBlockSizeD = transD.InputBlockSize;
            try
            {
                // This implemenation of the decryptor can 
                // transform multiple blocks, so use it.
                if (transD.CanTransformMultipleBlocks)
                {
                    int lTmpA = 0;
                    // Same rule as in EncodeBytes: at most one block is left for
                    // TransformFinalBlock, which strips the padding.
                    while (lTmpLenD - lPt > _InputBlockSizeD)
                    {
                        lTmpA = transD.TransformBlock(pSourceBytes, lPt, _InputBlockSizeD, lTmpResD, 0);
                        for (int ii = 0; ii < lTmpA; ii++)
                        {
                            lTmp.Add(lTmpResD[ii]);
                        }
                        // Advances by the number of bytes the decryptor reports writing for this
                        // call.
                        lPt += lTmpA;
                    }
                    byte[] FinalBytesD = transD.TransformFinalBlock(pSourceBytes, lPt, lTmpLenD - lPt);
                    for (int ii = 0; ii < FinalBytesD.Length; ii++)
                    {
                        lTmp.Add(FinalBytesD[ii]);
                    }
                }
            }
            catch (Exception Ex)
            {
                throw Ex;
            }
            if (!transD.CanReuseTransform) { transD.Dispose(); }
            // Removes bytes from index 8, stopping once 8 remain or after eight removals: 20 bytes
            // of output become 12 (the first 8, then the last 4), 12 bytes become 8, and 8 or
            // fewer are left as they are.
            for (int i = 8; i < 16; i++)
            {
                if(lTmp.Count > 8) { lTmp.RemoveAt(8); }
            }
            
            return lTmp.ToArray();
        }

        /// <summary>
        /// Uses local time from DateTime.Now.
        /// </summary>
        public byte[] EncodeDateTime()
        {
            try
            {
                return EncodeDateTime(DateTime.Now);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converts to an OLE Automation date, a double counting days, so the value travels as the
        /// 8 bytes of EncodeDouble.
        /// </summary>
        public byte[] EncodeDateTime(DateTime pDateTime)
        {
            try
            {
                return EncodeDouble(pDateTime.ToOADate());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DateTime DecodeDateTime(byte[] pByteArray)
        {
            try
            {
                return DateTime.FromOADate(DecodeDouble(pByteArray));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public byte[] EncodeDouble(double pValue)
        {
            try
            {
                return EncodeBytes(BitConverter.GetBytes(pValue));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public double DecodeDouble(byte[] pByteArray)
        {
            try
            {
                return BitConverter.ToDouble(DecodeBytes(pByteArray), 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public byte[] EncodeInt(Int32 pValue)
        {
            try
            {
                return EncodeBytes(BitConverter.GetBytes(pValue));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public Int32 DecodeInt(byte[] pByteArray)
        {
            try
            {
                // ToInt32 reads only the first 4 bytes of the decoded output.
                return BitConverter.ToInt32(DecodeBytes(pByteArray), 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public byte[] EncodeLong(Int64 pValue)
        {
            try
            {
                return EncodeBytes(BitConverter.GetBytes(pValue));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public Int64 DecodeLong(byte[] pByteArray)
        {
            try
            {
                // ToInt64 needs at least 8 decoded bytes and reads exactly those.
                return BitConverter.ToInt64(DecodeBytes(pByteArray), 0);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Characters outside ASCII become '?' before encryption, so they don't come back on
        /// decode.
        /// </summary>
        public byte[] EncodeASCIIString(string pValue)
        {
            try
            {
                return EncodeBytes(System.Text.ASCIIEncoding.ASCII.GetBytes(pValue));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string DecodeASCIIString(byte[] pByteArray)
        {
            try
            {
                return System.Text.ASCIIEncoding.ASCII.GetString(DecodeBytes(pByteArray));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// UTF-16 takes two bytes per character, so a string of more than four characters yields
        /// more than 8 plain bytes and its decoded bytes pass through the trimming at the end of
        /// DecodeBytes.
        /// </summary>
        public byte[] EncodeUnicodeString(string pValue)
        {
            try
            {
                return EncodeBytes(UnicodeEncoding.Unicode.GetBytes(pValue));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public string DecodeUnicodeString(byte[] pByteArray)
        {
            try
            {
                return System.Text.UnicodeEncoding.Unicode.GetString(DecodeBytes(pByteArray));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any exception from this setup propagates out of the constructor that called it.
        /// </summary>
        private void OnInitialize()
        {
            try
            {
                _Des = TripleDES.Create();
                _Des.Key = _Keys;
                _Des.IV = _IV;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }
}
