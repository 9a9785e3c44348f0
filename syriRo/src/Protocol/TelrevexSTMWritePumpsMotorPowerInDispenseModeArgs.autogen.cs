/*
 * Holds the pump motor power tables for dispense mode and boost mode as 24-byte areas at device
 * addresses 1397 and 1421, and declares result types that reuse write-argument classes for
 * reading. Each area keeps a local byte array that is filled from a device read, handed to a
 * device write, and saved to or loaded from an XML file of decimal byte elements. When an area has
 * per-board children, its Values getter joins their arrays in child order, and loading from XML
 * splits the data back into 24-byte slices for the children before storing the whole. Availability
 * is reported only for a single-board instance whose board firmware version flags pump motor power
 * data.
 */
using System;
using System.Xml.Linq;
using hCommunicationProtocol.TELREVEX;
using System.Linq;
using syriRo.Dispenser;

namespace syriRo.Protocol
{
    /// <summary>
    /// Dispense-mode table. Its device read copies bytes into the existing array and its XML load
    /// overlays the file onto the current values, so the array length stays fixed.
    /// </summary>
    public class TELREVEXWritePumpsMotorPowerInDispenseModeArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
		/// <summary>
		/// Set by Initialize, called from the constructor, to SAETNOfBytes entries. The setter's
		/// SequenceEqual and the element-wise read both rely on it being non-null.
		/// </summary>
		private byte[] _Values = null;

		public byte[] Values
		{
			get
			{
				// With children, the result is a new array built from each child's bytes in child
				// order; for example, three boards give 72 bytes, with board 1 at 24..47. A null
				// slot adds 24 zero bytes. Changing elements of the returned copy does not reach
				// the children.
				if (HasChilds)
				{
                    var lMyValues = new System.Collections.Generic.List<byte>();
                    foreach (TELREVEXWritePumpsMotorPowerInDispenseModeArgs _Child in Childs)
                    {
                        if (_Child != null)
						{
							lMyValues.AddRange(_Child.Values);
						}
						else
						{
							lMyValues.AddRange(new byte[SAETNOfBytes]);
						}
					}
					return lMyValues.ToArray();
				}
				return _Values;
			}
			set
			{
				// Equal content is ignored, so no change notification is raised. A null value
				// makes SequenceEqual throw ArgumentNullException.
				if (!_Values.SequenceEqual(value))
				{
					_Values = value;
					// Only a sole child receives the new array here. With several children, only
					// this instance's own array changes, and FromXElement splits the data for them
					// beforehand.
					if (HasChilds)
					{
						if (Childs.Count == 1)
						{
							((TELREVEXWritePumpsMotorPowerInDispenseModeArgs)Childs[0]).Values = value;
						}
					}
					OnPropertyChanged("Values");
				}
			}
		}

		public TELREVEXWritePumpsMotorPowerInDispenseModeArgs()
		{
			Initialize();
		}
		
		public TELREVEXWritePumpsMotorPowerInDispenseModeArgs(hTELREVEXBoardCmdDrv pRefreshDrv):this()
		{
			RefreshDrv = pRefreshDrv;
		}

		public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
		{
			bool lRes = false;
			try
			{
				// Copies element by element into the existing array, so the length stays
				// SAETNOfBytes and no change notification is raised. A received array shorter than
				// 24 bytes throws after a partial copy, which is logged and returned as false.
				for (int i = 0; i < _Values.Length; i++)
				{
					_Values[i] = pTELREVEXResult.ByteArray[i];
				}
				lRes = true;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				lRes = false;
            }
            return lRes;
		}

