/*
 * Reads one block of board status memory and splits it into eleven separate status results, such
 * as elevator position, detected optionals, current absorption, free status bytes, the analogic
 * input readings and thresholds, the free running counter and over-current motors. The constructor
 * adds up the sub-results' lengths, and TELREVEXAddress takes the elevator position's address, so
 * together they describe a single read that starts at that item. FromTELREVEXReadAreaResult cuts
 * the returned bytes into per-item slices by address offset and lets each sub-result parse its own
 * slice. PrepareChilds builds one composite per board index, wired to the sub-results' own
 * per-board children.
 */
using hCommunicationProtocol;
using hCommunicationProtocol.TELREVEX;
using velveVex;
using syriRo.Dispenser;
using hTELREVEXConnectionHelper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Acts both as a refreshable area in its own right and as a container, because it keeps its
    /// own sub-result objects and forwards the driver, the dispenser and the parsing work to them.
    /// </summary>
    public class TELREVEXGetAllMiscellaneousStatusResult : TELREVEXBaseRefreshableArea<TELREVEXGetAllMiscellaneousStatusResult>, IAutomaticRefreshSupported, ISAETReadableArea
    {
        #region Private Class Members

        /// <summary>
        /// Cached sum of the eleven sub-result lengths, filled once in the parameterless
        /// constructor; SAETNOfBytes returns it.
        /// </summary>
        private int _SAETNOfBytes;
        /// <summary>
        /// The sub-results are created by field initializers, which run before any constructor
        /// body, so the constructor can read their SAETNOfBytes right away. PrepareChilds may
        /// replace them in child instances.
        /// </summary>
        private TELREVEXGetCurrentElevatorPositionResult _ElevatorPosition = new TELREVEXGetCurrentElevatorPositionResult();
        private TELREVEXGetDetectedOptionalsResult _DetectedOptionals = new TELREVEXGetDetectedOptionalsResult();
        private TELREVEXGetCurrentAbsorptionResult _CurrentAbsorption = new TELREVEXGetCurrentAbsorptionResult();
        private TELREVEXGetFreeStatusBytesResult _FreeBytes = new TELREVEXGetFreeStatusBytesResult();
        private TELREVEXGetCurrentAnalogicInputValueResult _AnalogicInputValue = new TELREVEXGetCurrentAnalogicInputValueResult();
        private TELREVEXGetAnalogicInputMinimumDetectedValueResult _MinAnalogicInputValueDetected = new TELREVEXGetAnalogicInputMinimumDetectedValueResult();
        private TELREVEXGetAnalogicInputMaximumDetectedValueResult _MaxAnalogicInputValueDetected = new TELREVEXGetAnalogicInputMaximumDetectedValueResult();
        private TELREVEXGetAnalogicInputValueUnderMinimumThresholdDurationResult _AnInputUnderMinThDuration = new TELREVEXGetAnalogicInputValueUnderMinimumThresholdDurationResult();
        private TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult _AnInputAboveMaxThDuration = new TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult();
        private TELREVEXGetFreeRunningCounterResult _FreeRunningCounter = new TELREVEXGetFreeRunningCounterResult();
        private TELREVEXGetInOverCurrentMotorsResult _InOverCurrentMotors = new TELREVEXGetInOverCurrentMotorsResult();

        #endregion

        #region Constructors

        /// <summary>
        /// Every other constructor chains here, so the total length is known before a driver or
        /// dispenser is assigned.
        /// </summary>
        public TELREVEXGetAllMiscellaneousStatusResult()
            : base()
        {
            // All eleven items count toward the read length. For example, if each item were 2
            // bytes long, one read would ask for 22 bytes starting at the elevator position
            // address.
            _SAETNOfBytes = _ElevatorPosition.SAETNOfBytes + 
                            _DetectedOptionals.SAETNOfBytes +
                            _FreeBytes.SAETNOfBytes +
                            _CurrentAbsorption.SAETNOfBytes +
                            _AnalogicInputValue.SAETNOfBytes +
                            _MinAnalogicInputValueDetected.SAETNOfBytes +
                            _MaxAnalogicInputValueDetected.SAETNOfBytes +
                            _AnInputUnderMinThDuration.SAETNOfBytes +
                            _AnInputAboveMaxThDuration.SAETNOfBytes +
                            _FreeRunningCounter.SAETNOfBytes +
                            _InOverCurrentMotors.SAETNOfBytes;
        }

        /// <summary>
        /// Runs this() first, then goes through the RefreshDrv setter so the driver also reaches
        /// the sub-results.
        /// </summary>
        public TELREVEXGetAllMiscellaneousStatusResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// Same pattern as the driver constructor, but the dispenser is passed on through the
        /// ParentDispenser setter.
        /// </summary>
        public TELREVEXGetAllMiscellaneousStatusResult(SAETPCPRev1Dispenser pParentDispenser)
            : this()
        {
            ParentDispenser = pParentDispenser;
        }

        #endregion

        #region Public Class Properties

        public override hTELREVEXBoardCmdDrv RefreshDrv
        {
            get
            {
                return base.RefreshDrv;
            }

            set
            {
                // The base value is stored first, so the getter returns what was just set; the
                // following lines copy the same driver onto the sub-results listed here.
                base.RefreshDrv = value;
                _ElevatorPosition.RefreshDrv = value;
                _DetectedOptionals.RefreshDrv = value;
                _FreeBytes.RefreshDrv = value;
                _AnalogicInputValue.RefreshDrv = value;
                _MinAnalogicInputValueDetected.RefreshDrv = value;
                _MaxAnalogicInputValueDetected.RefreshDrv = value;
                _AnInputUnderMinThDuration.RefreshDrv = value;
                _AnInputAboveMaxThDuration.RefreshDrv = value;
                _FreeRunningCounter.RefreshDrv = value;
                _InOverCurrentMotors.RefreshDrv = value;
            }
        }

        public override SAETPCPRev1Dispenser ParentDispenser
        {
            get
            {
                return base.ParentDispenser;
            }

            set
            {
                // Stores the dispenser on the base and then copies it onto the sub-results listed
                // below, in the same order as the RefreshDrv setter.
                base.ParentDispenser = value;
                _ElevatorPosition.ParentDispenser = value;
                _DetectedOptionals.ParentDispenser = value;
                _FreeBytes.ParentDispenser = value;
                _AnalogicInputValue.ParentDispenser = value;
                _MinAnalogicInputValueDetected.ParentDispenser = value;
                _MaxAnalogicInputValueDetected.ParentDispenser = value;
                _AnInputUnderMinThDuration.ParentDispenser = value;
                _AnInputAboveMaxThDuration.ParentDispenser = value;
                _FreeRunningCounter.ParentDispenser = value;
                _InOverCurrentMotors.ParentDispenser = value;
            }
        }

        /// <summary>
        /// Sizes the per-board children to pCount. Nothing happens when a list of that exact length
        /// already exists; otherwise the list is trimmed or extended. Children that are already
        /// there are kept, and only the missing indices get new composites.
        /// </summary>
        public override void PrepareChilds(int pCount)
        {
            try
            {
                // The sub-results are prepared before any composite child is built, because each
                // new child reads Childs[i] from every sub-result, and that index must already
                // exist.
                if ((_Childs == null) || (!_Childs.Count.Equals(pCount)))
                {
                    _ElevatorPosition.PrepareChilds(pCount);
                    _DetectedOptionals.PrepareChilds(pCount);
                    _CurrentAbsorption.PrepareChilds(pCount);
                    _FreeBytes.PrepareChilds(pCount);
                    _AnalogicInputValue.PrepareChilds(pCount);
                    _MinAnalogicInputValueDetected.PrepareChilds(pCount);
                    _MaxAnalogicInputValueDetected.PrepareChilds(pCount);
                    _AnInputUnderMinThDuration.PrepareChilds(pCount);
                    _AnInputAboveMaxThDuration.PrepareChilds(pCount);
                    _FreeRunningCounter.PrepareChilds(pCount);
                    _InOverCurrentMotors.PrepareChilds(pCount);

                    if (_Childs == null)
                    {
                        _Childs = new ObservableCollection<ISAETCmdResult>();
                    }

                    // Removing at index pCount again and again drops the tail. For example, with 5
                    // children and pCount 3, index 3 is removed twice, which leaves indices 0 to
                    // 2.
                    while (_Childs.Count > pCount)
                    {
                        _Childs.RemoveAt(pCount);
                    }
                    for (int i = 0; i < pCount; i++)
                    {
                        // Only indices past the current count get a new child. After the trim
                        // above, the loop fills the gap from Count up to pCount - 1.
                        if (i >= _Childs.Count)
                        {
                            // The new composite's private fields are pointed at the sub-results'
                            // own children at the same index, so the composite child and each
                            // item's child list share the same objects for board i. The fields can
                            // be set in the initializer because the code is inside the same class.
                            _Childs.Add(new TELREVEXGetAllMiscellaneousStatusResult
                            {
                                BoardIndex = i,
                                RefreshDrv = RefreshDrv,
                                ParentDispenser = ParentDispenser,
                                _ElevatorPosition = (TELREVEXGetCurrentElevatorPositionResult)_ElevatorPosition.Childs[i],
                                _DetectedOptionals = (TELREVEXGetDetectedOptionalsResult)_DetectedOptionals.Childs[i],
                                _CurrentAbsorption = (TELREVEXGetCurrentAbsorptionResult)_CurrentAbsorption.Childs[i],
                                _FreeBytes = (TELREVEXGetFreeStatusBytesResult)_FreeBytes.Childs[i],
                                _AnalogicInputValue = (TELREVEXGetCurrentAnalogicInputValueResult)_AnalogicInputValue.Childs[i],
                                _MinAnalogicInputValueDetected = (TELREVEXGetAnalogicInputMinimumDetectedValueResult)_MinAnalogicInputValueDetected.Childs[i],
                                _MaxAnalogicInputValueDetected = (TELREVEXGetAnalogicInputMaximumDetectedValueResult)_MaxAnalogicInputValueDetected.Childs[i],
                                _AnInputUnderMinThDuration = (TELREVEXGetAnalogicInputValueUnderMinimumThresholdDurationResult)_AnInputUnderMinThDuration.Childs[i],
                                _AnInputAboveMaxThDuration = (TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult)_AnInputAboveMaxThDuration.Childs[i],
                                _FreeRunningCounter = (TELREVEXGetFreeRunningCounterResult)_FreeRunningCounter.Childs[i],
                                _InOverCurrentMotors = (TELREVEXGetInOverCurrentMotorsResult)_InOverCurrentMotors.Childs[i]
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown unchanged, so callers still see the
                // failure.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// These getters return the live sub-result objects, not copies. After a successful
        /// FromTELREVEXReadAreaResult, callers read the parsed values straight from them.
        /// </summary>
        public TELREVEXGetCurrentElevatorPositionResult ElevatorPosition
        {
            get
            {
                return _ElevatorPosition;
            }
        }

        public TELREVEXGetDetectedOptionalsResult DetectedOptionals
        {
            get
            {
                return _DetectedOptionals;
            }
        }

        public TELREVEXGetCurrentAbsorptionResult CurrentAbsorption
        {
            get
            {
                return _CurrentAbsorption;
            }
        }

        public TELREVEXGetFreeStatusBytesResult FreeBytes
        {
            get
            {
                return _FreeBytes;
            }
        }

        public TELREVEXGetCurrentAnalogicInputValueResult AnalogicInputValue
        {
            get
            {
                return _AnalogicInputValue;
            }
        }

        public TELREVEXGetAnalogicInputMinimumDetectedValueResult MinAnalogicInputValueDetected
        {
            get
            {
                return _MinAnalogicInputValueDetected;
            }
        }

        public TELREVEXGetAnalogicInputMaximumDetectedValueResult MaxAnalogicInputValueDetected
        {
            get
            {
                return _MaxAnalogicInputValueDetected;
            }
        }

        public TELREVEXGetAnalogicInputValueUnderMinimumThresholdDurationResult AnInputUnderMinThDuration
        {
            get
            {
                return _AnInputUnderMinThDuration;
            }
        }

        public TELREVEXGetAnalogicInputValueAboveMaximumThresholdDurationResult AnInputAboveMaxThDuration
        {
            get
            {
                return _AnInputAboveMaxThDuration;
            }
        }

        public TELREVEXGetFreeRunningCounterResult FreeRunningCounter
        {
            get
            {
                return _FreeRunningCounter;
            }
        }

        public TELREVEXGetInOverCurrentMotorsResult InOverCurrentMotors
        {
            get
            {
                return _InOverCurrentMotors;
            }
        }

        /// <summary>
        /// Returns true only when the command ran and every sub-result parsed its slice; if
        /// CmdExecuted is false, the method returns false and leaves the sub-results as they were.
        /// </summary>
        public override bool FromTELREVEXReadAreaResult(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myReturn = false;

            try
            {
                // The error code is copied before CmdExecuted is checked, and it is also handed to
                // every per-item result below, so each sub-result sees the same outcome as the
                // whole read.
                ErrorCode = pTELREVEXResult.ErrorCode;


                if (CmdExecuted)
                {
                    // Each entry pairs a sub-result with a new read result that holds its own
                    // address and length and no bytes yet; the bytes are filled in during the
                    // parallel pass.
                    Dictionary<ISAETReadableArea, TelrevexSTMReadAreaResult> itmDict = new Dictionary<ISAETReadableArea, TelrevexSTMReadAreaResult>();

                    itmDict.Add(_ElevatorPosition, new TelrevexSTMReadAreaResult(_ElevatorPosition.TELREVEXAddress, _ElevatorPosition.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_DetectedOptionals, new TelrevexSTMReadAreaResult(_DetectedOptionals.TELREVEXAddress, _DetectedOptionals.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_CurrentAbsorption, new TelrevexSTMReadAreaResult(_CurrentAbsorption.TELREVEXAddress, _CurrentAbsorption.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_FreeBytes, new TelrevexSTMReadAreaResult(_FreeBytes.TELREVEXAddress, _FreeBytes.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_AnalogicInputValue, new TelrevexSTMReadAreaResult(_AnalogicInputValue.TELREVEXAddress, _AnalogicInputValue.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_MinAnalogicInputValueDetected, new TelrevexSTMReadAreaResult(_MinAnalogicInputValueDetected.TELREVEXAddress, _MinAnalogicInputValueDetected.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_MaxAnalogicInputValueDetected, new TelrevexSTMReadAreaResult(_MaxAnalogicInputValueDetected.TELREVEXAddress, _MaxAnalogicInputValueDetected.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_AnInputUnderMinThDuration, new TelrevexSTMReadAreaResult(_AnInputUnderMinThDuration.TELREVEXAddress, _AnInputUnderMinThDuration.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_AnInputAboveMaxThDuration, new TelrevexSTMReadAreaResult(_AnInputAboveMaxThDuration.TELREVEXAddress, _AnInputAboveMaxThDuration.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_FreeRunningCounter, new TelrevexSTMReadAreaResult(_FreeRunningCounter.TELREVEXAddress, _FreeRunningCounter.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });
                    itmDict.Add(_InOverCurrentMotors, new TelrevexSTMReadAreaResult(_InOverCurrentMotors.TELREVEXAddress, _InOverCurrentMotors.SAETNOfBytes, null) { ErrorCode = pTELREVEXResult.ErrorCode });

                    // The flag starts as true and the loop below can only set it to false.
                    // Parallel writes therefore cannot turn a failure back into success, and one
                    // failing item is enough to make the result false.
                    myReturn = true;

                    // The items are sliced and parsed in parallel; Parallel.ForEach returns only
                    // after all of them have finished, so myReturn is final when it is checked
                    // afterwards.
                    System.Threading.Tasks.Parallel.ForEach(itmDict, itmReadable =>
                    {
                        // A new buffer is made for each item, so concurrent iterations never write
                        // into a shared array; they only read from pTELREVEXResult.ByteArray.
                        byte[] itmBytes = new byte[itmReadable.Key.SAETNOfBytes];
                        // Offset of this item inside the combined read, measured from the block
                        // start (the elevator position address). E.g. an item at block start + 6
                        // with 2 bytes takes ByteArray[6] and ByteArray[7]. This relies on every
                        // item's address falling inside the block read from TELREVEXAddress.
                        int itmAddress = itmReadable.Key.TELREVEXAddress - TELREVEXAddress;
                        for (int i = itmAddress; i < itmAddress + itmReadable.Key.SAETNOfBytes; i++)
                        {
                            // The index is shifted back by itmAddress, so the slice always starts
                            // at position 0 of itmBytes.
                            itmBytes[i - itmAddress] = pTELREVEXResult.ByteArray[i];
                        }
                        itmReadable.Value.ByteArray = itmBytes;
                        // Each sub-result parses its own slice by itself; a failure clears the
                        // combined flag but does not stop the remaining items.
                        if (!itmReadable.Key.FromTELREVEXReadAreaResult(itmReadable.Value))
                        {
                            myReturn = false;
                        }
                    });
                    if (myReturn)
                    {
                        // LastSync moves forward only when all items parsed, so a partly failed
                        // read leaves the previous timestamp in place.
                        LastSync = DateTime.Now;
                    }
                }
                return myReturn;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        #endregion

        #region Protected Class Overriden Properties

        /// <summary>
        /// The block starts at the elevator position. Offsets in FromTELREVEXReadAreaResult are
        /// measured from this address, which makes the elevator position item offset 0.
        /// </summary>
        public override int TELREVEXAddress
        {
            get
            {
                return _ElevatorPosition.TELREVEXAddress;
            }
        }

        /// <summary>
        /// Returns the total cached in the constructor. A read of this length starting at
        /// TELREVEXAddress covers every item only when the items lie back to back with no gaps
        /// after the elevator position.
        /// </summary>
        public override int SAETNOfBytes
        {
            get
            {
                return _SAETNOfBytes;
            }
        }


        #endregion
    }

}
