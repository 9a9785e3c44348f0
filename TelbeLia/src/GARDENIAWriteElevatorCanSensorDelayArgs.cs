/*
 * Holds one delay value (default 100) for a board and serializes it for both protocols: as a
 * double word at GARDENIA address 114, or as 2 bytes at TELREVEX address 252. Both availability
 * flags return true, so callers may use either conversion.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	public class GARDENIAWriteElevatorCanSensorDelayArgs :
		ITelrevexGardeniaWriteableArea
	{

		private int _ElevatorCanSensorDelay = 100;
		private int _BoardIndex = -1;

		public int ElevatorCanSensorDelay
		{
			get
			{
				return _ElevatorCanSensorDelay;
			}
			set
			{
				_ElevatorCanSensorDelay = value;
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
				wML.AddDoubleWord(_ElevatorCanSensorDelay);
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
				// The buffer size and the target address both come from the properties below.
				// Changing SAETNOfBytes changes the buffer and the field width together.
				MPUSBWriteAreaArgs wArgs = new MPUSBWriteAreaArgs(TELREVEXAddress, SAETNOfBytes);
				// Over TELREVEX only 2 bytes are written, while GARDENIA gets a full double word.
				wArgs.SetIntInSubByteArray(_ElevatorCanSensorDelay, 0, SAETNOfBytes);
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
				// Two words hold the one double word that ToGARDENIAMemoryWordList produces.
				return 2;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 114;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// MemberwiseClone gives a full independent copy because both fields are ints.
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
				return 252;
			}
		}

		public int SAETNOfBytes
		{
			get
			{
				return 2;
			}
		}

		#endregion
	
	}

}
