/*
 * Holds one pump bit mask (default 0) for a board and sends it as a single double word to GARDENIA
 * address 26. ModBusNOfWords is 2, matching that one double word. TELREVEXAvailable is false, so
 * ToMPUSBWriteAreaArgs, TELREVEXAddress and SAETNOfBytes all throw NotSupportedException, and
 * callers must check the flag first.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{
	/// <summary>
	/// Bit mask of pumps to unlock automatically. It is written only over the GARDENIA protocol.
	/// </summary>
	public class GARDENIAWriteAutoUnlockPumpMaskArgs :
		ITelrevexGardeniaWriteableArea
	{

		private int _AutoUnlockPumpMask;
		/// <summary>
		/// Starts at -1 and is only stored. No conversion in this class reads it.
		/// </summary>
		private int _BoardIndex = -1;

		public int AutoUnlockPumpMask
		{
			get
			{
				return _AutoUnlockPumpMask;
			}
			set
			{
				_AutoUnlockPumpMask = value;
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
				// The whole int goes out unchanged, so each bit of the mask lands in the double
				// word as it was set.
				wML.AddDoubleWord(_AutoUnlockPumpMask);
				return wML;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MPUSBWriteAreaArgs ToMPUSBWriteAreaArgs()
		{
			throw new NotSupportedException();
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
				return 2;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 26;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// A shallow copy is enough here because every field is a plain int.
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
				return false;
			}
		}

		public int TELREVEXAddress
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public int SAETNOfBytes
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		#endregion
	
	}
}
