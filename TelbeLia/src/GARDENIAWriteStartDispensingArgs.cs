/*
 * Holds a start flag (default true) for a board and sends it as 1 or 0. It goes as a double word
 * to GARDENIA address 21, or as one byte to TELREVEX address 126. The parameterless constructor
 * keeps the flag true and the board at 0. The other constructor sets both values.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	public class GARDENIAWriteStartDispensingArgs :
		ITelrevexGardeniaWriteableArea
	{
		private int _BoardIndex;
		/// <summary>
		/// Because the default is true, an instance built without arguments asks for a start when
		/// it is written.
		/// </summary>
		private bool _StartDispensing = true;

		public GARDENIAWriteStartDispensingArgs()
		{

		}

		public GARDENIAWriteStartDispensingArgs(bool pStartDispensing, int pBoardIndex)
		{
			// Both fields are set directly, so any board index is accepted without a check.
			_StartDispensing = pStartDispensing;
			_BoardIndex = pBoardIndex;
		}

		public bool StartDispensing
		{
			get
			{
				return _StartDispensing;
			}
			set
			{
				_StartDispensing = value;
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
				// true becomes 1 and false becomes 0. No other value can reach the board through
				// this class.
				wML.AddDoubleWord((_StartDispensing ? 1 : 0));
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
				// Over TELREVEX the same 1 or 0 fills the single byte at address 126.
				wArgs.SetIntInSubByteArray((_StartDispensing ? 1 : 0), 0, SAETNOfBytes);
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
				// Two words hold the single double word built above.
				return 2;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 21;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// A shallow copy is enough because the fields are a bool and an int.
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
				return 126;
			}
		}

		public int SAETNOfBytes
		{
			get
			{
				return 1;
			}
		}

		#endregion

	}

}
