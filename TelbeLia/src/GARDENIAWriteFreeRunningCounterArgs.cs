/*
 * Holds one counter value (default 0) for a board and serializes it either as a double word at
 * GARDENIA address 113 or as 4 bytes at TELREVEX address 243. Both availability flags return true.
 * Unlike the 2-byte TELREVEX fields in neighbouring classes, this field is as wide as an int.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	/// <summary>
	/// Free-running counter value for the board, sent as a double word over GARDENIA and as 4 bytes over
	/// TELREVEX.
	/// </summary>
	public class GARDENIAWriteFreeRunningCounterArgs :
		ITelrevexGardeniaWriteableArea
	{

		private int _FreeRunningCounter;
		/// <summary>
		/// Starts at -1 and is only stored. Neither conversion reads it.
		/// </summary>
		private int _BoardIndex = -1;

		public int FreeRunningCounter
		{
			get
			{
				return _FreeRunningCounter;
			}
			set
			{
				_FreeRunningCounter = value;
			}
		}

		public int BoardIndex
		{
			get
			{
				return _BoardIndex;
			}
			set
			{
				_BoardIndex = value;
			}
		}

		public MemoryWordList ToGARDENIAMemoryWordList()
		{
			try
			{
				MemoryWordList wML = new MemoryWordList();
				wML.AddDoubleWord(_FreeRunningCounter);
				return wML;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs()
		{
			try
			{
				MPUSBWriteAreaArgs wArgs = new MPUSBWriteAreaArgs(TELREVEXAddress, SAETNOfBytes);
				// The counter fills the whole 4-byte buffer from offset 0, so no second field
				// shares this area.
				wArgs.SetIntInSubByteArray(_FreeRunningCounter, 0, SAETNOfBytes);
				return wArgs;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#region IGetTelrevexGardeniaWriteableArea Members

		public int ModBusStartingAddress
		{
			get
			{
				return GARDENIAModBusAddressConversion.GetModBusStartingAddress(ModBusAECVStartingAddress);
			}
		}

		public int ModBusNOfWords
		{
			get
			{
				// Two words hold the single double word built in ToGARDENIAMemoryWordList.
				return 2;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 113;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// A shallow copy is enough because the class holds only ints.
		/// </summary>
		public Object Clone()
		{
			try
			{
				return MemberwiseClone();

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region IGetTELREVEXGardeniaWriteableArea Members

		public bool GARDENIAAvailable
		{
			get
			{
				return true;
			}
		}

		public bool TELREVEXAvailable
		{
			get
			{
				return true;
			}
		}

		public int TELREVEXAddress
		{
			get
			{
				return 243;
			}
		}

		public int SAETNOfBytes
		{
			get
			{
				return 4;
			}
		}

		#endregion
	
	}

}
