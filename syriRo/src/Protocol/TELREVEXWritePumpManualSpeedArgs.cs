using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Dispenser;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace syriRo.Protocol
{
	/// <summary>
	/// Register area of 24 pumps per board, two bytes each (48 bytes). A parent with child boards
	/// concatenates its children's pumps; a board without children holds its own array.
	/// </summary>
	public class TELREVEXWritePumpManualSpeedArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWritePumpManualSpeedArgs>
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXWritePumpManualSpeedArgs() : base() { Initialize(); }
		
		// For Polled Refresh in DispenserStatus
		public TELREVEXWritePumpManualSpeedArgs(int pBoardIndex) : this() { BoardIndex = pBoardIndex; Initialize(); }

		// For Forced Refresh on DispenserStatus
		public TELREVEXWritePumpManualSpeedArgs(hTELREVEXBoardCmdDrv pRefreshDrv) : this() { RefreshDrv = pRefreshDrv; }

		public TELREVEXWritePumpManualSpeedArgs(SAETPCPRev1Dispenser pParentDispenser) : this() { ParentDispenser = pParentDispenser; }

#endregion

		/// <summary>
		/// With children, a new array is built on every read, one block per child in child order. A
		/// null child adds a block of SAETNOfBytes / 2 (24) null entries, so indexes keep their board
		/// offset. Board 1 pump 3 is index 27.
		/// </summary>
		public TELREVEXPumpManualSpeedItem[] PumpManualSpeeds
		{
			get
			{
				TELREVEXPumpManualSpeedItem[] tmpArray = null;

				if (HasChilds)
				{
					List<TELREVEXPumpManualSpeedItem> tmp = new List<TELREVEXPumpManualSpeedItem>();
					foreach (TELREVEXWritePumpManualSpeedArgs item in Childs)
					{
						if (item != null)
						{
							tmp.AddRange(item.PumpManualSpeeds);
						}
						else
						{
							// Adds null entries, not default items; reading SpeedRpm at these
							// indexes throws.
							tmp.AddRange(new TELREVEXPumpManualSpeedItem[SAETNOfBytes / 2]);
						}
					}
					tmpArray = tmp.ToArray();
				}
				else
				{
					tmpArray = _PumpManualSpeeds;
				}
				return tmpArray;
			}
		}

		public Int16 GetPumpSpeedRpm(int pPumpIndex)
		{
			try
			{
				return PumpManualSpeeds[pPumpIndex].SpeedRpm;
			}
			catch
			{

				throw;
			}
		}
		public Int16 GetPumpSpeedRpm(int pBoardIndex, int pPumpIndex)
		{
			try
			{
				// Childs is indexed by board, so this throws when the parent has no child at
				// pBoardIndex.
				return ((TELREVEXWritePumpManualSpeedArgs)Childs[pBoardIndex]).GetPumpSpeedRpm(pPumpIndex);
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		public void SetPumpSpeedRpm(int pPumpIndex, Int16 pValue)
		{
			try
			{
				// Changing an item raises its PropertyChanged event, which marks the area for
				// writing. That only happens when Initialize subscribed to that item.
				PumpManualSpeeds[pPumpIndex].SpeedRpm = pValue;
			}
			catch
			{

				throw;
			}
		}
		public void SetPumpSpeedRpm(int pBoardIndex, int pPumpIndex, Int16 pValue)
		{
			try
			{
				((TELREVEXWritePumpManualSpeedArgs)Childs[pBoardIndex]).SetPumpSpeedRpm(pPumpIndex, pValue);
			}
			catch
			{

				throw;
			}
		}

		public E_TELREVEXMotorDirection GetDirection(int pPumpIndex)
		{
			try
			{
				return PumpManualSpeeds[pPumpIndex].Direction;
			}
			catch
			{

				throw;
			}
		}
		public E_TELREVEXMotorDirection GetDirection(int pBoardIndex, int pPumpIndex)
		{
			try
			{
				return ((TELREVEXWritePumpManualSpeedArgs)Childs[pBoardIndex]).GetDirection(pPumpIndex);
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		public void SetDirection(int pPumpIndex, E_TELREVEXMotorDirection pDirection)
		{
			try
			{
				PumpManualSpeeds[pPumpIndex].Direction = pDirection;
			}
			catch
			{

				throw;
			}
		}
		public void SetDirection(int pBoardIndex, int pPumpIndex, E_TELREVEXMotorDirection pDirection)
		{
			try
			{
				((TELREVEXWritePumpManualSpeedArgs)Childs[pBoardIndex]).SetDirection(pPumpIndex, pDirection);
			}
			catch
			{

				throw;
			}
		}

		public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
		{
			bool result = false;

			try
			{
				for (int i = 0; i < _PumpManualSpeeds.Length; i++)
				{
					// Each pump's speed and direction arrive packed in one signed 16-bit value at
					// byte offset i * 2. Pump 5 reads bytes 10 and 11.
					_PumpManualSpeeds[i].SignedSpeedRpm = pTELREVEXResult.GetInt16FromSubByteArray(i * 2, 2);
				}

				result = true;
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				result = false;
			}
			return result;
		}

		public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				for (int i = 0; i < _PumpManualSpeeds.Length; i++)
				{
					// Mirrors the read layout so a read followed by a write sends back the same
					// bytes.
					pArgs.SetInt16InSubByteArray(_PumpManualSpeeds[i].SignedSpeedRpm, i * 2, 2);
				}
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		public void Initialize()
		{
			try
			{
				// The array is always sized 24, but its items are only created when BoardIndex is
				// known. With a negative BoardIndex every entry stays null.
				_PumpManualSpeeds = new TELREVEXPumpManualSpeedItem[24];
				if (BoardIndex >= 0)
				{
					for (int i = 0; i < _PumpManualSpeeds.Length; i++)
					{
						// Global pump index across boards: board 2, slot 0 gives 48.
						_PumpManualSpeeds[i] = new TELREVEXPumpManualSpeedItem() { PumpIndex = (TELREVEXBoardIndexCircuits.PumpsPerBoard * BoardIndex) + i};
						// The circuit is linked only when the dispenser already lists at least
						// that many circuits; otherwise ParentCircuit stays unset.
						if (_ParentDispenser != null && _ParentDispenser.Circuits != null && _ParentDispenser.Circuits.Count > _PumpManualSpeeds[i].PumpIndex)
						{
							_PumpManualSpeeds[i].ParentCircuit = _ParentDispenser.Circuits[_PumpManualSpeeds[i].PumpIndex];
						}
						_PumpManualSpeeds[i].PropertyChanged += TELREVEXWritePumpManualSpeedArgs_PropertyChanged;
					}
				}
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		void TELREVEXWritePumpManualSpeedArgs_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Values copied in after a device read, or set on a broadcast instance, must not queue
			// a write back to the board.
			if (!IsRefreshingVariablesAfterReadDevice && !IsBroadcast)
			{
				NeedToWrite = true;
			}
		}

		public override ISAETCmdResult GetNewInstance(int pBoardIndex)
		{
			try
			{
				// The base instance is created before its BoardIndex is known. Initialize runs
				// again so the items get that board's global pump indexes.
				TELREVEXWritePumpManualSpeedArgs res = (TELREVEXWritePumpManualSpeedArgs)base.GetNewInstance(pBoardIndex);
				res.Initialize();
				OnPropertyChanged("PumpManualSpeeds");
				return res;
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		#region Implementation details

		#region TELREVEX

		/// <summary>
		///  Byte 0 to 1: C1MotSpeed -- C1MotDir
		///  Byte 2 to 3: C2MotSpeed -- C2MotDir
		///  Byte 4 to 5: C3MotSpeed -- C3MotDir
		///  Byte 6 to 7: C4MotSpeed -- C4MotDir
		///  Byte 8 to 9: C5MotSpeed -- C5MotDir
		///  Byte 10 to 11: C6MotSpeed -- C6MotDir
		///  Byte 12 to 13: C7MotSpeed -- C7MotDir
		///  Byte 14 to 15: C8MotSpeed -- C8MotDir
		///  Byte 16 to 17: C9MotSpeed -- C9MotDir
		///  Byte 18 to 19: C10MotSpeed -- C10MotDir
		///  Byte 20 to 21: C11MotSpeed -- C11MotDir
		///  Byte 22 to 23: C12MotSpeed -- C12MotDir
		///  Byte 24 to 25: C13MotSpeed -- C13MotDir
		///  Byte 26 to 27: C14MotSpeed -- C14MotDir
		///  Byte 28 to 29: C15MotSpeed -- C15MotDir
		///  Byte 30 to 31: C16MotSpeed -- C16MotDir
		///  Byte 32 to 33: C17MotSpeed -- C17MotDir
		///  Byte 34 to 35: C18MotSpeed -- C18MotDir
		///  Byte 36 to 37: C19MotSpeed -- C19MotDir
		///  Byte 38 to 39: C20MotSpeed -- C20MotDir
		///  Byte 40 to 41: C21MotSpeed -- C21MotDir
		///  Byte 42 to 43: C22MotSpeed -- C22MotDir
		///  Byte 44 to 45: C23MotSpeed -- C23MotDir
		///  Byte 46 to 47: C24MotSpeed -- C24MotDir
		/// </summary>
		public override int	TELREVEXAddress { get { return 775; } }

		/// <summary>
		///  Byte 0 to 1: C1MotSpeed -- C1MotDir
		///  Byte 2 to 3: C2MotSpeed -- C2MotDir
		///  Byte 4 to 5: C3MotSpeed -- C3MotDir
		///  Byte 6 to 7: C4MotSpeed -- C4MotDir
		///  Byte 8 to 9: C5MotSpeed -- C5MotDir
		///  Byte 10 to 11: C6MotSpeed -- C6MotDir
		///  Byte 12 to 13: C7MotSpeed -- C7MotDir
		///  Byte 14 to 15: C8MotSpeed -- C8MotDir
		///  Byte 16 to 17: C9MotSpeed -- C9MotDir
		///  Byte 18 to 19: C10MotSpeed -- C10MotDir
		///  Byte 20 to 21: C11MotSpeed -- C11MotDir
		///  Byte 22 to 23: C12MotSpeed -- C12MotDir
		///  Byte 24 to 25: C13MotSpeed -- C13MotDir
		///  Byte 26 to 27: C14MotSpeed -- C14MotDir
		///  Byte 28 to 29: C15MotSpeed -- C15MotDir
		///  Byte 30 to 31: C16MotSpeed -- C16MotDir
		///  Byte 32 to 33: C17MotSpeed -- C17MotDir
		///  Byte 34 to 35: C18MotSpeed -- C18MotDir
		///  Byte 36 to 37: C19MotSpeed -- C19MotDir
		///  Byte 38 to 39: C20MotSpeed -- C20MotDir
		///  Byte 40 to 41: C21MotSpeed -- C21MotDir
		///  Byte 42 to 43: C22MotSpeed -- C22MotDir
		///  Byte 44 to 45: C23MotSpeed -- C23MotDir
		///  Byte 46 to 47: C24MotSpeed -- C24MotDir
		/// </summary>
		public override int SAETNOfBytes { get { return 48; } }

		#endregion

		#endregion

		TELREVEXPumpManualSpeedItem[] _PumpManualSpeeds;
	}
}
