//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx: one property a string, read through the
// ResourceManager in the current Culture (SharedString.CurrentCulture sets it).
//------------------------------------------------------------------------------

namespace hSharedStringsPCL.Properties
{
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("hSharedStringsPCL.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static string Add
        {
            get { return ResourceManager.GetString("Add", Culture); }
        }

        public static string Advanced
        {
            get { return ResourceManager.GetString("Advanced", Culture); }
        }

        public static string AdvancedDataValidationDefaultErrorMessage
        {
            get { return ResourceManager.GetString("AdvancedDataValidationDefaultErrorMessage", Culture); }
        }

        public static string AdvancedDataValidationDefaultInfoMessage
        {
            get { return ResourceManager.GetString("AdvancedDataValidationDefaultInfoMessage", Culture); }
        }

        public static string AdvancedDataValidationDefaultWarnMessage
        {
            get { return ResourceManager.GetString("AdvancedDataValidationDefaultWarnMessage", Culture); }
        }

        public static string Advise
        {
            get { return ResourceManager.GetString("Advise", Culture); }
        }

        public static string AgitationGr
        {
            get { return ResourceManager.GetString("AgitationGr", Culture); }
        }

        public static string Alertlevel
        {
            get { return ResourceManager.GetString("Alertlevel", Culture); }
        }

        public static string AmountToSet
        {
            get { return ResourceManager.GetString("AmountToSet", Culture); }
        }

        public static string AnalogicInputAboveMaximumThreshold
        {
            get { return ResourceManager.GetString("AnalogicInputAboveMaximumThreshold", Culture); }
        }

        public static string AnalogicInputUnderMinimumThreshold
        {
            get { return ResourceManager.GetString("AnalogicInputUnderMinimumThreshold", Culture); }
        }

        public static string And
        {
            get { return ResourceManager.GetString("And", Culture); }
        }

        public static string ApplyDropCalibrationOfCircuitToAllOthers
        {
            get { return ResourceManager.GetString("ApplyDropCalibrationOfCircuitToAllOthers", Culture); }
        }

        public static string ApplyGravimetricCalibrationOfCircuitToAllOthers
        {
            get { return ResourceManager.GetString("ApplyGravimetricCalibrationOfCircuitToAllOthers", Culture); }
        }

        public static string ApplySuckbackDataOfCircuitToAllOthers
        {
            get { return ResourceManager.GetString("ApplySuckbackDataOfCircuitToAllOthers", Culture); }
        }

        public static string ApplyToAll
        {
            get { return ResourceManager.GetString("ApplyToAll", Culture); }
        }

        public static string ApplyVolumetricCalibrationOfCircuitToAllOthers
        {
            get { return ResourceManager.GetString("ApplyVolumetricCalibrationOfCircuitToAllOthers", Culture); }
        }

        public static string AssignedToDevice
        {
            get { return ResourceManager.GetString("AssignedToDevice", Culture); }
        }

        public static string Base
        {
            get { return ResourceManager.GetString("Base", Culture); }
        }

        public static string Board
        {
            get { return ResourceManager.GetString("Board", Culture); }
        }

        public static string Calibration
        {
            get { return ResourceManager.GetString("Calibration", Culture); }
        }

        public static string CalibrationCompleted
        {
            get { return ResourceManager.GetString("CalibrationCompleted", Culture); }
        }

        public static string CalibrationFailed
        {
            get { return ResourceManager.GetString("CalibrationFailed", Culture); }
        }

        public static string CalibrationSettings
        {
            get { return ResourceManager.GetString("CalibrationSettings", Culture); }
        }

        public static string Canister
        {
            get { return ResourceManager.GetString("Canister", Culture); }
        }

        public static string Canisters
        {
            get { return ResourceManager.GetString("Canisters", Culture); }
        }

        public static string CanistersAssociations
        {
            get { return ResourceManager.GetString("CanistersAssociations", Culture); }
        }

        public static string CanistersCircuitsChangedSaveNeeded
        {
            get { return ResourceManager.GetString("CanistersCircuitsChangedSaveNeeded", Culture); }
        }

        public static string CanistersInPurgeAlarm
        {
            get { return ResourceManager.GetString("CanistersInPurgeAlarm", Culture); }
        }

        public static string CanistersLevel
        {
            get { return ResourceManager.GetString("CanistersLevel", Culture); }
        }

        public static string CanistersSettings
        {
            get { return ResourceManager.GetString("CanistersSettings", Culture); }
        }

        public static string CanSensorErrorDuringDispense
        {
            get { return ResourceManager.GetString("CanSensorErrorDuringDispense", Culture); }
        }

        public static string CapElectricalFault
        {
            get { return ResourceManager.GetString("CapElectricalFault", Culture); }
        }

        public static string CapMaintenance
        {
            get { return ResourceManager.GetString("CapMaintenance", Culture); }
        }

        public static string CapOpenErrorDuringDispense
        {
            get { return ResourceManager.GetString("CapOpenErrorDuringDispense", Culture); }
        }

        public static string ChangeCanForEachColorant
        {
            get { return ResourceManager.GetString("ChangeCanForEachColorant", Culture); }
        }

        public static string CheckCanistersRequired
        {
            get { return ResourceManager.GetString("CheckCanistersRequired", Culture); }
        }

        public static string CheckScaleAndRetry
        {
            get { return ResourceManager.GetString("CheckScaleAndRetry", Culture); }
        }

        public static string CheckWeightAndTareScale
        {
            get { return ResourceManager.GetString("CheckWeightAndTareScale", Culture); }
        }

        public static string Circuit
        {
            get { return ResourceManager.GetString("Circuit", Culture); }
        }

        public static string CircuitCalibrationTaggedAsCompletedByUser
        {
            get { return ResourceManager.GetString("CircuitCalibrationTaggedAsCompletedByUser", Culture); }
        }

        public static string CircuitCanisterAssociation
        {
            get { return ResourceManager.GetString("CircuitCanisterAssociation", Culture); }
        }

        public static string CircuitsCalibration
        {
            get { return ResourceManager.GetString("CircuitsCalibration", Culture); }
        }

        public static string CircuitsSettings
        {
            get { return ResourceManager.GetString("CircuitsSettings", Culture); }
        }

        public static string CleanCap
        {
            get { return ResourceManager.GetString("CleanCap", Culture); }
        }

        public static string ClickOk
        {
            get { return ResourceManager.GetString("ClickOk", Culture); }
        }

        public static string ClickOkWhenDone
        {
            get { return ResourceManager.GetString("ClickOkWhenDone", Culture); }
        }

        public static string Completed
        {
            get { return ResourceManager.GetString("Completed", Culture); }
        }

        public static string Confirm
        {
            get { return ResourceManager.GetString("Confirm", Culture); }
        }

        public static string ConnectingScale
        {
            get { return ResourceManager.GetString("ConnectingScale", Culture); }
        }

        public static string Connection
        {
            get { return ResourceManager.GetString("Connection", Culture); }
        }

        public static string ConnectionInProgress
        {
            get { return ResourceManager.GetString("ConnectionInProgress", Culture); }
        }

        public static string ConnectionProblemDetected
        {
            get { return ResourceManager.GetString("ConnectionProblemDetected", Culture); }
        }

        public static string ConnectionSettings
        {
            get { return ResourceManager.GetString("ConnectionSettings", Culture); }
        }

        public static string Critical
        {
            get { return ResourceManager.GetString("Critical", Culture); }
        }

        public static string CurrentDispenseComplete
        {
            get { return ResourceManager.GetString("CurrentDispenseComplete", Culture); }
        }

        public static string DataModified
        {
            get { return ResourceManager.GetString("DataModified", Culture); }
        }

        public static string Days
        {
            get { return ResourceManager.GetString("Days", Culture); }
        }

        public static string DaysShort
        {
            get { return ResourceManager.GetString("DaysShort", Culture); }
        }

        public static string DetectedAmountForRefill
        {
            get { return ResourceManager.GetString("DetectedAmountForRefill", Culture); }
        }

        public static string DetectedFactorNotInTolerance
        {
            get { return ResourceManager.GetString("DetectedFactorNotInTolerance", Culture); }
        }

        public static string DetectedWeightAfterMaximum
        {
            get { return ResourceManager.GetString("DetectedWeightAfterMaximum", Culture); }
        }

        public static string DetectedWeightNotStable
        {
            get { return ResourceManager.GetString("DetectedWeightNotStable", Culture); }
        }

        public static string DetectedWeightUnderMinimum
        {
            get { return ResourceManager.GetString("DetectedWeightUnderMinimum", Culture); }
        }

        public static string DetectingWeight
        {
            get { return ResourceManager.GetString("DetectingWeight", Culture); }
        }

        public static string DeviceModeNotSet
        {
            get { return ResourceManager.GetString("DeviceModeNotSet", Culture); }
        }

        public static string DeviceNotReadyToStart
        {
            get { return ResourceManager.GetString("DeviceNotReadyToStart", Culture); }
        }

        public static string DispenseCompleted
        {
            get { return ResourceManager.GetString("DispenseCompleted", Culture); }
        }

        public static string Dispensed
        {
            get { return ResourceManager.GetString("Dispensed", Culture); }
        }

        public static string DispenseFailed
        {
            get { return ResourceManager.GetString("DispenseFailed", Culture); }
        }

        public static string DispenseInProgress
        {
            get { return ResourceManager.GetString("DispenseInProgress", Culture); }
        }

        public static string DispenseNumber
        {
            get { return ResourceManager.GetString("DispenseNumber", Culture); }
        }

        public static string DispenserBoardsConfiguration
        {
            get { return ResourceManager.GetString("DispenserBoardsConfiguration", Culture); }
        }

        public static string DispenserInAlarm
        {
            get { return ResourceManager.GetString("DispenserInAlarm", Culture); }
        }

        public static string DispenserSettings
        {
            get { return ResourceManager.GetString("DispenserSettings", Culture); }
        }

        public static string DispenserStatus
        {
            get { return ResourceManager.GetString("DispenserStatus", Culture); }
        }

        public static string Dispensing
        {
            get { return ResourceManager.GetString("Dispensing", Culture); }
        }

        public static string DoYouWantToConnectAScale
        {
            get { return ResourceManager.GetString("DoYouWantToConnectAScale", Culture); }
        }

        public static string DropCalibration
        {
            get { return ResourceManager.GetString("DropCalibration", Culture); }
        }

        public static string DropCalibrationCircuit
        {
            get { return ResourceManager.GetString("DropCalibrationCircuit", Culture); }
        }

        public static string Drops
        {
            get { return ResourceManager.GetString("Drops", Culture); }
        }

        public static string ECUFaultGenericAlarm
        {
            get { return ResourceManager.GetString("ECUFaultGenericAlarm", Culture); }
        }

        public static string ElevatorElectricalFault
        {
            get { return ResourceManager.GetString("ElevatorElectricalFault", Culture); }
        }

        public static string EmptyScaleRequest
        {
            get { return ResourceManager.GetString("EmptyScaleRequest", Culture); }
        }

        public static string EmptyTheCan
        {
            get { return ResourceManager.GetString("EmptyTheCan", Culture); }
        }

        public static string ErrorDuringOperation
        {
            get { return ResourceManager.GetString("ErrorDuringOperation", Culture); }
        }

        public static string Fast
        {
            get { return ResourceManager.GetString("Fast", Culture); }
        }

        public static string FillAmount
        {
            get { return ResourceManager.GetString("FillAmount", Culture); }
        }

        public static string FillCanister
        {
            get { return ResourceManager.GetString("FillCanister", Culture); }
        }

        public static string FillUpCanisterXUsingLastPurgeDispensedComponent
        {
            get { return ResourceManager.GetString("FillUpCanisterXUsingLastPurgeDispensedComponent", Culture); }
        }

        public static string FPGAAlarm
        {
            get { return ResourceManager.GetString("FPGAAlarm", Culture); }
        }

        public static string FreeRunningCounterError
        {
            get { return ResourceManager.GetString("FreeRunningCounterError", Culture); }
        }

        public static string FreeRunningCounterMultiBoardNotMatch
        {
            get { return ResourceManager.GetString("FreeRunningCounterMultiBoardNotMatch", Culture); }
        }

        public static string FreeRunningCounterWarning
        {
            get { return ResourceManager.GetString("FreeRunningCounterWarning", Culture); }
        }

        public static string FullCalibrationCircuit
        {
            get { return ResourceManager.GetString("FullCalibrationCircuit", Culture); }
        }

        public static string GenericPurgeCan
        {
            get { return ResourceManager.GetString("GenericPurgeCan", Culture); }
        }

        public static string Global
        {
            get { return ResourceManager.GetString("Global", Culture); }
        }

        public static string GlobalFastCalibration
        {
            get { return ResourceManager.GetString("GlobalFastCalibration", Culture); }
        }

        public static string Gravimetric
        {
            get { return ResourceManager.GetString("Gravimetric", Culture); }
        }

        public static string GravimetricCalibration
        {
            get { return ResourceManager.GetString("GravimetricCalibration", Culture); }
        }

        public static string GravimetricCalibrationCircuit
        {
            get { return ResourceManager.GetString("GravimetricCalibrationCircuit", Culture); }
        }

        public static string Group
        {
            get { return ResourceManager.GetString("Group", Culture); }
        }

        public static string HighSpeed
        {
            get { return ResourceManager.GetString("HighSpeed", Culture); }
        }

        public static string Hours
        {
            get { return ResourceManager.GetString("Hours", Culture); }
        }

        public static string HWValidationFailed
        {
            get { return ResourceManager.GetString("HWValidationFailed", Culture); }
        }

        public static string InconsistentCmdGenericAlarm
        {
            get { return ResourceManager.GetString("InconsistentCmdGenericAlarm", Culture); }
        }

        public static string Information
        {
            get { return ResourceManager.GetString("Information", Culture); }
        }

        public static string Initialized
        {
            get { return ResourceManager.GetString("Initialized", Culture); }
        }

        public static string InProgress
        {
            get { return ResourceManager.GetString("InProgress", Culture); }
        }

        public static string Input
        {
            get { return ResourceManager.GetString("Input", Culture); }
        }

        public static string InsertCanCapacity
        {
            get { return ResourceManager.GetString("InsertCanCapacity", Culture); }
        }

        public static string InsertScaleWeight
        {
            get { return ResourceManager.GetString("InsertScaleWeight", Culture); }
        }

        public static string InterruptedByCanSensor
        {
            get { return ResourceManager.GetString("InterruptedByCanSensor", Culture); }
        }

        public static string InterruptedByCapSensor
        {
            get { return ResourceManager.GetString("InterruptedByCapSensor", Culture); }
        }

        public static string InterruptedByCommunicationError
        {
            get { return ResourceManager.GetString("InterruptedByCommunicationError", Culture); }
        }

        public static string InterruptedByCommunicationTimeout
        {
            get { return ResourceManager.GetString("InterruptedByCommunicationTimeout", Culture); }
        }

        public static string InterruptedByGenericAlarm
        {
            get { return ResourceManager.GetString("InterruptedByGenericAlarm", Culture); }
        }

        public static string InterruptedByRuntimeError
        {
            get { return ResourceManager.GetString("InterruptedByRuntimeError", Culture); }
        }

        public static string InterruptedByScaleError
        {
            get { return ResourceManager.GetString("InterruptedByScaleError", Culture); }
        }

        public static string InterruptedByUndefinedError
        {
            get { return ResourceManager.GetString("InterruptedByUndefinedError", Culture); }
        }

        public static string InterruptedByUser
        {
            get { return ResourceManager.GetString("InterruptedByUser", Culture); }
        }

        public static string IsBeenTheCanisterRefilled
        {
            get { return ResourceManager.GetString("IsBeenTheCanisterRefilled", Culture); }
        }

        public static string LastExecution
        {
            get { return ResourceManager.GetString("LastExecution", Culture); }
        }

        public static string LetScaleStabilizeOnZero
        {
            get { return ResourceManager.GetString("LetScaleStabilizeOnZero", Culture); }
        }

        public static string LevelFailureMovingPump
        {
            get { return ResourceManager.GetString("LevelFailureMovingPump", Culture); }
        }

        public static string LevelSensor
        {
            get { return ResourceManager.GetString("LevelSensor", Culture); }
        }

        public static string LowSpeed
        {
            get { return ResourceManager.GetString("LowSpeed", Culture); }
        }

        public static string Maintenance
        {
            get { return ResourceManager.GetString("Maintenance", Culture); }
        }

        public static string Minutes
        {
            get { return ResourceManager.GetString("Minutes", Culture); }
        }

        public static string NeverCalibrated
        {
            get { return ResourceManager.GetString("NeverCalibrated", Culture); }
        }

        public static string NeverCompleted
        {
            get { return ResourceManager.GetString("NeverCompleted", Culture); }
        }

        public static string Next
        {
            get { return ResourceManager.GetString("Next", Culture); }
        }

        public static string No
        {
            get { return ResourceManager.GetString("No", Culture); }
        }

        public static string NoDetectedWeight
        {
            get { return ResourceManager.GetString("NoDetectedWeight", Culture); }
        }

        public static string None
        {
            get { return ResourceManager.GetString("None", Culture); }
        }

        public static string NoOperationExecuted
        {
            get { return ResourceManager.GetString("NoOperationExecuted", Culture); }
        }

        public static string NotAssociated
        {
            get { return ResourceManager.GetString("NotAssociated", Culture); }
        }

        public static string NotConfigured
        {
            get { return ResourceManager.GetString("NotConfigured", Culture); }
        }

        public static string NotDispensable
        {
            get { return ResourceManager.GetString("NotDispensable", Culture); }
        }

        public static string NotStarted
        {
            get { return ResourceManager.GetString("NotStarted", Culture); }
        }

        public static string NoWeightIncreasingDuringGravimetricDispense
        {
            get { return ResourceManager.GetString("NoWeightIncreasingDuringGravimetricDispense", Culture); }
        }

        public static string Ok
        {
            get { return ResourceManager.GetString("Ok", Culture); }
        }

        public static string OpeningCap
        {
            get { return ResourceManager.GetString("OpeningCap", Culture); }
        }

        public static string OperationCanceled
        {
            get { return ResourceManager.GetString("OperationCanceled", Culture); }
        }

        public static string OperationInProgress
        {
            get { return ResourceManager.GetString("OperationInProgress", Culture); }
        }

        public static string OperationRequired
        {
            get { return ResourceManager.GetString("OperationRequired", Culture); }
        }

        public static string Out2OptAgitatorGr3ElectricalFault
        {
            get { return ResourceManager.GetString("Out2OptAgitatorGr3ElectricalFault", Culture); }
        }

        public static string Out3ElectricalFault
        {
            get { return ResourceManager.GetString("Out3ElectricalFault", Culture); }
        }

        public static string Out4ElectricalFault
        {
            get { return ResourceManager.GetString("Out4ElectricalFault", Culture); }
        }

        public static string Out5ElectricalFault
        {
            get { return ResourceManager.GetString("Out5ElectricalFault", Culture); }
        }

        public static string Output
        {
            get { return ResourceManager.GetString("Output", Culture); }
        }

        public static string Pause
        {
            get { return ResourceManager.GetString("Pause", Culture); }
        }

        public static string PCPSequential
        {
            get { return ResourceManager.GetString("PCPSequential", Culture); }
        }

        public static string PCPSimultaneous
        {
            get { return ResourceManager.GetString("PCPSimultaneous", Culture); }
        }

        public static string PlaceACan
        {
            get { return ResourceManager.GetString("PlaceACan", Culture); }
        }

        public static string PlaceAgainTheCanInDispensingPosition
        {
            get { return ResourceManager.GetString("PlaceAgainTheCanInDispensingPosition", Culture); }
        }

        public static string PlaceTheContainer
        {
            get { return ResourceManager.GetString("PlaceTheContainer", Culture); }
        }

        public static string PleaseEnterAValidMask
        {
            get { return ResourceManager.GetString("PleaseEnterAValidMask", Culture); }
        }

        public static string PleasePerformFollowing
        {
            get { return ResourceManager.GetString("PleasePerformFollowing", Culture); }
        }

        public static string PleaseReplaceTheProductContainerOnTheMachineBeforeToSave
        {
            get { return ResourceManager.GetString("PleaseReplaceTheProductContainerOnTheMachineBeforeToSave", Culture); }
        }

        public static string PressTareOnScale
        {
            get { return ResourceManager.GetString("PressTareOnScale", Culture); }
        }

        public static string PumpBlockedOnBoard
        {
            get { return ResourceManager.GetString("PumpBlockedOnBoard", Culture); }
        }

        public static string Purge
        {
            get { return ResourceManager.GetString("Purge", Culture); }
        }

        public static string PurgeCanForColorant
        {
            get { return ResourceManager.GetString("PurgeCanForColorant", Culture); }
        }

        public static string ReadyToProceed
        {
            get { return ResourceManager.GetString("ReadyToProceed", Culture); }
        }

        public static string RefillNeeded
        {
            get { return ResourceManager.GetString("RefillNeeded", Culture); }
        }

        public static string RemoveCanMsg
        {
            get { return ResourceManager.GetString("RemoveCanMsg", Culture); }
        }

        public static string RemoveCapToCleanIt
        {
            get { return ResourceManager.GetString("RemoveCapToCleanIt", Culture); }
        }

        public static string Required
        {
            get { return ResourceManager.GetString("Required", Culture); }
        }

        public static string RestoreTheCap
        {
            get { return ResourceManager.GetString("RestoreTheCap", Culture); }
        }

        public static string Result
        {
            get { return ResourceManager.GetString("Result", Culture); }
        }

        public static string Retry
        {
            get { return ResourceManager.GetString("Retry", Culture); }
        }

        public static string SafetySensorsErrorDuringDispense
        {
            get { return ResourceManager.GetString("SafetySensorsErrorDuringDispense", Culture); }
        }

        public static string Save
        {
            get { return ResourceManager.GetString("Save", Culture); }
        }

        public static string SaveAnyway
        {
            get { return ResourceManager.GetString("SaveAnyway", Culture); }
        }

        public static string Scale
        {
            get { return ResourceManager.GetString("Scale", Culture); }
        }

        public static string ScaleConfiguration
        {
            get { return ResourceManager.GetString("ScaleConfiguration", Culture); }
        }

        public static string ScaleConnectionError
        {
            get { return ResourceManager.GetString("ScaleConnectionError", Culture); }
        }

        public static string ScaleDataError
        {
            get { return ResourceManager.GetString("ScaleDataError", Culture); }
        }

        public static string Set
        {
            get { return ResourceManager.GetString("Set", Culture); }
        }

        public static string Somecomponentsarenotavailable
        {
            get { return ResourceManager.GetString("Somecomponentsarenotavailable", Culture); }
        }

        public static string SomeDataHaveBeenRestoredToDefaultValues
        {
            get { return ResourceManager.GetString("SomeDataHaveBeenRestoredToDefaultValues", Culture); }
        }

        public static string SomeMotorsInOverCurrent
        {
            get { return ResourceManager.GetString("SomeMotorsInOverCurrent", Culture); }
        }

        public static string StandBy
        {
            get { return ResourceManager.GetString("StandBy", Culture); }
        }

        public static string Start
        {
            get { return ResourceManager.GetString("Start", Culture); }
        }

        public static string Started
        {
            get { return ResourceManager.GetString("Started", Culture); }
        }

        public static string StdAgitatorGr1ElectricalFault
        {
            get { return ResourceManager.GetString("StdAgitatorGr1ElectricalFault", Culture); }
        }

        public static string StdAgitatorGr2ElectricalFault
        {
            get { return ResourceManager.GetString("StdAgitatorGr2ElectricalFault", Culture); }
        }

        public static string Steps
        {
            get { return ResourceManager.GetString("Steps", Culture); }
        }

        public static string Stop
        {
            get { return ResourceManager.GetString("Stop", Culture); }
        }

        public static string SuckbackDataCircuit
        {
            get { return ResourceManager.GetString("SuckbackDataCircuit", Culture); }
        }

        public static string TareFailed
        {
            get { return ResourceManager.GetString("TareFailed", Culture); }
        }

        public static string TareInProgress
        {
            get { return ResourceManager.GetString("TareInProgress", Culture); }
        }

        public static string Test
        {
            get { return ResourceManager.GetString("Test", Culture); }
        }

        public static string TheBoardHasBeenSwitchedOff
        {
            get { return ResourceManager.GetString("TheBoardHasBeenSwitchedOff", Culture); }
        }

        public static string TheOperationCannotBeCanceled
        {
            get { return ResourceManager.GetString("TheOperationCannotBeCanceled", Culture); }
        }

        public static string TheSubnetMaskHasToBeContiguos
        {
            get { return ResourceManager.GetString("TheSubnetMaskHasToBeContiguos", Culture); }
        }

        public static string Threshold
        {
            get { return ResourceManager.GetString("Threshold", Culture); }
        }

        public static string ThresholdAdvancedCalibration
        {
            get { return ResourceManager.GetString("ThresholdAdvancedCalibration", Culture); }
        }

        public static string ThresholdFastCalibration
        {
            get { return ResourceManager.GetString("ThresholdFastCalibration", Culture); }
        }

        public static string Thresholds
        {
            get { return ResourceManager.GetString("Thresholds", Culture); }
        }

        public static string TimeOutClosingCap
        {
            get { return ResourceManager.GetString("TimeOutClosingCap", Culture); }
        }

        public static string TimeOutElevatorDown
        {
            get { return ResourceManager.GetString("TimeOutElevatorDown", Culture); }
        }

        public static string TimeOutElevatorUp
        {
            get { return ResourceManager.GetString("TimeOutElevatorUp", Culture); }
        }

        public static string TimeOutOpeningCap
        {
            get { return ResourceManager.GetString("TimeOutOpeningCap", Culture); }
        }

        public static string TimeOutWaitingSafetySensors
        {
            get { return ResourceManager.GetString("TimeOutWaitingSafetySensors", Culture); }
        }

        public static string TotalAddedAmount
        {
            get { return ResourceManager.GetString("TotalAddedAmount", Culture); }
        }

        public static string TryToRestore
        {
            get { return ResourceManager.GetString("TryToRestore", Culture); }
        }

        public static string UnableToConnectTheScale
        {
            get { return ResourceManager.GetString("UnableToConnectTheScale", Culture); }
        }

        public static string UnableToGetLastDispenseWeightFromScale
        {
            get { return ResourceManager.GetString("UnableToGetLastDispenseWeightFromScale", Culture); }
        }

        public static string UnableToLoadTheFullDispenserConfiguration
        {
            get { return ResourceManager.GetString("UnableToLoadTheFullDispenserConfiguration", Culture); }
        }

        public static string UnableToTareTheScale
        {
            get { return ResourceManager.GetString("UnableToTareTheScale", Culture); }
        }

        public static string Undo
        {
            get { return ResourceManager.GetString("Undo", Culture); }
        }

        public static string UseScaleForCalibration
        {
            get { return ResourceManager.GetString("UseScaleForCalibration", Culture); }
        }

        public static string UseScaleForDispense
        {
            get { return ResourceManager.GetString("UseScaleForDispense", Culture); }
        }

        public static string Verify
        {
            get { return ResourceManager.GetString("Verify", Culture); }
        }

        public static string Volumetric
        {
            get { return ResourceManager.GetString("Volumetric", Culture); }
        }

        public static string VolumetricCalibration
        {
            get { return ResourceManager.GetString("VolumetricCalibration", Culture); }
        }

        public static string VolumetricCalibrationCircuit
        {
            get { return ResourceManager.GetString("VolumetricCalibrationCircuit", Culture); }
        }

        public static string VolumetricThresholdCalibrationDetails
        {
            get { return ResourceManager.GetString("VolumetricThresholdCalibrationDetails", Culture); }
        }

        public static string WaitForPuncher
        {
            get { return ResourceManager.GetString("WaitForPuncher", Culture); }
        }

        public static string WaitForSafetyConditions
        {
            get { return ResourceManager.GetString("WaitForSafetyConditions", Culture); }
        }

        public static string WaitingForBarcode
        {
            get { return ResourceManager.GetString("WaitingForBarcode", Culture); }
        }

        public static string WaitingForSteadyWeight
        {
            get { return ResourceManager.GetString("WaitingForSteadyWeight", Culture); }
        }

        public static string Warning
        {
            get { return ResourceManager.GetString("Warning", Culture); }
        }

        public static string WetCapSponge
        {
            get { return ResourceManager.GetString("WetCapSponge", Culture); }
        }

        public static string WetCapSpongeHelpStr
        {
            get { return ResourceManager.GetString("WetCapSpongeHelpStr", Culture); }
        }

        public static string Yes
        {
            get { return ResourceManager.GetString("Yes", Culture); }
        }

        public static string YouEnteredAnInvalidSubnetMask
        {
            get { return ResourceManager.GetString("YouEnteredAnInvalidSubnetMask", Culture); }
        }

        public static string YouWillBeNotifiedWhenToReplaceContainer
        {
            get { return ResourceManager.GetString("YouWillBeNotifiedWhenToReplaceContainer", Culture); }
        }
    }
}
