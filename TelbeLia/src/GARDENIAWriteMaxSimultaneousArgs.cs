/*
 * Holds a limit (default 4) that the setter keeps between 1 and 16. It is sent as a double word at
 * GARDENIA address 111 or as a single byte at TELREVEX address 247. The 1-byte TELREVEX field
 * relies on that clamp.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	public class GARDENIAWriteMaxSimultaneousArgs :
		ITelrevexGardeniaWriteableArea
	{

		private int _MaxSimultaneous = 4;
		private int _BoardIndex = -1;

		public int MaxSimultaneous
		{
			get
			{
				return _MaxSimultaneous;
			}
			set
			{
				// Out-of-range values are clamped, not rejected. Setting 0 stores 1, setting 20
				// stores 16, and setting 8 stores 8. The field default of 4 skips the setter but
				// already lies in range.
				_MaxSimultaneous = value;
				if (_MaxSimultaneous < 1)
				{
					_MaxSimultaneous = 1;
				}
				if (_MaxSimultaneous > 16)
				{
					_MaxSimultaneous = 16;
				}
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
				// Over GARDENIA the same clamped value takes a full double word, even though it
				// never exceeds 16.
				wML.AddDoubleWord(_MaxSimultaneous);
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
				// The value fits the single TELREVEX byte because the setter caps it at 16.
				wArgs.SetIntInSubByteArray(_MaxSimultaneous, 0, SAETNOfBytes);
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
				// Two words correspond to the one double word written above.
				return 2;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 111;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// A shallow copy is enough because both fields are ints.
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
				return 247;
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
