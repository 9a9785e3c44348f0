/*
 * Adds read-result and write-argument classes that reuse existing areas in the opposite direction,
 * a reset command, and an aggregate general status area. The reset command builds a fixed 10-byte
 * write to address 744. The aggregate owns six status sub-areas and sizes itself as the sum of
 * their sizes. On a read, it slices one received block starting at address 453 into each sub-area
 * by its address offset. Driver, dispenser and per-board children are pushed from the aggregate
 * down to the sub-areas, so each board's aggregate child shares the matching per-board sub-area
 * children.
 */
using System;
using hCommunicationProtocol.TELREVEX;
using System.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// The working-mode power result reuses the dispense-mode table, so it reads address 1397.
    /// </summary>
    public class TELREVEXGetPumpsMotorPowerInWorkingModeResult : TELREVEXWritePumpsMotorPowerInDispenseModeArgs
    {
    }
    public class TELREVEXGetPumpsMotorPowerInBoostModeResult : TELREVEXWritePumpsMotorPowerInBoostModeArgs
    {
    }


    /// <summary>
    /// Write-only command with a fixed payload. It keeps no stored value and rebuilds the array on
    /// each call.
    /// </summary>
    public class TELREVEXResetFreeRunningCounterAndAnalogicValues : TELREVEXBaseReadableWriteableArea
    {
        public override TelrevexSTMWriteAreaArgs ToTELREVEXWriteAreaArgs()
        {
            try
            {
                // The switch yields 0x7F at indexes 0 and 1 and zero everywhere else, which gives
                // 7F 7F followed by eight 00 bytes for the 10-byte size.
                byte[] lMyArray = new byte[SAETNOfBytes];
                for (int i = 0; i < SAETNOfBytes; i++)
                {
                    switch (i)
                    {
                        case 0:
                            {
                                lMyArray[i] = 0x7F;
                                break;
                            }
                        case 1:
                            {
                                lMyArray[i] = 0x7F;
                                break;
                            }
                        default:
                            {
                                lMyArray[i] = 0x00;
                                break;
                            }
                    }
                }
                // Address, length and payload travel together, so the write covers exactly bytes
                // 744 through 753.
                return new TelrevexSTMWriteAreaArgs(TELREVEXAddress, SAETNOfBytes, lMyArray);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public override int TELREVEXAddress { get { return 744; } }
        public override int SAETNOfBytes { get { return 10; } }
    }
    /// <summary>
    /// These write-argument types add nothing to a read result for a counter or analog input value,
    /// so writing uses the read area's address and layout.
    /// </summary>
    public class TELREVEXWriteFreeRunningCounterArgs : TELREVEXGetFreeRunningCounterResult
    {
    }

    public class TELREVEXWriteAnalogicInputMinimumDetectedValueArgs : TELREVEXGetAnalogicInputMinimumDetectedValueResult
    {
    }

    public class TELREVEXWriteAnalogicInputMaximumDetectedValueArgs : TELREVEXGetAnalogicInputMaximumDetectedValueResult
    {
    }

    public class TELREVEXWriteAnalogicInputValueUnderMinimumThresholdDurationArgs : TELREVEXGetAnalogicInputValueUnderMinimumThresholdDurationResult
    {
    }

    public class TELREVEXWriteAnalogicInputValueAboveMaximumThresholdDurationArgs : TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult
    {
    }


    /// <summary>
    /// Gestione dello status generale
    /// </summary>
    public class TELREVEXGetAllGeneralStatusResult : TELREVEXBaseRefreshableArea<TELREVEXGetAllGeneralStatusResult>, IAutomaticRefreshSupported
    {
        /// <summary>
        /// Total bytes of the combined read, fixed in the constructor from the six sub-areas and
        /// returned by SAETNOfBytes.
        /// </summary>
        private int _SAETNOfBytes = 0;
        /// <summary>
        /// Sub-areas that receive the sliced data. In child instances, PrepareChilds replaces them
        /// with the parent sub-areas' per-board children.
        /// </summary>
        private TELREVEXGetLogicalStatusResult _LogicalStatus = new TELREVEXGetLogicalStatusResult();
        private TELREVEXGetPhysicalInputStatusResult _PhysicalInput = new TELREVEXGetPhysicalInputStatusResult();
        private TELREVEXGetPhysicalOutputStatusResult _PhysicalOutput = new TELREVEXGetPhysicalOutputStatusResult();
        private TELREVEXGetWorkingPumpsResult _WorkingPumps = new TELREVEXGetWorkingPumpsResult();
        private TELREVEXGetAlarmsStatusResult _Alarms = new TELREVEXGetAlarmsStatusResult();
        private TELREVEXGetCurrentDispensingCompResult _CurrentDispensingComponent = new TELREVEXGetCurrentDispensingCompResult();

        public TELREVEXGetAllGeneralStatusResult()
            : base()
        {
            // Summed once here, so the combined size does not follow any later size change of a
            // sub-area.
            _SAETNOfBytes = _LogicalStatus.SAETNOfBytes +
                            _PhysicalInput.SAETNOfBytes +
                            _PhysicalOutput.SAETNOfBytes +
                            _WorkingPumps.SAETNOfBytes +
                            _Alarms.SAETNOfBytes +
                            _CurrentDispensingComponent.SAETNOfBytes;
        }

        public TELREVEXGetAllGeneralStatusResult(hTELREVEXBoardCmdDrv pRefreshDrv) : this()
        {
            // Goes through the overriding setter, so the driver also reaches all six sub-areas.
            this.RefreshDrv = pRefreshDrv;
        }

        public TELREVEXGetAllGeneralStatusResult(syriRo.Dispenser.SAETPCPRev1Dispenser pParentDispenser) : this()
        {
            // Goes through the overriding setter, so the dispenser also reaches all six sub-areas.
            this.ParentDispenser = pParentDispenser;
        }

        public override hTELREVEXBoardCmdDrv RefreshDrv
        {
            get
            {
                return base.RefreshDrv;
            }
            set
            {
                // Each sub-area gets the same driver as the aggregate, so refreshing a sub-area on
                // its own uses it too.
                base.RefreshDrv = value;
                _LogicalStatus.RefreshDrv = value;
                _PhysicalInput.RefreshDrv = value;
                _PhysicalOutput.RefreshDrv = value;
                _WorkingPumps.RefreshDrv = value;
                _Alarms.RefreshDrv = value;
                _CurrentDispensingComponent.RefreshDrv = value;
            }
        }

        public override syriRo.Dispenser.SAETPCPRev1Dispenser ParentDispenser
        {
            get
            {
                return base.ParentDispenser;
            }
            set
            {
                base.ParentDispenser = value;
                _LogicalStatus.ParentDispenser = value;
                _PhysicalInput.ParentDispenser = value;
                _PhysicalOutput.ParentDispenser = value;
                _WorkingPumps.ParentDispenser = value;
                _Alarms.ParentDispenser = value;
                _CurrentDispensingComponent.ParentDispenser = value;
            }
        }

        public override void PrepareChilds(int pCount)
        {
            try
            {
                // Does nothing when the child count already matches. Otherwise every sub-area is
                // prepared first, because the new children below take board i's child from each
                // sub-area's Childs.
                if (_Childs == null || _Childs.Count != pCount)
                {
                    _LogicalStatus.PrepareChilds(pCount);
                    _PhysicalInput.PrepareChilds(pCount);
                    _PhysicalOutput.PrepareChilds(pCount);
                    _WorkingPumps.PrepareChilds(pCount);
                    _Alarms.PrepareChilds(pCount);
                    _CurrentDispensingComponent.PrepareChilds(pCount);

                    if (_Childs == null)
                    {
                        _Childs = new System.Collections.ObjectModel.ObservableCollection<ISAETCmdResult>();
                    }

                    // Removes from the end until pCount remain: each RemoveAt(pCount) shortens the
                    // list by one as i falls.
                    for (int i = _Childs.Count; i > pCount; i--)
                    {
                        _Childs.RemoveAt(pCount);
                    }
                    // Existing children below pCount are kept unchanged, and only missing indexes
                    // are appended. Object initializers run in order, so RefreshDrv and
                    // ParentDispenser first reach the new child's own constructor-made sub-areas,
                    // which are then replaced by child i of each parent sub-area.
                    for (int i = 0; i < pCount; i++)
                    {
                        if (i >= _Childs.Count)
                        {
                            _Childs.Add(new TELREVEXGetAllGeneralStatusResult()
                            {
                                BoardIndex = i,
                                RefreshDrv = RefreshDrv,
                                ParentDispenser = ParentDispenser,
                                _LogicalStatus = (TELREVEXGetLogicalStatusResult)_LogicalStatus.Childs[i],
                                _PhysicalInput = (TELREVEXGetPhysicalInputStatusResult)_PhysicalInput.Childs[i],
                                _PhysicalOutput = (TELREVEXGetPhysicalOutputStatusResult)_PhysicalOutput.Childs[i],
                                _WorkingPumps = (TELREVEXGetWorkingPumpsResult)_WorkingPumps.Childs[i],
                                _Alarms = (TELREVEXGetAlarmsStatusResult)_Alarms.Childs[i],
                                _CurrentDispensingComponent = (TELREVEXGetCurrentDispensingCompResult)_CurrentDispensingComponent.Childs[i]
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Expose the sub-areas so that callers read decoded status after
        /// FromTELREVEXReadAreaResult has filled them.
        /// </summary>
        public TELREVEXGetLogicalStatusResult LogicalStatus { get { return _LogicalStatus; } }
        public TELREVEXGetPhysicalInputStatusResult PhysicalInput { get { return _PhysicalInput; } }
        public TELREVEXGetPhysicalOutputStatusResult PhysicalOutput { get { return _PhysicalOutput; } }
        public TELREVEXGetWorkingPumpsResult WorkingPumps { get { return _WorkingPumps; } }
        public TELREVEXGetAlarmsStatusResult Alarms { get { return _Alarms; } }
        public TELREVEXGetCurrentDispensingCompResult CurrentDispensingComponent { get { return _CurrentDispensingComponent; } }

        public override bool FromTELREVEXReadAreaResult(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool lRes = false;
            try
            {
                // The error code is stored before CmdExecuted is read. When CmdExecuted is false,
                // no sub-area is touched and false is returned.
                this.ErrorCode = pTELREVEXResult.ErrorCode;
                if (CmdExecuted)
                {
                    // Each sub-area gets its own result with its address and size and the block's
                    // error code; its slice is filled in below.
                    System.Collections.Generic.Dictionary<ISAETReadableArea, TelrevexSTMReadAreaResult> _DictResultToEvaluate = new System.Collections.Generic.Dictionary<ISAETReadableArea, TelrevexSTMReadAreaResult>();
                    _DictResultToEvaluate.Add(_LogicalStatus, new TelrevexSTMReadAreaResult(_LogicalStatus.TELREVEXAddress, _LogicalStatus.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    _DictResultToEvaluate.Add(_PhysicalInput, new TelrevexSTMReadAreaResult(_PhysicalInput.TELREVEXAddress, _PhysicalInput.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    _DictResultToEvaluate.Add(_PhysicalOutput, new TelrevexSTMReadAreaResult(_PhysicalOutput.TELREVEXAddress, _PhysicalOutput.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    _DictResultToEvaluate.Add(_WorkingPumps, new TelrevexSTMReadAreaResult(_WorkingPumps.TELREVEXAddress, _WorkingPumps.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    _DictResultToEvaluate.Add(_Alarms, new TelrevexSTMReadAreaResult(_Alarms.TELREVEXAddress, _Alarms.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    _DictResultToEvaluate.Add(_CurrentDispensingComponent, new TelrevexSTMReadAreaResult(_CurrentDispensingComponent.TELREVEXAddress, _CurrentDispensingComponent.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });

                    // Starts true and can only drop to false, so one failing sub-area marks the
                    // whole read as failed while the others are still parsed.
                    lRes = true;

                    foreach (var mResult in _DictResultToEvaluate)
                    {
                        if (_DictResultToEvaluate.ToList().IndexOf(mResult) == 0)
                        {
                            var lCmdResult = mResult.Key;
                            // 453 equals this area's own address, so the offset is the sub-area's
                            // position in the received block; a sub-area at 460 with 5 bytes takes
                            // received bytes 7 through 11. A slice that runs past the end of the
                            // block throws, and the exception is logged and rethrown.
                            var lTELREVEXOffset = lCmdResult.TELREVEXAddress - 453;
                            byte[] lByteArray = new byte[lCmdResult.SAETNOfBytes];
                            for (int i = lTELREVEXOffset; i < (lTELREVEXOffset + lCmdResult.SAETNOfBytes); i++)
                            {
                                lByteArray[i - lTELREVEXOffset] = pTELREVEXResult.ByteArray[i];
                            }
                            mResult.Value.ByteArray = lByteArray;
                            if (!lCmdResult.FromTELREVEXReadAreaResult(mResult.Value))
                            {
                                lRes = false;
                            }
                        }
                        else
                        {
                            var lCmdResult = mResult.Key;
                            var lTELREVEXOffset = lCmdResult.TELREVEXAddress - 453;
                            byte[] lByteArray = new byte[lCmdResult.SAETNOfBytes];
                            for (int i = lTELREVEXOffset; i < (lTELREVEXOffset + lCmdResult.SAETNOfBytes); i++)
                            {
                                lByteArray[i - lTELREVEXOffset] = pTELREVEXResult.ByteArray[i];
                            }
                            mResult.Value.ByteArray = lByteArray;
                            if (!lCmdResult.FromTELREVEXReadAreaResult(mResult.Value))
                            {
                                lRes = false;
                            }
                        }
                    }
                    // LastSync moves only when every sub-area parsed successfully.
                    if (lRes)
                    {
                        LastSync = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
            return lRes;
        }

        public override int TELREVEXAddress { get { return 453; } }
        /// <summary>
        /// Returns the constructor-computed sum, so the six sub-areas are read as one block
        /// starting at 453.
        /// </summary>
        public override int SAETNOfBytes { get { return _SAETNOfBytes; } }

    }
}
