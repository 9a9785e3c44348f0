/*
 * Holds the two-byte agitation control word for one board, or for a parent that joins one child
 * per board, and writes it to the device. Callers change bits through SetFlag, which goes through
 * the AgitationControlWord setter and marks the area for writing. When the enum-value-0 flag
 * differs from the current AgitationMode bit, WriteOnDevice also writes the dispenser timers
 * before sending or refreshes the status timers after it.
 */
using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Dispenser;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace syriRo.Protocol
{
	public class TELREVEXWriteAgitationControlWordArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteAgitationControlWordArgs>
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXWriteAgitationControlWordArgs() : base() { _AgitationControlWord = new byte[SAETNOfBytes]; }

		// For Forced Refresh on DispenserStatus
		public TELREVEXWriteAgitationControlWordArgs(hTELREVEXBoardCmdDrv pRefreshDrv) : this() { RefreshDrv = pRefreshDrv; }

		public TELREVEXWriteAgitationControlWordArgs(SAETPCPRev1Dispenser pParentDispenser) : this() { ParentDispenser = pParentDispenser; }

#endregion

		public DateTime? LastAgitationModeSwitch
		{
			get
			{
				return _LastAgitationModeSwitch;
			}
			set
			{
				if (_LastAgitationModeSwitch != value)
				{
					_LastAgitationModeSwitch = value;
					OnPropertyChanged("LastAgitationModeSwitch");
				}
			}
		}
		/// <summary>
		/// With children, a new array is built on every read by joining the child words in child
		/// order. A null child adds SAETNOfBytes zero bytes, so each board keeps its offset: with
		/// three children the result is 6 bytes, and board 1 is at bytes 2 and 3.
		/// </summary>
		public byte[] AgitationControlWord
		{
			get
			{
				byte[] tmpArray = null;

				if (HasChilds)
				{
					List<byte> tmp = new List<byte>();
					foreach (TELREVEXWriteAgitationControlWordArgs item in Childs)
					{
						if (item != null)
						{
							tmp.AddRange(item.AgitationControlWord);
						}
						else
						{
							tmp.AddRange(new byte[SAETNOfBytes]);
						}
					}
					tmpArray = tmp.ToArray();
				}
				else
				{
					tmpArray = _AgitationControlWord;
				}
				return tmpArray;
			}
			set
			{
				// Compares array references, so changing bytes inside the current array and
				// assigning the same array back raises nothing.
				if (_AgitationControlWord != value)
				{
					_AgitationControlWord = value;

					if (HasChilds)
					{
						for (int i = 0; i < Childs.Count; i++)
						{
							TELREVEXWriteAgitationControlWordArgs item = Childs[i] as TELREVEXWriteAgitationControlWordArgs;
							// Copies child i's slice straight into the child's existing array
							// without using the child's setter, so children get no change
							// notification and no NeedToWrite. A short value or a null child only
							// skips the bytes that fail.
							for (int j = 0; j < SAETNOfBytes; j++)
							{
								try
								{
									item.AgitationControlWord[j] = value[(i * SAETNOfBytes) + j];
								}
								catch
								{

								}
							}
						}
					}

					// Values loaded by a device read are not marked to be written back.
					if (!IsRefreshingVariablesAfterReadDevice)
					{
						NeedToWrite = true;
					}

					OnPropertyChanged("AgitationControlWord");
				}
			}
		}

		public override bool FromTELREVEXByteArray(byte[] pByteArray)
		{
			bool result = false;
			try
			{
				AgitationControlWord = pByteArray;
				result = true;
			}
			catch (Exception exc)
			{
				result = false;
				_Log.Error("Runtime error", exc);
			}
			return result;
		}

		static object _LockObject = new object();

		public override ISAETCmdResult WriteOnDevice()
		{
			try
			{
				// When a pending switch sets the mode bit, the dispenser timers are written before
				// the control word is sent. The flag is cleared, so this happens only once per
				// switch.
				if (_AgitationModeChanging && _NeedToWriteTimers)
				{
					ParentDispenser.WriteTimersBeforeAutomatic();
					_NeedToWriteTimers = false;
				}

				ISAETCmdResult result = base.WriteOnDevice();

				if (_AgitationModeChanging)
				{
					LastAgitationModeSwitch = DateTime.Now;
					_AgitationModeChanging = false;
				}


				// After a switch that clears the mode bit, the timers are refreshed: all of them
				// for a parent or an unindexed area, otherwise only the entry at this BoardIndex
				// if it is in range. The flag is cleared even if no refresh ran.
				if (_NeedToReadTimers)
				{
					if (ParentDispenser?.Status?.Timers != null)
					{
						if (HasChilds || BoardIndex < 0)
						{
							ParentDispenser.Status.Timers.Refresh();
						}
						else if (ParentDispenser.Status.Timers.HasChilds && BoardIndex < ParentDispenser.Status.Timers.Childs.Count)
						{
							ParentDispenser.Status.Timers.CastedChilds[BoardIndex].Refresh();
						}
					}
				}
				_NeedToReadTimers = false;
				return result;
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				// Sends this object's own field, not the joined child array that the property
				// returns.
				pArgs.ByteArray = _AgitationControlWord;
			}
			catch
			{
				throw;
			}
		}

		public bool GetFlag(E_TELREVEXAgitationFlags pFlag)
		{
			try
			{
				return ByteBitFlagConversion.GetFlag(AgitationControlWord, (int)pFlag);
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}
		public bool GetFlag(int pBoardIndex, E_TELREVEXAgitationFlags pFlag)
		{
			try
			{
				// Childs is indexed directly by board index, so each child's position must match
				// its board number.
				if (pBoardIndex == BoardIndex)
				{
					return GetFlag(pFlag);
				}
				else
				{
					return ((TELREVEXWriteAgitationControlWordArgs)Childs[pBoardIndex]).GetFlag(pFlag);
				}
			}
			catch (Exception exc)
			{
				_Log.Error("Runtime error", exc);
				throw;
			}
		}

		public void SetFlag(E_TELREVEXAgitationFlags pFlag, bool pValue)
		{
			try
			{
				// The lock object is static, so flag updates on all instances are serialized.
				lock (_LockObject)
				{
					// Timer work is queued only when the new value differs from the current
					// AgitationMode bit, so repeated sets add nothing.
					if (pFlag == 0 && GetFlag(E_TELREVEXAgitationFlags.AgitationMode) != pValue)
					{
						_AgitationModeChanging = true;
						if (pValue)
						{
							_NeedToWriteTimers = true;
						}
						else
						{
							_NeedToReadTimers = true;
						}
					}
					AgitationControlWord = ByteBitFlagConversion.SetFlag(AgitationControlWord, (int)pFlag, pValue);
				}
			}
			catch
			{
				throw;
			}
		}
		public void SetFlag(int pBoardIndex, E_TELREVEXAgitationFlags pFlag, bool pValue)
		{
			try
			{
				if (pBoardIndex == BoardIndex)
				{
					SetFlag(pFlag, pValue);
				}
				else
				{
					((TELREVEXWriteAgitationControlWordArgs)Childs[pBoardIndex]).SetFlag(pFlag, pValue);
				}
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
		///  Byte 0 to 0: Act as mask that covers one byte in another register used for actual processor control
		///  Byte 1 to 1: Values as described in previous mask
		/// </summary>
		public override int TELREVEXAddress { get { return 11; } }

		/// <summary>
		///  Byte 0 to 0: Act as mask that covers one byte in another register used for actual processor control
		///  Byte 1 to 1: Values as described in previous mask
		/// </summary>
		public override int SAETNOfBytes { get { return 2; } }

		#endregion

		bool _NeedToReadTimers;
		bool _NeedToWriteTimers;
		bool _AgitationModeChanging;
		DateTime? _LastAgitationModeSwitch;

		private byte[] _AgitationControlWord;
		#endregion
	}
}
