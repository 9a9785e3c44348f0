using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	/// <summary>
	/// Parameter block for one board holding the acceleration ramp and the start/stop speed. It is
	/// written only over the GARDENIA protocol, since TELREVEXAvailable is false.
	/// </summary>
	public class GARDENIAWriteAccelerationRampStartStopSpeedArgs :
		ITelrevexGardeniaWriteableArea
	{

		private int _StartStopSpeed = 75;
		private int _AccelerationRamp = 1000;
		private int _BoardIndex = -1;

		public int StartStopSpeed
		{
			get
			{
				return _StartStopSpeed;
			}
			set
			{
				// Out-of-range values are clamped to 0..GARDENIADefault.MaxSpeed instead of being
				// rejected.
				_StartStopSpeed = value;
				if (_StartStopSpeed < 0)
				{
					_StartStopSpeed = 0;
				}
				if (_StartStopSpeed > GARDENIADefault.MaxSpeed)
				{
					_StartStopSpeed = GARDENIADefault.MaxSpeed;
				}
			}
		}

		public int AccelerationRamp
		{
			get
			{
				return _AccelerationRamp;
			}
			set
			{
				_AccelerationRamp = value;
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

		public double StartStopSpeedPerc
		{
			get
			{
				// This is integer division, so the result is truncated to a whole percent before
				// it is widened to double.
				return (_StartStopSpeed * 100) / GARDENIADefault.MaxSpeed;
			}
			set
			{
				// The percentage is scaled and then truncated, and the StartStopSpeed setter
				// clamps the result. For example, with MaxSpeed = 200, a value of 37.5 gives 75.
				StartStopSpeed = (int)(GARDENIADefault.MaxSpeed * value / 100.0);
			}
		}

		public MemoryWordList ToGARDENIAMemoryWordList()
		{
			try
			{
				MemoryWordList wML = new MemoryWordList();
				// The ramp goes first and the speed second. The two double words fill the four
				// words at GARDENIA address 4.
				wML.AddDoubleWord(_AccelerationRamp);
				wML.AddDoubleWord(_StartStopSpeed);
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
				return 4;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 4;
			}
		}

		#endregion

		#region ICloneable Members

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
