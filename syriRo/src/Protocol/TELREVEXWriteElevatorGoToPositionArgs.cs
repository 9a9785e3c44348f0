/*
 * Holds the elevator's target step count as a two-byte value in the device area and moves it
 * between that area and the Steps property.
 */
using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;

namespace syriRo.Protocol
{
	public class TELREVEXWriteElevatorGoToPositionArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteElevatorGoToPositionArgs>
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXWriteElevatorGoToPositionArgs() : base() {}

		// For Forced Refresh on DispenserStatus
		public TELREVEXWriteElevatorGoToPositionArgs(hTELREVEXBoardCmdDrv pRefreshDrv) : this() { RefreshDrv = pRefreshDrv; }

		public TELREVEXWriteElevatorGoToPositionArgs(SAETPCPRev1Dispenser pParentDispenser) : this() { ParentDispenser = pParentDispenser; }

#endregion

		public int Steps
		{
			get
			{
				// A parent with one child reports that child's value; with several children it
				// returns -1, because no single target applies.
				if (HasChilds)
				{
					if (Childs.Count == 1)
					{
						return ((TELREVEXWriteElevatorGoToPositionArgs)Childs[0]).Steps;
					}
					return -1;
				}
				return _Steps;
			}
			set
			{
				if (_Steps != value)
				{
					_Steps = value;
					// The new target is pushed to every child board.
					if (HasChilds)
					{
						foreach (ISAETCmdResult child in Childs)
							((TELREVEXWriteElevatorGoToPositionArgs)child).Steps = value;
					}
					OnPropertyChanged("Steps");
					if (!IsRefreshingVariablesAfterReadDevice)
					{
						NeedToWrite = true;
					}
				}
			}
		}

		public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
		{
			bool result = false;

			try
			{
				// Goes through the Steps setter, so children and listeners are updated, while
				// NeedToWrite stays off during a refresh after a read.
				Steps = pTELREVEXResult.GetIntFromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);

				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				// Uses the property, so a parent with one child sends that child's value, and a
				// parent with several children sends -1.
				pArgs.SetIntInSubByteArray(Steps, 0, SAETNOfBytes);
			}
			catch
			{
				throw;
			}
		}

		public override string ToString()
		{
			return Steps.ToString();
		}

		#region Implementation details

		#region TELREVEX

		/// <summary>
		///  Byte 0 to 1: StepsToReach
		/// </summary>
		public override int	TELREVEXAddress { get { return 823; } }

		/// <summary>
		///  Byte 0 to 1: StepsToReach
		/// </summary>
		public override int SAETNOfBytes { get { return 2; } }

		#endregion

		/// <summary>
		/// A plain field; only the setter pushes the value to children and marks it for writing.
		/// </summary>
		int _Steps;

		#endregion
	}
}