		public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				// Hands over this instance's own array itself, not the child-joined Values and not
				// a copy, so later edits to its elements change what the write args hold.
				pArgs.ByteArray = _Values;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
                throw;
			}
		}

		public void Initialize()
		{
			try
			{
				// Names the XML file used to save and load this table. Every byte starts at 0x30
				// until a device read or an XML load overwrites it.
				FileName = "PumpsMotorPowerInDispenseMode.xml";
				_Values = new byte[SAETNOfBytes];
				for (int i = 0; i < _Values.Length; i++)
				{
					_Values[i] = 0x30;
				}            
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
                throw;
			}

		}

		public override bool FromXElement(XElement pArgs)
		{
			bool lRes = false;
			try
			{
				var lMyElement = pArgs;
				// Accepts either the area's own element or a parent that contains it. When neither
				// holds it, Element returns null and the next statement throws, giving false.
				if (!pArgs.Name.LocalName.Equals(ClassName))
				{
					lMyElement = pArgs.Element(ClassName);
				}

				// Each byte element's text is parsed as a decimal byte, matching what ToXElement
				// writes. A non-numeric value or one outside 0..255 throws and gives false.
				var lValues = lMyElement.Element("Values").Elements("byte").Select((Bytes) =>
				{
					return Byte.Parse(Bytes.Value);
				}).ToArray();
				// Writes into a copy of Values, hands each child its part and then assigns the copy
				// through the setter. More than 24 parsed bytes on a single board
				// throws and returns false.
				var lNewValues = Values.ToArray();
				// With a file of 10 bytes on a single board, entries 0..9 are replaced and entries
				// 10..23 keep their previous values.
				for (int i = 0; i < lValues.Length; i++)
				{
					lNewValues[i] = lValues[i];
				}
				if (HasChilds)
				{
					for (int c = 0; c < Childs.Count; c++)
					{
						var lChild = Childs[c] as TELREVEXWritePumpsMotorPowerInDispenseModeArgs;
						if (lChild != null)
						{
							// Child c takes bytes c*24 through c*24+23 of the merged copy; for
							// example, child 1 gets 24..47. Because the copy came from the joined
							// child arrays, each slice is full length.
							lChild.Values = lNewValues.Skip(c * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
						}
					}
				}
				// Stored last so the parent's own array matches its children. With one child, the
				// setter forwards again but finds equal content and changes nothing.
				Values = lNewValues;
				lRes = true;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				lRes = false;
			}
			return lRes;
		}

		public override XElement ToXElement()
		{
			XElement lRes = null;
			try
			{
			    // Serializes through the Values getter, so a parent writes the joined bytes of all
			    // its children. Each byte becomes a byte element holding its decimal value.
			    lRes = new XElement(ClassName, new XElement("Values", Values.Select((byte y) => { return new XElement("byte", y); })));
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				lRes = null;
			}
			return lRes;
		}



        public override bool IsAvailableOnThisBoard
        {
            get
            {
                bool lRes = false;
                try
                {
                    // A parent with children is never reported as available. Only a board-level
                    // instance whose BoardIndex falls inside the driver's board list is checked
                    // against that board's version flag.
                    if (!HasChilds && BoardIndex >= 0)
                    {
                        if (RefreshDrv?.SPDrv != null)
                        {
                            if (BoardIndex < RefreshDrv.SPDrv.Count)
                            {
                                var lVersion = RefreshDrv.SPDrv[BoardIndex].Version;
                                if (lVersion != null)
                                {
                                    lRes = lVersion.HasPumpsMotorPowerData;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    lRes = false;
                }
                return lRes;
            }
        }
		/// <summary>
		/// This table spans 1397 to 1420, so it ends exactly where the boost table at 1421 begins.
		/// </summary>
		public override int TELREVEXAddress { get { return 1397; } }
		public override int SAETNOfBytes { get { return 24; } }	

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get
            {
                // Both motor power tables report the Dispensing EEPROM section.
                return E_TelrevexSTMEEPromSections.Dispensing;
            }
        }
    }

    /// <summary>
    /// Boost-mode table. Unlike the dispense table, its read and its XML load replace the whole
    /// array through the Values setter, which raises a change notification when the content
    /// differs.
    /// </summary>
    public class TELREVEXWritePumpsMotorPowerInBoostModeArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
		private byte[] _Values = null;

		public byte[] Values
		{
			get
			{
				if (HasChilds)
				{
                    var lMyValues = new System.Collections.Generic.List<byte>();
                    foreach (TELREVEXWritePumpsMotorPowerInBoostModeArgs _Child in Childs)
                    {
                        if (_Child != null)
						{
							lMyValues.AddRange(_Child.Values);
						}
						else
						{
							lMyValues.AddRange(new byte[SAETNOfBytes]);
						}
					}
					return lMyValues.ToArray();
				}
				return _Values;
			}
			set
			{
				if (!_Values.SequenceEqual(value))
				{
					_Values = value;
					if (HasChilds)
					{
						if (Childs.Count == 1)
						{
							((TELREVEXWritePumpsMotorPowerInBoostModeArgs)Childs[0]).Values = value;
						}
					}
					OnPropertyChanged("Values");
				}
			}
		}

		public TELREVEXWritePumpsMotorPowerInBoostModeArgs()
		{
			Initialize();
		}
		
		public TELREVEXWritePumpsMotorPowerInBoostModeArgs(hTELREVEXBoardCmdDrv pRefreshDrv):this()
		{
			RefreshDrv = pRefreshDrv;
		}

		public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
		{
			bool lRes = false;
			try
			{
				// Going through the setter means the stored array is the received one and its
				// length follows the read. A null array throws inside SequenceEqual and gives
				// false.
				Values = pTELREVEXResult.ByteArray;
				lRes = true;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				lRes = false;
            }
            return lRes;
		}

		public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
		{
			try
			{
				pArgs.ByteArray = _Values;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
                throw;
			}
		}

		public void Initialize()
		{
			try
			{
				// Every byte starts at 0x4D until a read or an XML load replaces it. The XML file
				// name keeps this table apart from the dispense table.
				FileName = "PumpsMotorPowerInBoostMode.xml";
				_Values = new byte[SAETNOfBytes];
				for (int i = 0; i < _Values.Length; i++)
				{
					_Values[i] = 0x4D;
				}            
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
                throw;
			}

		}

		public override bool FromXElement(XElement pArgs)
		{
			bool lRes = false;
			try
			{
				var lMyElement = pArgs;
				if (!pArgs.Name.LocalName.Equals(ClassName))
				{
					lMyElement = pArgs.Element(ClassName);
				}

				// Replaces the whole array, so its length follows the file rather than staying at
				// SAETNOfBytes; each child first gets its own part.
				var lValues = lMyElement.Element("Values").Elements("byte").Select((Bytes) =>
				{
					return Byte.Parse(Bytes.Value);
				}).ToArray();
				if (HasChilds)
				{
					for (int c = 0; c < Childs.Count; c++)
					{
						var lChild = Childs[c] as TELREVEXWritePumpsMotorPowerInBoostModeArgs;
						if (lChild != null)
						{
							// Child c takes the slice starting at c*24 of the parsed bytes. A file
							// shorter than the number of children times 24 leaves later children
							// with short or empty arrays.
							lChild.Values = lValues.Skip(c * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
						}
					}
				}
				this.Values = lValues;
				lRes = true;
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				lRes = false;
			}
			return lRes;
		}

		public override XElement ToXElement()
		{
			XElement lRes = null;
			try
			{
			    lRes = new XElement(ClassName, new XElement("Values", Values.Select((byte y) => { return new XElement("byte", y); })));
			}
			catch (Exception ex)
			{
				_Log.Error("Runtime error", ex);
				lRes = null;
			}
			return lRes;
		}



        public override bool IsAvailableOnThisBoard
        {
            get
            {
                bool lRes = false;
                try
                {
                    if (!HasChilds && BoardIndex >= 0)
                    {
                        if (RefreshDrv?.SPDrv != null)
                        {
                            if (BoardIndex < RefreshDrv.SPDrv.Count)
                            {
                                var lVersion = RefreshDrv.SPDrv[BoardIndex].Version;
                                if (lVersion != null)
                                {
                                    lRes = lVersion.HasPumpsMotorPowerData;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    lRes = false;
                }
                return lRes;
            }
        }
		/// <summary>
		/// 1421 is 1397 plus 24, directly after the dispense table.
		/// </summary>
		public override int TELREVEXAddress { get { return 1421; } }
		public override int SAETNOfBytes { get { return 24; } }	

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get
            {
                return E_TelrevexSTMEEPromSections.Dispensing;
            }
        }
    }
    /// <summary>
    /// These result types reuse their write-argument base unchanged, so reading uses the same
    /// address, size and XML format as the matching write.
    /// </summary>
    public class TELREVEXGetIOControlWordResult : TELREVEXWriteIOControlWordArgs
    {
    }
    public class TELREVEXGetIOActiveLevelConfigurationResult : TELREVEXWriteIOActiveLevelConfigurationArgs
    {
    }
    public class TELREVEXWriteAutomaticAgitationConfigurationResult : TELREVEXWriteAutomaticAgitationConfigurationArgs
    {
    }
    public class TELREVEXGetStdAgitationConfigurationResult : TELREVEXWriteStdAgitationConfigurationArgs
    {
    }
    public class TELREVEXGetOptionalBoardAgitationConfigurationResult : TELREVEXWriteOptionalBoardAgitationConfigurationArgs
    {
    }
    public class TELREVEXGetWaitingTimeBetweenAgitationsResult : TELREVEXWriteWaitingTimeBetweenAgitationsArgs
    {
    }
    public class TELREVEXGetExtOutConfigurationResult : TELREVEXWriteExtOutConfigurationArgs
    {
    }
    public class TELREVEXGetExtOutPumpAssociationResult : TELREVEXWriteExtOutPumpAssociationArgs
    {
    }
    public class TELREVEXGetCapTimeOutResult : TELREVEXWriteCapTimeOutArgs
    {
    }
    public class TELREVEXGetElevatorTimeOutResult : TELREVEXWriteElevatorTimeOutArgs
    {
    }
    public class TELREVEXGetElevatorTimeOutFromEncoderStepsResult : TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs
    {
    }
    public class TELREVEXGetElevatorCsecDelayAfterCanSensorDetectedResult : TELREVEXWriteElevatorCsecDelayAfterCanSensorArgs
    {
    }
    public class TELREVEXGetElevatorStepsDelayAfterCanSensorDetectedResult : TELREVEXWriteElevatorStepsDelayAfterCanSensorDetectedArgs
    {
    }
    public class TELREVEXGetMaxElevatorHeightResult : TELREVEXWriteMaxElevatorHeightArgs
    {
    }
    public class TELREVEXGetFeaturesControlWordResult : TELREVEXWriteFeaturesControlWordArgs
    {
    }
    public class TELREVEXGetStartStopSpeedAccelerationResult : TELREVEXWriteStartStopSpeedAccelerationArgs
    {
    }
    /// <summary>
    /// Unlike its neighbours, adds constructors so a pump configuration result can be built with or
    /// without a circuit count, which is passed on to the base class.
    /// </summary>
    public class TELREVEXGetPumpConfigurationResult : TELREVEXWritePumpsConfigurationArgs
    {
        public TELREVEXGetPumpConfigurationResult()
        {
        }

        public TELREVEXGetPumpConfigurationResult(int pNumberOfCircuits) : base(pNumberOfCircuits)
        {
        }
    }
    public class TELREVEXGetAnaloginInputThresholdsResult : TELREVEXWriteAnaloginInputThresholdsArgs
    {
    }
    public class TELREVEXGetMaxSimultaneousCircuitsNumberResult : TELREVEXWriteMaxSimultaneousCircuitsNumberArgs
    {
    }
    public class TELREVEXGetManualCommandsTimeOutHBManagementResult : TELREVEXWriteManualCommandsTimeOutHBManagementArgs
    {
    }
    public class TELREVEXGetTimeoutLockedPumpResult : TELREVEXWriteTimeoutBlockedPumpArgs
    {
    }
    public class TELREVEXGetMinimumTimeLevelStatusResult : TELREVEXWriteMinimumTimeLevelStatusArgs
    {
    }
    public class TELREVEXGetElevatorCsecDelayAfterPuncherSensorDetectedResult : TELREVEXWriteElevatorCsecDelayAfterPuncherSensorDetectedArgs
    {
    }
    public class TELREVEXGetElevatorStepsDelayAfterPuncherSensorDetectedResult : TELREVEXWriteElevatorStepsDelayAfterPuncherSensorDetectedArgs
    {
    }
    public class TELREVEXGetAnalogicInputMaxAvailableIncrementResult : TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs
    {
    }
    public class TELREVEXGetEthernetConnectionSettingsResult : TELREVEXWriteEthernetConnectionSettingsArgs
    {
    }
}
