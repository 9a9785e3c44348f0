/*
 * Holds a cup timeout and an elevator timeout, each defaulting to 20000. Over GARDENIA they go as
 * two double words, cup first, to address 28 (4 words). Over TELREVEX they go as 4 bytes to
 * address 248, with the cup in bytes 0–1 and the elevator in bytes 2–3. Both availability flags
 * return true.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	public class GARDENIAWriteTimeOutArgs :
		ITelrevexGardeniaWriteableArea
	{

		private int _CupTimeOut = 20000;
		private int _ElevatorTimeOut = 20000;
		private int _BoardIndex;

		public int CupTimeOut
		{
			get
			{
				return _CupTimeOut;
			}
			set
			{
				// The setters store any int with no range check. The TELREVEX width limit is not
				// enforced here.
				_CupTimeOut = value;
			}
		}

		public int ElevatorTimeOut
		{
			get
			{
				return _ElevatorTimeOut;
			}
			set
			{
				_ElevatorTimeOut = value;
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
				// The cup value goes first. The TELREVEX packing below uses the same order.
				wML.AddDoubleWord(_CupTimeOut);
				wML.AddDoubleWord(_ElevatorTimeOut);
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
				// Over TELREVEX each timeout gets only 2 bytes, so values above what 2 bytes can hold
				// do not fit this field.
				wArgs.SetIntInSubByteArray(_CupTimeOut, 0, 2);
				// The elevator value starts at offset 2, right after the cup's 2 bytes. Together
				// they fill all SAETNOfBytes = 4.
				wArgs.SetIntInSubByteArray(_ElevatorTimeOut, 2, 2);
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
				return 4;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 28;
			}
		}

		#endregion

		#region ICloneable Members

		/// <summary>
		/// A shallow copy is enough because all three fields are ints.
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
				return 248;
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
