/*
 * Models 16-bit PLC memory words and lists of them, with argument and result holders for reading
 * and writing areas and a converter between flat bit indexes and word/bit pairs. MemoryWord keeps
 * an int, a hex string and a bit array in step: each setter stores one form and recomputes the
 * others through the Conversion helpers. MemoryWordList stores the least significant word at index
 * 0. Its hex, number, byte and bit views are built from the words, and its Set methods rebuild the
 * list from one such form. Byte arrays hold each word as LSB then MSB, and the Modbus form
 * reverses bytes within groups of four.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelvoVex
{
	/// <summary>
	/// Memoryword class store one word
	/// </summary>
	/// <remarks></remarks>
	[Serializable]
	public class MemoryWord
	{
        #region Fields
        /// <summary>
        /// These four fields are kept consistent only through the property setters; writing one
        /// field alone would let the forms disagree.
        /// </summary>
        private int _NumericValue;
        private bool _NumericValueAvailable;
        private string _HexStringValue = "";
        /// <summary>
        /// Starts empty rather than null, so SetBitAt's length check works before any value is set.
        /// </summary>
        private bool[] _BitArray = new bool[0];
        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a MemoryWord instance
        /// </summary>
        /// <remarks></remarks>
        public MemoryWord()
		{
			Reset();
		}

		/// <summary>
		/// Initialize a MemoryWord instance from an int
		/// </summary>
		/// <param name="pNumericValue"></param>
		/// <remarks></remarks>
		public MemoryWord(int pNumericValue)
		{
			// Goes through the property so the hex string and bit array are filled too.
			NumericValue = pNumericValue;
		}

		/// <summary>
		/// Initialize a MemoryWord instance from a uint
		/// </summary>
		/// <param name="pNumericValue"></param>
		/// <remarks></remarks>
		public MemoryWord(uint pNumericValue) : this((int)pNumericValue)
		{
		}

		/// <summary>
		/// Initialize a MemoryWord instance from a hex string
		/// </summary>
		/// <param name="pHexStringValue"></param>
		/// <remarks></remarks>
		public MemoryWord(string pHexStringValue)
		{
            // A string the hex parser rejects leaves the numeric value unavailable and the bit
            // array empty, while the string itself is kept.
            HexStringValue = pHexStringValue;
		}

		/// <summary>
		/// Initialize a MemoryWord instance from a bit array
		/// </summary>
		/// <param name="pBitArray"></param>
		/// <remarks></remarks>
		public MemoryWord(bool[] pBitArray)
		{
			BitArray = pBitArray;
		}
        #endregion

        #region NumericValue
        public int NumericValue
        {
            get { return _NumericValue; }
            set
            {
                _NumericValue = value;
                _HexStringValue = GetHexStringFromInt(_NumericValue);
                // Availability here depends only on the hex conversion returning a non-empty
                // string.
                _NumericValueAvailable = _HexStringValue != "";
                // Normally 16 entries, bit 0 first; it becomes an empty array if the conversion
                // throws.
                _BitArray = GetBitArrayFromInt(_NumericValue);
            }
        }
        #endregion

        #region UnsignedNumericValue
        public uint UnsignedNumericValue
        {
            // The cast reinterprets the 32 bits, so in an unchecked context a NumericValue of -1
            // reads as 4294967295.
            get { return (uint)_NumericValue; }
            set { NumericValue = (int)value; }
        }
        #endregion

        #region HexStringValue
        public string HexStringValue
        {
            get { return _HexStringValue; }
            set
            {
                _HexStringValue = value;
                // Uses the defaults: an empty string is not accepted and the digits are not read
                // LSB first.
                GetIntFromHexStringResult result = GetIntFromHexString(_HexStringValue);
                _NumericValue = result.Result;
                _NumericValueAvailable = result.Success;
                if (_NumericValueAvailable) {
                    _BitArray = GetBitArrayFromInt(_NumericValue);
                }
                else {
                    _BitArray = new bool[0];
                }
            }
        }
        #endregion

        #region NumericValueAvailable
        public bool NumericValueAvailable
        {
            get { return _NumericValueAvailable; }
        }
        #endregion

        #region BitArray
        public bool[] BitArray
		{
			get { return _BitArray; }
			set
			{
				// The caller's array is stored by reference, so later edits to it change this
				// word's bits without refreshing the numeric and hex forms.
				_BitArray = value;
				// Review the bit array
				bool arrayIsOk = false;
				// A null or zero-length array zeroes the numeric and hex forms and marks the value
				// unavailable.
				if ((_BitArray != null) && ((_BitArray.Length != 0))) {
					arrayIsOk = true;
				}
				if (arrayIsOk) {
					// Update the numeric and the hex values
					_NumericValue = GetIntFromBitArray(_BitArray);
					_HexStringValue = GetHexStringFromInt(_NumericValue);
					_NumericValueAvailable = _HexStringValue != "";
				}
				else {
					// Reset all values
					_NumericValueAvailable = false;
					_NumericValue = 0;
					_HexStringValue = "";
				}
			}
		}
    #endregion
        #region Methods
        public bool SetBitAt(int Index, bool Value)
		{
			bool result = false;
			try {
				// Returns false for an out-of-range index and also when the bit already has the
				// requested value.
				if ((Index >= 0) && (Index < _BitArray.Length) && (_BitArray[Index] != Value)) {
					_BitArray[Index] = Value;
					// Reassigning the same array through the setter recomputes the numeric and hex
					// forms from the edited bits.
					BitArray = _BitArray;
					result = true;
				}
			}
			catch {
				result = false;
			}
			return (result);
		}

		public byte GetMSB()
		{
			try {
				// Masks bits 8 to 15 and divides by 256; for 0x1234 this gives 0x12, and masking
				// first keeps negative values from producing a negative result.
				return (byte)(((((_NumericValue & 0xFF00)) / 0x100)));
			}
			catch (Exception ex) {
				throw (ex);
			}

		}

		public byte GetLSB()
		{
			try {
				// Keeps the low 8 bits; 0x1234 gives 0x34.
				return (byte)(((_NumericValue & 0xFF)));
			}
			catch (Exception ex) {
				throw (ex);
			}
		}

        #endregion

		/// <summary>
		/// Set numeric, hex string and bit array values to 0
		/// </summary>
		public void Reset()
		{
			// Setting through the property regenerates all three forms for zero.
			NumericValue = 0;
		}
        #region Static methods
        #region NumericValueToHexString
        static public GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue, bool pAllowEmptyString, bool pLSBFirst)
        {
          
            return Conversion.GetIntFromHexString(pHexStringValue, pAllowEmptyString, pLSBFirst);

        }
        static public string ResizeHexString(string pHexStringValue, int pMinSize)
        {
            return Conversion.ResizeHexString(pHexStringValue, pMinSize );
        }

        static public string ResizeHexString(string pHexStringValue)
        {
            // The default minimum is 4 hex digits, one word.
            return ResizeHexString(pHexStringValue, 4);
        }

        static public GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue, bool pAllowEmptyString)
        {
            return GetIntFromHexString(pHexStringValue, pAllowEmptyString, false);
        }

        static public GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue)
        {
            return GetIntFromHexString(pHexStringValue, false, false);
        }
        #endregion

        #region NumericValueToHexString
        static public string GetHexStringFromInt(int pNumericValue)
        {
            return Conversion.GetHexStringFromInt(pNumericValue);

        }
        #endregion

        #region GetBitArrayFromShort
        static public bool[] GetBitArrayFromInt(int pNumericValue)
        {
            bool[] bitArray = new bool[16];
            try
            {

                // Asks for exactly 16 bits; any exception yields an empty array instead of
                // propagating.
                bitArray = Conversion.IntToBoolBitArray(pNumericValue, 16);
            }
            catch
            {
                bitArray = new bool[0];
            }
            return bitArray;
        }
        #endregion

        #region GetShortFromBitArray
        static public int GetIntFromBitArray(bool[] pBitArray)
        {
            int result = 0;
            try
            {
                // Any conversion failure yields 0, which cannot be told apart from an all-false
                // array.
                result = Conversion.BoolBitArrayToInt(pBitArray);
            }
            catch
            {
                result = 0;
            }

            return result;
        }
        #endregion
		#endregion
	}
	/// <summary>
	/// This class could handle many memory words
	/// </summary>
	/// <remarks></remarks>
	[Serializable]
	public class MemoryWordList : List<MemoryWord>
	{
        #region Methods
        /// <summary>
        /// Concatenates the words' hex strings in list order, starting with index 0, while
        /// HexStringValue starts from the last word. Words "1234" at 0 and "5678" at 1 give
        /// "12345678" here and "56781234" there.
        /// </summary>
        public string PLCCommunicationString
        {
            get {
                try {
                    string result = "";
                    for (int i = 0; i <= this.Count - 1; i++) {
                        result = result + this[i].HexStringValue;
                    }
                    return result;
                }
                catch (Exception ex) {
                    throw (ex);
                }
            }
        }
		/// <summary>
		/// Return the string with hex digit in (MSB ... LSB) order
		/// </summary>
		public string HexStringValue
		{
			get {
				try {
					string result = "";
					for (int i = this.Count - 1; i >= 0; i--) {
						result = result + this[i].HexStringValue;
					}
					return result;
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

		/// <summary>Retourne true se il numero di word presenti 
        /// non supera 8 e tutte le word hanno un valore numerico</summary>                 
		public bool NumericValueAvailable
		{
			get {
				try {
					bool result = true;
					// the value is calculated only with 128 bit word
					if (this.Count <= 8) {
						for (int i = 0; ((i<this.Count) && result); i++) {
							result = this[i].NumericValueAvailable;
						}
					}
					else {
						result = false;
					}
					return result;
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

		public decimal UnsignedNumericValue
		{
			get {
				try {
					decimal result = 0;
					// Per ciascuna word
					for (int i = Count - 1; i >= 0; i--) {
                        // Horner's scheme from the highest word down: 0x0001 at index 0 and 0x0002
                        // at index 1 give 2 * 65536 + 1 = 131073. A sum past decimal's range
                        // throws OverflowException, which is rethrown.
                        result = result * 65536 + (decimal)this[i].UnsignedNumericValue;
					}
					return result;
				}
				catch (Exception ex) {
					throw ex;
				}
			}
		}

		public bool[] BitArrayValue
		{
			get {
				try {
					// Reserves 16 slots per word and places bit j of word i at 16*i + j; a word
					// with an empty bit array leaves its slots false.
					bool[] result = new bool[16 * Count];
					for (int i = 0; i < Count; i++) {
						for (int j = 0; j < this[i].BitArray.Length; j++) {
							result[16 * i + j] = this[i].BitArray[j];
						}
					}
					return result;
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

		public int DoubleWordCount
		{
			get {
				try {
					// Halves Count with banker's rounding: 3 words give 1.5 and then 2, and 1 word
					// gives 0.5 and then 0.
					return (int)(Math.Round(this.Count / 2.0, 0, MidpointRounding.ToEven));
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}


		public byte[] ByteArray
		{
			get {
				try {
				  // Two bytes per word, LSB then MSB, in list order, so the whole array is
				  // little-endian. Words 0x1234 and 0x5678 give 34 12 78 56.
				  byte[] result = new byte[Count * 2];
				  int k = 0;
					for (int i = 0; i < Count; i++) {
						result[k] = this[i].GetLSB();
						k++;
						result[k] = this[i].GetMSB();
						k++;

					}
					return result;
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

		public byte[] ModBusByteArray
		{
			get {
				try {
					// ReverseByteArray flips the byte order inside each 4-byte group.
					return (ReverseByteArray(ByteArray));
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

        #region method: AddDoubleWord
        public void AddDoubleWord(int pNumericValue)
		{
			try {
				// The cast keeps the bits, so -1 is added as 0xFFFFFFFF, giving two words of
				// 0xFFFF.
				AddDoubleWord((uint)pNumericValue);
			}
			catch (Exception ex) {
				throw (ex);
			}
		}
		/// <summary>
		/// Add 2 words (a double word are two words)
		/// </summary>
		/// <param name="pUnsignedNumericValue"></param>
		/// <remarks></remarks>
		public void AddDoubleWord(uint pUnsignedNumericValue)
		{
			try {
				MemoryWordList tmpWordList = new MemoryWordList();
                // The temporary list is empty, so the one-argument overload uses Math.Max(2, 0) =
                // 2 words, low word first, and both are then appended.
                tmpWordList.SetUnsignedNumericValue(Convert.ToDecimal(pUnsignedNumericValue));
				this.AddRange(tmpWordList);

			}
			catch (Exception ex) {
				throw (ex);
			}
		}

		/// <summary>
		/// Add 2 words (a double word are two words)
		/// </summary>
		/// <param name="pHexStringValue"></param>
		/// <remarks></remarks>
		public void AddDoubleWord(string pHexStringValue)
		{
			try {
				MemoryWordList tmpWordList = new MemoryWordList();
				// Always exactly two words, with the rightmost four digits becoming the first
				// word.
				tmpWordList.SetHexStringValue(pHexStringValue, 2);
				this.AddRange(tmpWordList);
			}
			catch (Exception ex) {
				throw (ex);
			}

        }
        #endregion
        public MemoryWordList GetDoubleWord(int pIndex)
		{
			try {
				MemoryWordList result = new MemoryWordList();
				// Takes words 2*pIndex and 2*pIndex+1 and silently skips any past the end, so the
				// result can hold 0, 1 or 2 words. These are the same MemoryWord objects, not
				// copies.
				for (int i = pIndex * 2; i <= pIndex * 2 + 1; i++) {
					if (i < this.Count) {
						result.Add(this[i]);
					}
				}
				return result;
			}
			catch (Exception ex) {
				throw (ex);
			}
		}

		public MemoryWordList GetSubMemoryWordList(int pIndex, int pLenght)
		{
			try {
				MemoryWordList result = new MemoryWordList();
				// Like GetDoubleWord, indexes past the end are skipped and the words are shared; a
				// negative start makes the indexer throw, and that exception is rethrown.
				for (int i = pIndex; i <= pIndex + pLenght - 1; i++) {
					if (i < Count) {
						result.Add(this[i]);
					}
				}
				return result;
			}
			catch (Exception ex) {
				throw (ex);
			}
		}

		#region "SetByteArray()"
		public bool SetByteArray(byte[] pByteArray)
		{
			bool result = false;
			try {
				// One word per two bytes, rounded up. A null array throws here, before Clear, so
				// the list is left unchanged and false is returned.
				int arraySize = (int)Math.Ceiling(pByteArray.Length / 2.0);
				this.Clear();

				// Reads from the end: the byte at j becomes the high byte and the one before it
				// the low byte, and each new word is inserted at the front. For 34 12 78 56 this
				// builds 0x5678 and then 0x1234, giving [0x1234, 0x5678], the inverse of
				// ByteArray. With an odd count, as in AB 34 12, the lone first byte becomes the
				// high byte of word 0, giving [0xAB00, 0x1234].
				int j = pByteArray.Length - 1;
				for (int i = 0; i <= arraySize - 1; i++) {
					int iValue = 0;
					if (j >= 0) {
						iValue = iValue + pByteArray[j] * 256;
						j--;
						if (j >= 0) {
							iValue = iValue + pByteArray[j];
							j--;
						}
					}
					if (this.Count == 0) {
						this.Add(new MemoryWord(iValue));
					}
					else {
						this.Insert(0, new MemoryWord(iValue));
					}
				}

				result = true;
			}
			catch  {
				result = false;
			}
			return (result);
		}

		public bool SetModBusByteArray(byte[] pModBusByteArray)
		{
            bool result = false;
            try
            {
                // Reversing the 4-byte groups again undoes ModBusByteArray, since the reversal is
                // its own inverse.
                byte[] ReversedArray = ReverseByteArray(pModBusByteArray);
                result = SetByteArray(ReversedArray);
            }
            catch
            {
                result = false;
            }
			return (result);

		}

		#endregion
		#region SetUnsignedNumericValue
		/// <summary>
		/// Table the convertion in little-endian mode (lsw first)
		/// </summary>
		/// <param name="pUnsignedNumericValue"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public bool SetUnsignedNumericValue(decimal pUnsignedNumericValue)
		{
           // Keeps the current word count, but never fewer than two words.
           return SetUnsignedNumericValue(pUnsignedNumericValue, Math.Max(2 ,this.Count));
		}

		public bool SetUnsignedNumericValue(decimal pUnsignedNumericValue, int pNOfWords)
		{
			bool result = false;
			try {
                // Drops surplus words from the end, so only the low pNOfWords words survive.
                for (int i = this.Count - 1; i > pNOfWords - 1; i--) {
                    this.RemoveAt(i);
                }

                for (int i = 0; i < pNOfWords; i++)
                {
                    // Word i is the value's bits 16i to 16i+15, found by masking and dividing by
                    // 65536^i; 0x12345678 in 2 words gives 0x5678 and then 0x1234. The
                    // decimal-to-long cast drops any fraction, and a value outside long's range
                    // throws, which makes the method return false.
                    long tmpMult = (long)Math.Pow(65536, i);
                    long tmpMask = (long)65535 * tmpMult;
                    int tmpWordValue = (int)(((long)pUnsignedNumericValue & tmpMask) / tmpMult);
                    tmpWordValue = tmpWordValue & 65535;
                    if (i < this.Count)
                    {
                        // Existing word objects are updated in place, so any other list holding
                        // them, for example one from GetDoubleWord, sees the new value.
                        this[i].NumericValue = tmpWordValue;
                    }
                    else {
                         this.Add(new MemoryWord(tmpWordValue));
                    }
                }
               
             
				result = true;
			}
			catch {
				result = false;
			}
			return (result);
		}
	

		#endregion

		#region SetHexStringValue
		/// <summary>
		/// Set a MemoryWord list with a hex string facendo la reinterpretazione in formato little-endian mode
		/// </summary>
		/// <param name="pHexStringValue"></param>
		/// <param name="pNOfWords"></param>
		/// <returns></returns>
		/// <remarks></remarks>
		public bool SetHexStringValue(string pHexStringValue, int pNOfWords)
		{
			bool result = false;
			try {
				// The reversed slicing makes the rightmost four digits word 0, matching the
				// MSB-first order of HexStringValue.
				SetString(pHexStringValue, pNOfWords, true);
				result = true;
			}
			catch {
				result = false;
			}
			return(result);
		}

        public bool SetPLCCommunicationString( string pPLCCommunicationString, int pNOfWords ) {
            bool result = false;
            try {
                // Forward slicing makes the leftmost four digits word 0, matching the order of
                // PLCCommunicationString.
                SetString( pPLCCommunicationString, pNOfWords, false );
                result = true;
            }
            catch {
                result = false;
            }
            return result;
        }

		public bool SetHexStringValue(string pHexStringValue)
		{
			// Passing 0 makes SetString size the list from the string length.
			return SetHexStringValue(pHexStringValue, 0);
		}
        public bool SetPLCCommunicationString( string pPLCCommunicationString ) {
            return SetPLCCommunicationString( pPLCCommunicationString, 0 );
        }
		#endregion

		#region SetBitArrayValue
		public bool SetBitArrayValue(bool[] pBitArray, int pNOfWords)
		{
			bool result = false;
			try {
				// Se pNOfWords = 0 il dimensionamento del vettore è automatico
				if ((pNOfWords == 0)) {
					// The integer division already floors; a remainder adds one word, so 20 bits
					// give 2 words with the second padded by false bits.
					pNOfWords = (int)(Math.Floor((double)(pBitArray.Length / 16)));
					if (pBitArray.Length % 16 != 0) {
						pNOfWords = pNOfWords + 1;
					}
				}
				// Clear the memoryword list
				Clear();
				// Build the memoryword list
				for (int i = 0; i < pNOfWords; i++) {
					// Each word gets a fresh array because MemoryWord keeps the array reference it
					// is given.
					bool[] tmpBoolArray = new bool[16];
					for (int j = 0; j <= 15; j++) {
                        // Fill last place with false
						if (i * 16 + j < pBitArray.Length) {
							tmpBoolArray[j] = pBitArray[i * 16 + j];
						}
						else {
							tmpBoolArray[j] = false;
						}

					}
					// Build the memoryword
						Add(new MemoryWord(tmpBoolArray));
				}
				
				result = true;
			}
			catch  {
				result = false;
			}
			return (result);			
		}
		public bool SetBitArrayValue(bool[] pBitArray)
		{
			return SetBitArrayValue(pBitArray, 0);
		}
		#endregion

		public override string ToString()
		{
			return this.HexStringValue;
		}

		#endregion

		#region Private methods

		private void SetString(string pHexStringValue, int pNOfWords, bool pReverseForHex)
		{
			// Se pNOfWords = 0 il dimensionamento del vettore è automatico
			if ((pNOfWords == 0)) {
				// Four hex digits per word, with a partial group rounded up: "12345" gives 2
				// words.
				pNOfWords = (int)(Math.Floor((double)(pHexStringValue.Length / 4)));
				if (pHexStringValue.Length % 4 != 0) {
					pNOfWords = pNOfWords + 1;
				}
			}
			// Adjust the size of the string
			pHexStringValue = MemoryWord.ResizeHexString(pHexStringValue, 4 * pNOfWords);
			// Clear the actual memorywordlist
			this.Clear();
			// Slices are cut from the string as resized by ResizeHexString to at least 4*pNOfWords
			// digits. In reverse mode they are taken from the right end, so if the string is
			// longer, its extra leading digits are not used.
			for (int i = 0; i < pNOfWords; i++) {
				// Estraggo la substring
				string tmpHexString;
				// Se richiesta la reinterpretazione in formato mixed-entian per le stringhe esadecimali
				if (pReverseForHex) {
					// For "12345678" and 2 words, reverse mode gives "5678" and then "1234", while
					// forward mode gives "1234" and then "5678".
					tmpHexString = pHexStringValue.Substring(pHexStringValue.Length - 4 * (i + 1), 4);
				}
				else {
					tmpHexString = pHexStringValue.Substring(4 * i, 4);
				}
				Add(new MemoryWord(tmpHexString));
			}
		}

		/// <summary>
		/// Reverses bytes within each group of four, and a shorter last group is reversed within
		/// itself. For a b c d e f the result is d c b a f e.
		/// </summary>
		private byte[] ReverseByteArray(byte[] pByteArray)
		{
			try {
				byte[] result = new byte[pByteArray.Length];
				int k = 1;
                for (int i = 0; i < pByteArray.Length; i++)
                {
                    int j = k * 4;
                    int h = 4;
                    if (j > pByteArray.Length)
                    {
                        h = j - pByteArray.Length;
                        j = pByteArray.Length;
                    }                
                    result[i] = pByteArray[j - (i % 4) - 1];
					if (((i + 1) % 4 == 0)) {
						k = k + 1;
					}
				}
				return result;
			}
			catch (Exception ex) {
				throw (ex);
			}
		}

#endregion
	}

 	#region WordBitIndexConverter class definition
    [Serializable]
	public class WordBitIndexConverter
	{
        #region Fields
        /// <summary>
        /// The three indexes describe one bit position, with 16 bits per word: WordListBitIndex =
        /// WordIndex * 16 + BitIndex.
        /// </summary>
        private int _WordIndex;
		private int _BitIndex;
		private int _WordListBitIndex;
#endregion

		#region Constructor
		public WordBitIndexConverter()
		{
		}
		/// <summary>
		/// WordBitIndexConverter constructor from bit location in a word list
		/// </summary>
		/// <param name="pWordListBitIndex"></param>
		/// <remarks></remarks>
		public WordBitIndexConverter(int pWordListBitIndex)
		{
			try {
				WordListBitIndex = pWordListBitIndex;
			}
			catch (Exception ex) {
				throw (ex);
			}
		}
		/// <summary>
		/// WordBitIndexConverter constructor from a pair of indexes
		/// </summary>
		/// <param name="pWordIndex"></param>
		/// <param name="pBitIndex"></param>
		/// <remarks></remarks>
		public WordBitIndexConverter(int pWordIndex, int pBitIndex)
		{
			try {
				_WordIndex = pWordIndex;
				// The word index is stored first so the BitIndex setter computes the flat index
				// from both values.
				BitIndex = pBitIndex;
			}
			catch (Exception ex) {
				throw (ex);
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Word index accessor property, the bit index is the same
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public int WordIndex
		{
			get { return _WordIndex; }
			set {
				try {
					LoadFromValue(value, _BitIndex);
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

		/// <summary>
		/// Bit index accesso property, the word index is the same
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public int BitIndex
		{
			get { return _BitIndex; }
			set {
				try {
					LoadFromValue(_WordIndex, value);
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}

		/// <summary>
		/// WordList bit index accesso property
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public int WordListBitIndex
		{
			get { return _WordListBitIndex; }
			set {
				try {
					LoadFromValue(value);
				}
				catch (Exception ex) {
					throw (ex);
				}
			}
		}
#endregion

		#region Methods

		public void LoadFromValue(int pWordListBitIndex)
		{
			try {
				// Estraggo, senza spostamento i 4 bit meno significativi
				_WordListBitIndex = pWordListBitIndex;
				// The low 4 bits give the bit and the shift gives the word: 37 becomes word 2, bit
				// 5. Because the shift is arithmetic, -1 becomes word -1, bit 15.
				_BitIndex = pWordListBitIndex & 0xF;
				// Shift di 4 bit a destra -> le word sono di 16 bit, si ottiene l'indice della word
				_WordIndex = pWordListBitIndex >> 4;
			}
			catch (Exception ex) {
				throw (ex);
			}
		}
		/// <summary>
		/// Load the WordListBitIndex Property from the pair of index
		/// </summary>
		/// <param name="pWordIndex"></param>
		/// <param name="pBitIndex"></param>
		/// <remarks></remarks>
		public void LoadFromValue(int pWordIndex, int pBitIndex)
		{
			try {
				_WordIndex = pWordIndex;
				_BitIndex = pBitIndex;
				// A bit index above 15 carries into the word: (1, 20) gives flat index 36, which
				// is reloaded as word 2, bit 4. A negative bit index is kept as given, so (1, -1)
				// yields flat index 15 with bit -1.
				_WordListBitIndex = pWordIndex * 16 + pBitIndex;
				// Se il valore di bit è superiore a 15 devo ricavarmi i nuovi indici
				if (pBitIndex > 15) {
					LoadFromValue(_WordListBitIndex);
				}
			}
			catch (Exception ex) {
				throw (ex);
			}
		}
#endregion
	}
	#endregion
	#region Read Area Result class definition and methods
	/// <summary>
	/// Class definition for read area result 
	/// </summary>
	/// <remarks></remarks>
    [Serializable]
    public class ReadAreaResult : SendMessageResult {
        #region Fields
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        private MemoryWordList _WordList = new MemoryWordList();
        #endregion

        #region Constructor
        public ReadAreaResult() {
        }

        #endregion

        #region public properties
        public virtual MemoryWordList WordList {
            get { return _WordList; }
            set { _WordList = value; }
        }
        #endregion

        #region GetReadAreaResultFromSendMessageResult
        /// <summary>
        /// Copies the listed SendMessageResult properties into a new instance by assignment; the
        /// WordList of the new instance starts empty.
        /// </summary>
        static public ReadAreaResult FromSendMessageResult(SendMessageResult pSendMsgResult)
		{
			try {
				ReadAreaResult result = new ReadAreaResult();
				//Copio tutte le proprietà di pSendMsgResult
				result.eResult = pSendMsgResult.eResult;
				result.MsgDataMasterSend = pSendMsgResult.MsgDataMasterSend;
				result.MsgDataSlaveResponse = pSendMsgResult.MsgDataSlaveResponse;
				result.MsgFullMasterSend = pSendMsgResult.MsgFullMasterSend;
				result.MsgFullSlaveResponse = pSendMsgResult.MsgFullSlaveResponse;
				result.NackErrorCode = pSendMsgResult.NackErrorCode;
				result.NumberOfSends = pSendMsgResult.NumberOfSends;
				result.RunTimeException = pSendMsgResult.RunTimeException;
				return(result);
			}
			catch (Exception ex) {
				throw (ex);
			}
		}
        #endregion
    }

    #endregion
    #region ReadAreaArgs class definition and methods
    /// <summary>
    /// Arguments class for reading areas functions
    /// </summary>
    /// <remarks></remarks>
    [Serializable]
    public class ReadAreaArgs {

        #region Fields
        /// <summary>
        /// Plain holders; no range or sign check is applied to either value.
        /// </summary>
        private int _NOfWords;
        private int _StartingAddress;
        #endregion

        #region Constructor
        public ReadAreaArgs() {
		}

		/// <summary>
		/// Arguments class for reading memory area
		/// </summary>
		/// <param name="pStartingAddress"></param>
		/// <param name="pNOfWords"></param>
		/// <remarks></remarks>
		public ReadAreaArgs(int pStartingAddress, int pNOfWords)
		{
			_NOfWords = pNOfWords;
			_StartingAddress = pStartingAddress;
		}
		#endregion

		#region Public Properties
		/// <summary>
		/// Number of words to read from address
		/// </summary>
		/// <value></value>
		/// <returns></returns>
        public virtual int NOfWords
        {
            get { return _NOfWords; }
            set { _NOfWords = value; }
        }

		/// <summary>
		/// Starting address
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		public virtual int StartingAddress
		{
			get { return _StartingAddress; }
			set { _StartingAddress = value; }
		}
		#endregion
    }

    #endregion
    #region WriteAreaArgs class definition and methods
    /// <summary>
    /// Arguments class for writing areas functions 
    /// </summary>
    /// <remarks></remarks>
    [Serializable]
    public class WriteAreaArgs {

        #region Fields
        private int _StartingAddress;
        private MemoryWordList _WordList = new MemoryWordList();
        #endregion

        #region Constructor
        public WriteAreaArgs()
		{
		}
        #endregion

        #region New

        public WriteAreaArgs(int pStartingAddress)
            : this(pStartingAddress, new MemoryWordList()) {
        }

		/// <summary>
		/// Arguments class for write area function
		/// </summary>
		/// <param name="pStartingAddress"></param>
		/// <param name="pWordList"></param>
		/// <remarks></remarks>
		public WriteAreaArgs(int pStartingAddress, MemoryWordList pWordList)
		{
			// The list is stored by reference, so changes the caller makes to it later show up in
			// the arguments.
			_WordList = pWordList;
			_StartingAddress = pStartingAddress;
		}
#endregion
		#region Properties
        public virtual MemoryWordList WordList {
            get { return _WordList; }
            set { _WordList = value; }
        }
        public virtual int StartingAddress {
            get { return _StartingAddress; }
            set { _StartingAddress = value; }
        }
        #endregion

    }

    #endregion
    #region WriteSingleBitArgs class definition
    /// <summary>
    /// Class definition for write single bit function
    /// </summary>
    public class WriteSingleBitArgs {

        #region Fields
        /// <summary>
        /// Protected so that derived argument classes can set these directly.
        /// </summary>
        protected bool _BitStatus;
        protected int _StartingAddress;
        #endregion

        #region Constructor
        public WriteSingleBitArgs() {
        }
        #endregion

        #region New

        public WriteSingleBitArgs(int pStartingAddress)
            : this(pStartingAddress, false) {
        }

		public WriteSingleBitArgs(int pStartingAddress, bool pBitStatus)
		{
			_BitStatus = pBitStatus;
			_StartingAddress = pStartingAddress;
		}
		#endregion
		#region Properties
		public virtual bool BitStatus
		{
			get { return _BitStatus; }
			set { _BitStatus = value; }
		}
        public virtual int StartingAddress {
            get { return _StartingAddress; }
            set { _StartingAddress = value; }
        }
        #endregion
    }

    #endregion
	#region MemoryFunctions Class
	public static class MemoryFunctions
	{
		/// <summary>
		/// Copies pLenght bytes starting at pIndex. A range past the end of the source throws
		/// IndexOutOfRangeException, which is rethrown.
		/// </summary>
		public static byte[] GetSubByteArray(byte[] pByteArray, int pIndex, int pLenght)
		{
			try {
				byte[] result = new byte[pLenght];
				for (int i = 0; (i < pLenght); i++) {
					result[i] = pByteArray[pIndex + i];
				}
				return (result);
			}
			catch (Exception ex) {
				throw (ex);
			}
		}

		public static MemoryWordList GetWordList(byte[] pByteArray)
		{
			try {
				MemoryWordList result = new MemoryWordList();
				// The boolean result is ignored, so a failed conversion, such as a null array,
				// returns an empty list rather than throwing.
				result.SetByteArray(pByteArray);
				return (result);
			}
			catch (Exception ex) {
				throw (ex);
			}
		}
	}
    #endregion
}
