/*
 * Keeps a board's six-byte MAC address as dash-separated uppercase hex text and converts it to and
 * from the device area. FromTELREVEXByteArray formats the bytes it reads into this text.
 * PopulateWriteAreaByteArray parses the text back one byte at a time through GetIntFromHexString.
 * A parent with exactly one child reads and writes through that child.
 */
using hCommunicationProtocol.TELREVEX;
using hDispenserInterfaces;
using syriRo.Dispenser;
using System;

namespace syriRo.Protocol
{
	public class TELREVEXWriteBootloaderEnableArgs : TELREVEXBaseRefreshableWriteableArea<TELREVEXWriteBootloaderEnableArgs>
	{
#region CTors
		// Default ctor: for automatic struct creation in base classes
		public TELREVEXWriteBootloaderEnableArgs() : base() {}

		// For Forced Refresh on DispenserStatus
		public TELREVEXWriteBootloaderEnableArgs(hTELREVEXBoardCmdDrv pRefreshDrv) : this() { RefreshDrv = pRefreshDrv; }

#endregion

		public string MACAddress
		{
			get
			{
				// With several children no single address applies, so the empty string is
				// returned.
				if (HasChilds)
				{
					if (Childs.Count == 1)
					{
						return ((TELREVEXWriteBootloaderEnableArgs)Childs[0]).MACAddress;
					}
					return "";
				}
				return _MACAddress;
			}
			set
			{
				if (_MACAddress != value)
				{
					_MACAddress = value;
					if (HasChilds && Childs.Count == 1)
					{
						((TELREVEXWriteBootloaderEnableArgs)Childs[0]).MACAddress = value;
					}
					OnPropertyChanged("MACAddress");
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
				_MACAddress = "";
				// Writes the field directly, so a read raises no change event and no NeedToWrite.
				// Bytes 0x00 and 0x1A become "00-1A-…". If an exception occurs, the text may be
				// left partly built.
				for (int i = 0; i < 6; i++)
				{
					_MACAddress += string.Format("{0:X2}", pTELREVEXResult.GetIntFromSubByteArray(i, 1));
					if (i != 5)
					{
						_MACAddress += "-";
					}
				}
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
				string[] m = _MACAddress.Split(new char[] { '-'}, StringSplitOptions.RemoveEmptyEntries);

				// Exactly six parts are required; otherwise FormatException is thrown before any
				// byte is written.
				if (m.Length == 6)
				{
					string v = "";
					GetIntFromHexStringResult v1 = null;

					for (int i = 0; i < m.Length; i++)
					{
						v = m.GetValue(i).ToString();
						// A part that does not parse throws FormatException. A part over "FF"
						// keeps only its low byte.
						v1 = GetIntFromHexString(v, false, false);
						if (!v1.Success)
						{
							throw new System.FormatException();
						}
						pArgs.ByteArray[i] = (byte)v1.Result;
					}
				}
				else
				{
					throw new System.FormatException();
				}
			}
			catch
			{
				throw;
			}
		}

		public override string ToString()
		{
			return _MACAddress;
		}

		GetIntFromHexStringResult GetIntFromHexString(string pHexStringValue, bool pAllowEmptyString, bool pLSBFirst)
		{
			GetIntFromHexStringResult result = new GetIntFromHexStringResult();

			try
			{
				if (pHexStringValue == "")
				{
					result.Success = pAllowEmptyString;
					result.Result = 0;
				}
				else
				{
					// Only the last four digits are kept, and IsCut is set: "12345" becomes
					// "2345", which gives 0x2345 = 9029.
					if (pHexStringValue.Length > 4)	// We limit to 16 bits!
					{
						result.IsCut = true;
						pHexStringValue = pHexStringValue.Substring(pHexStringValue.Length - 4, 4);
					}

				//Resize the string to 4 chars so we can parse before and after lsb byte of the 16 bits value
					pHexStringValue = ResizeHexString(pHexStringValue);
					string MSB, LSB;
					if (pLSBFirst == false)
					{
						//Convert string to int
						MSB = pHexStringValue.Substring(0, 2);
						LSB = pHexStringValue.Substring(2, 2);
					}
					else
					{
						LSB = pHexStringValue.Substring(0, 2);
						MSB = pHexStringValue.Substring(2, 2);
					}
					// Example with MSB first: "1A" is padded to "001A" and gives 256 * 0 + 0x1A =
					// 26. With pLSBFirst the two halves swap, so "1A00" also gives 26.
					result.Result = ((256 * int.Parse(MSB, System.Globalization.NumberStyles.HexNumber)) + int.Parse(LSB, System.Globalization.NumberStyles.HexNumber));

					result.Success = true;
				}
			}
			catch
			{
				// A parse failure discards the partial result and returns a new default object.
				result = new GetIntFromHexStringResult();
			}

			return result;
		}

		string ResizeHexString(string pStr)
		{
			try
			{
				// Pads on the left with zeros up to four characters; longer strings pass through
				// unchanged.
				for (int i = pStr.Length; i < 4; i++) pStr = "0" + pStr;
				return pStr;
			}
			catch
			{
				throw;
			}
		}

		#region Implementation details

		#region TELREVEX

		/// <summary>
		///  Byte 0 to 5: MAC remote address of board
		/// </summary>
		public override int	TELREVEXAddress { get { return 825; } }

		/// <summary>
		///  Byte 0 to 5: MAC remote address of board
		/// </summary>
		public override int SAETNOfBytes { get { return 6; } }

		#endregion

		/// <summary>
		/// This default stays until a device read or a caller replaces it.
		/// </summary>
		string _MACAddress = "FF-FF-FF-FF-FF-FF";
		#endregion
	}
}
