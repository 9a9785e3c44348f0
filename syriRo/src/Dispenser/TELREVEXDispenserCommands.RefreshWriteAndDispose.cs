using hDispenserInterfaces;
using velveVex;
using syriRo.Protocol;
using hUnitConverter;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace syriRo.Dispenser
{
    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {

        public override async Task<E_DispenserOperationResult> PerformBeforeRemoveCanOperationsAsync(IDispensingCan pCan)
        {
            return await BeforeRemoveCanOperations(pCan);
        }
        public override async Task<E_DispenserOperationResult> PerformAfterRemoveCanOperationsAsync(IDispensingCan pCan)
        {
            return await AfterRemoveCanOperations(pCan);
        }

        /// <summary>
        /// Refreshes all data of the device (read+write)
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RefreshAllAsync()
        {
            try
            {
                bool temp;

                //This is required otherwise if this function is called synchronously, the returned value might be false while the operation is not lost
                await Task.Yield();

                // Task.Run keeps the synchronous RefreshAll off the caller's thread; the awaited
                // result is passed back unchanged, and a failure is logged before it is rethrown.
                temp = await Task.Run(() => RefreshAll());

                return temp;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// This methods needs to be executed in background thread
        /// </summary>
        /// <returns></returns>
        public async Task<bool> WriteAllAsync()
        {
            try
            {
                bool temp;

                //This is required otherwise if this function is called synchronously, the returned value might be false while the operation is not lost
                await Task.Yield();
                
                // Runs the synchronous WriteAll on the thread pool so the caller stays responsive;
                // the awaited result is passed back unchanged.
                temp = await Task.Run(() => WriteAll());

                return temp;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// Turns the reason a dispensing run stopped into the status stored on the component.
        /// Anything not matched below ends up as InterruptedByUndefinedError.
        /// </summary>
        internal E_DispensingCompStatus SetInterruptedDispensingCompStatus(E_DispenserOperationResult pOperationResult, TELREVEXGetAllGeneralStatusResult pStatus)
        {
            try
            {
                E_DispensingCompStatus temp = E_DispensingCompStatus.InterruptedByUndefinedError;

                switch (pOperationResult)
                {
                    case E_DispenserOperationResult.CompletedOk:
                        //The program should never get here...
                        temp = E_DispensingCompStatus.InterruptedByUndefinedError;
                        break;
                    // A timeout on the dispensing operation is reported as a stop by the user, not
                    // as a communication fault; communication timeouts have their own case below.
                    case E_DispenserOperationResult.TimedOut:
                        temp = E_DispensingCompStatus.InterruptedByUser;
                        break;
                    case E_DispenserOperationResult.CanSensorInterrupted:
                        temp = E_DispensingCompStatus.InterruptedByCanSensor;
                        break;
                    case E_DispenserOperationResult.CapSensorinterrupted:
                        temp = E_DispensingCompStatus.InterruptedByCapSensor;
                        break;
                    // A pushed alarm can hide a can or cap sensor event, so the sensor alarm flags
                    // are checked first, can before cap. Only when neither is set does it fall
                    // back to a generic alarm. pStatus must not be null on this path.
                    case E_DispenserOperationResult.DevicePushedAlarmFlag:
                        //The device might have pushed a Can sensor or a Cap sensor, better check it...
                        if (pStatus.Alarms.GetAlmostOneFlag(E_TELREVEXAlarmFlags.CanSensorErrorDuringDispense))
                            temp = E_DispensingCompStatus.InterruptedByCanSensor;
                        else if (pStatus.Alarms.GetAlmostOneFlag(E_TELREVEXAlarmFlags.CapOpenErrorDuringDispense))
                            temp = E_DispensingCompStatus.InterruptedByCapSensor;
                        else
                            temp = E_DispensingCompStatus.InterruptedByGenericAlarm;

                        break;
                    case E_DispenserOperationResult.MethodCalledWhileBusy:
                        //Should never happen
                        temp = E_DispensingCompStatus.InterruptedByUndefinedError;
                        break;
                    case E_DispenserOperationResult.CommunicationTimeout:
                        temp = E_DispensingCompStatus.InterruptedByCommunicationTimeout;
                        break;
                    case E_DispenserOperationResult.GenericCommunicationError:
                        temp = E_DispensingCompStatus.InterruptedByCommunicationError;
                        break;
                    case E_DispenserOperationResult.RuntimeError:
                        temp = E_DispensingCompStatus.InterruptedByRuntimeError;
                        break;
                    default:
                        //The program should never get here...
                        temp = E_DispensingCompStatus.InterruptedByUndefinedError;
                        break;
                }

                return temp;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }

        /// <summary>
        /// True only when the circuit belongs to this dispenser, carries TELREVEX volumetric or
        /// gravimetric calibration info, and its can item is present or still dispensing. Nothing
        /// is changed on the item.
        /// </summary>
        private bool ArePresentRecircAndCan(IDispensingCanItemCircuit myItem)
        {
            //Check if this circuit belongs to this dispenser
            if (!_Parent.Circuits.Contains(myItem.Circuit))
                return false;

            if (myItem.DispenserCalibrationInfo == null)//Unlikely...
                return false;


            if ((!(myItem.DispenserCalibrationInfo is TELREVEXVolumetricCompControlWord)) && (!(myItem.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItemCircuit)))
                return false;

            return ((myItem.CanItemStatus == E_DispensingCanItemStatus.Present) || (myItem.CanItemStatus == E_DispensingCanItemStatus.DispensingInProgress));
        }

        /// <summary>
        /// Same checks as ArePresentRecircAndCan, but a passing item also gets a canister
        /// reservation. Any check that fails returns false before a reservation is made.
        /// </summary>
        private bool ArePresentRecircAndCanAndCanReserve(IDispensingCanItemCircuit myItem)
        {
            //Check if this circuit belongs to this dispenser
            if (!_Parent.Circuits.Contains(myItem.Circuit))
                return false;

            if (myItem.DispenserCalibrationInfo == null)//Unlikely...
                return false;


            if ((!(myItem.DispenserCalibrationInfo is TELREVEXVolumetricCompControlWord)) && (!(myItem.DispenserCalibrationInfo is TELREVEXGravimetricDispensingItemCircuit)))
                return false;

            //Reserve the canister
            if ((myItem.CanItemStatus == E_DispensingCanItemStatus.Present) || (myItem.CanItemStatus == E_DispensingCanItemStatus.DispensingInProgress))
            {
                // The reservation is created before true is returned, so every item reported as
                // usable is already reserved.
                myItem.CreateCanisterReservation();

                //Check ok
                return true;
            }
            else//Can out or dispensed already
                return false;
        }

        private bool IsRecirculationAvailableOnThisCircuit(TELREVEXVolumetricCompControlWord item)
        {
            bool temp = false;

            // Circuit must be positive and CircuitIndex must be below the circuit count, because
            // the list below is read by CircuitIndex. If either fails, the result is false.
            if (_Parent?.Circuits != null && item.Circuit > 0 && item.CircuitIndex < _Parent.Circuits.Count)
            {
                //Check if we have a recirculation board enabled with its data available

                if (_Parent?.Circuits[item.CircuitIndex]?.Settings?.DispenserSpecificSettings != null)
                {
                    if (_Parent?.Circuits[item.CircuitIndex]?.Settings?.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                    {
                        // The type check just above means this cast cannot yield null here.
                        var recircSettings = (_Parent?.Circuits[item.CircuitIndex]?.Settings?.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings;
                        // Recirculation counts as available only when it is enabled and all its
                        // data is set; a null settings object means not available.
                        if (recircSettings != null && recircSettings.IsEnableAndHasAllData)
                            temp = true;
                    }
                }
            }

            return temp;
        }

        /// <summary>
        /// Gravimetric items hold their circuit object directly, so no index bounds check is
        /// needed. The parent circuit list only has to exist.
        /// </summary>
        private bool IsRecirculationAvailableOnThisCircuit(TELREVEXGravimetricDispensingItemCircuit item)
        {
            bool temp = false;

            if (_Parent?.Circuits != null)
            {
                var circuit = item.Circuit;
                //Check if we have a recirculation board enabled with its data available
                if (circuit?.Settings?.DispenserSpecificSettings != null)
                {
                    if (circuit?.Settings?.DispenserSpecificSettings is TELREVEXDispenserSpecificCircuitSettings)
                    {
                        // The type check above means this cast cannot yield null.
                        var recircSettings = (circuit?.Settings?.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings;
                        if (recircSettings != null && recircSettings.IsEnableAndHasAllData)
                            temp = true;
                    }
                }
            }

            return temp;
        }

        #region IDisposable Support
        /// <summary>
        /// Only managed references are released. disposedValue makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        //Set references null
                        _CommandsCW = null;
                        _FPGACommandsCW = null;
                        _ManualPumpsCW = null;
                        _ManualPumpSpeed = null;
                        _ElevatorGoToPosition = null;
                        _AgitationCW = null;

                        // The logger is cleared last so the earlier steps can still use it.
                        _Log = null;
                    }
                    catch (Exception exc)
                    {
                        _Log.Error("Runtime error", exc);
                    }
                }

                disposedValue = true;
            }
        }
        /// <summary>
        /// Dispose(true) is called without a GC.SuppressFinalize call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

    }
}
