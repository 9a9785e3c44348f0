using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;

namespace syriRo.Protocol
{
	/// <summary>
	/// Dispense steps for up to 24 components. Each component takes 15 bytes after a one-byte
	/// count, so the area length follows NumberOfComponents.
	/// </summary>
	public class TELREVEXWriteVolumetricDispenseDataArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteVolumetricDispenseDataArgs>
	{
#region CTors
		//	Default ctor: for automatic struct creation in base classes
		public TELREVEXWriteVolumetricDispenseDataArgs() : base()
		{
			_CompsControlWord = new TELREVEXVolumetricCompControlWord[24];
			for (int i = 0; i < _CompsControlWord.Length; i++)
			{
				_CompsControlWord[i] = new TELREVEXVolumetricCompControlWord();
			}
		}

#endregion

		/// <summary>
		/// Returns -1 when there are several children, since no single count applies.
		/// </summary>
		public int NumberOfComponents
		{
			get
			{
				int result = 0;
				if (HasChilds)
				{
					if (Childs.Count != 1)
					{
						result = -1;
					}
					else
					{
						result = ((TELREVEXWriteVolumetricDispenseDataArgs)Childs[0]).NumberOfComponents;
					}
				}
				else
				{
					result = _NumberOfComponents;
				}
				return result;
			}
			set
			{
				// The setter does not set NeedToWrite; a changed count only raises the
				// notification.
				if (value != _NumberOfComponents)
				{
					_NumberOfComponents = value;
					OnPropertyChanged("NumberOfComponents");
				}
			}
		}

		public TELREVEXVolumetricCompControlWord[] CompsControlWord
		{
			get
			{
				TELREVEXVolumetricCompControlWord[] result = null;
				if (HasChilds)
				{
					if (Childs.Count != 1)
					{
						result = null;
					}
					else
					{
						result = ((TELREVEXWriteVolumetricDispenseDataArgs)Childs[0]).CompsControlWord;
					}
				}
				else
				{
					result = _CompsControlWord;
				}
				return result;
			}
			set
			{
				if (_CompsControlWord != value)
				{
					_CompsControlWord = value;
					if (HasChilds)
					{
						if (Childs.Count == 1)
						{
							((TELREVEXWriteVolumetricDispenseDataArgs)Childs[0]).CompsControlWord = value;
						}
					}
					OnPropertyChanged("CompsControlWord");
				}
			}
		}

		public E_DispenserOperationResult OperationResult
		{
			get
			{
				return _OperationResult;
			}
			set
			{
				if (_OperationResult != value)
				{
					_OperationResult = value;
					OnPropertyChanged("OperationResult");
				}
			}
		}

		public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				// The count is sent as one byte, so values above 255 wrap.
				pArgs.ByteArray[0] = (byte)_NumberOfComponents;

				// Fill buffer with data ONLY for the first _NumberOfComponents registers
				for (int i = 0; i < _NumberOfComponents; i++)
				{
					// Component i begins at 1 + i*15. For i = 2, the pump byte is at 31, steps at
					// 32–35, speed at 37–38, wait at 39–40, suck-back steps at 41–44 and suck-back
					// speed at 47–48.
					pArgs.SetIntInSubByteArray(CompsControlWord[i].PumpNumberOnBoard, 1 + (i * 15), 1);
					pArgs.SetUIntInSubByteArray(CompsControlWord[i].TotalSteps, 2 + (i * 15), 4);
					pArgs.SetInt16InSubByteArray(CompsControlWord[i].DispenseSpeedRpmAndDirection, 6 + (i * 15), 2);
					// Written as 2 bytes; the layout counts this value in whole base steps.
					pArgs.SetIntInSubByteArray(CompsControlWord[i].WaitingTimeBeforeSuckBackDsec, 8 + (i*15), 2);
					pArgs.SetUIntInSubByteArray(CompsControlWord[i].SuckBackSteps, 10 + (i * 15), 4);
					pArgs.SetInt16InSubByteArray(CompsControlWord[i].SuckBackSpeedRpmAndDirection, 14 + (i * 15), 2);
				}
			}
			catch
			{
				throw;
			}
		}

		#region Implementation details

		int _NumberOfComponents;
		TELREVEXVolumetricCompControlWord[] _CompsControlWord;

		#region TELREVEX

		/// <summary>
		///  Num components (vis below for each line)
		///  Byte 0 : I-th Pump number on board
		///  Byte 1 to 4: I-th Number of steps for motor dispense
		///  Byte 5 to 6: I-th Speed (To be converted to Hz) -- Direction (0=forward,1=reverse)
		///  Byte 7 to 8: Number of whole base steps to wait after dispense speed is 0 and before performing suckback
		///  Byte 9 to 12: I-th Number of steps for motor suckback
		///  Byte 13 to 14: I-th Speed (To be converted to Hz) -- Direction (0=forward,1=reverse)
		/// </summary>
		public override int	TELREVEXAddress { get { return 847; } }

		/// <summary>
		///  Num components (vis below for each line)
		///  Byte 0 : I-th Pump number on board
		///  Byte 1 to 4: I-th Number of steps for motor dispense
		///  Byte 5 to 6: I-th Speed (To be converted to Hz) -- Direction (0=forward,1=reverse)
		///  Byte 7 to 8: Number of whole base steps to wait after dispense speed is 0 and before performing suckback
		///  Byte 9 to 12: I-th Number of steps for motor suckback
		///  Byte 13 to 14: I-th Speed (To be converted to Hz) -- Direction (0=forward,1=reverse)
		/// </summary>
		public override int SAETNOfBytes { get { return (15 * _NumberOfComponents) + 1; } }

		E_DispenserOperationResult _OperationResult = E_DispenserOperationResult.NONE;

#endregion

#endregion
	}
}
