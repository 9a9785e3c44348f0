using System;

using VelvoVex;
using HERO_MPUSBDrv;

namespace TelbeLia
{

	/// <summary>
	/// Parameter block holding the deceleration ramp and the default boost time. It is written only
	/// over the GARDENIA protocol.
	/// </summary>
	public class GARDENIAWriteDecelerationRampDefaultBoostTimeArgs :
		ITelrevexGardeniaWriteableArea
	{
		private int _DecelerationRamp = 750;
		private int _DefaultBoostTime = 2000;
		private int _BoardIndex;

		public int DecelerationRamp
		{
			get
			{
				return _DecelerationRamp;
			}
			set
			{
				_DecelerationRamp = value;
			}
		}

		public int DefaultBoostTime
		{
			get
			{
				return _DefaultBoostTime;
			}
			set
			{
				_DefaultBoostTime = value;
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
				// The boost time is written before the ramp, which is the reverse of the property
				// order. The board layout at GARDENIA address 23 depends on this order.
				wML.AddDoubleWord(_DefaultBoostTime);
				wML.AddDoubleWord(_DecelerationRamp);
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
				// Two double words take four Modbus words.
				return 4;
			}
		}

		public int ModBusAECVStartingAddress
		{
			get
			{
				return 23;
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
