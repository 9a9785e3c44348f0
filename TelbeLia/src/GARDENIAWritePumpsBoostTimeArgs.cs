/*
 * Holds one boost time for each of 16 pumps. Get/SetPumpBoostTime address pumps from 1, while the
 * PumpBoostTime array is indexed from 0. Over GARDENIA the times go out as 16 double words (32
 * words) at address 120. Over TELREVEX they are packed 2 bytes per pump into 32 bytes at address
 * 94. Clone copies the array element by element, so the copy does not share it.
 */
using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	public class GARDENIAWritePumpsBoostTimeArgs :
		ITelrevexGardeniaWriteableArea
	{

		/// <summary>
		/// Keep 16 entries. ModBusNOfWords and SAETNOfBytes are fixed at 32, but both serializers
		/// loop over the array's actual length, and the setter accepts any array.
		/// </summary>
		private int[] _PumpBoostTime = new int[16];
		private int _BoardIndex;

		public int[] PumpBoostTime
		{
			get
			{
				return _PumpBoostTime;
			}
			set
			{
				_PumpBoostTime = value;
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

		public int GetPumpBoostTime(int pPumpNumber)
		{
			try
			{
				// Pump 1 maps to index 0. Pump 0 or pump 17 makes the array access throw
				// IndexOutOfRangeException, which is rethrown.
				return _PumpBoostTime[pPumpNumber - 1];
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public void SetPumpBoostTime(int pPumpNumber, int pPumpBoostTime)
		{
			try
			{
				_PumpBoostTime[pPumpNumber - 1] = pPumpBoostTime;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public MemoryWordList ToGARDENIAMemoryWordList()
		{
			try
			{
				MemoryWordList wML = new MemoryWordList();
				for (int wInd = 0; wInd < _PumpBoostTime.Length; wInd++)
				{
					wML.AddDoubleWord(_PumpBoostTime[wInd]);
				}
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
				for (int wInd = 0; wInd < _PumpBoostTime.Length; wInd++)
				{
					// Pump index wInd takes bytes wInd*2 and wInd*2+1. Index 15 ends at byte 31,
					// the last of the 32. Over TELREVEX each time gets 2 bytes, while GARDENIA
					// gets a full double word.
					wArgs.SetIntInSubByteArray(_PumpBoostTime[wInd], wInd * 2, 2);
				}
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
				return 32;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 120;
			}
		}

		#endregion

		#region ICloneable Members

		public Object Clone()
		{
			try
			{
				// The new instance comes with its own 16-element array. Copying values into it
				// keeps the clone from sharing this array, which MemberwiseClone would not do.
				GARDENIAWritePumpsBoostTimeArgs wResult = new GARDENIAWritePumpsBoostTimeArgs();

				for (int wInd = 0; wInd < _PumpBoostTime.Length; wInd++)
				{
					wResult.PumpBoostTime[wInd] = _PumpBoostTime[wInd];
				}
				wResult.BoardIndex = _BoardIndex;

				return wResult;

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
				return 94;
			}
		}

		public int SAETNOfBytes
		{
			get
			{
				return 32;
			}
		}

		#endregion
	}

}
