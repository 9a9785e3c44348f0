/*
 * Provides the command set for a dispenser with a pair of methods per operation: a blocking method
 * runs its async counterpart on the thread pool and waits for the result, and the async
 * counterpart is a virtual hook. DispenseCanAsync is the exception to that pattern, since it has
 * logic of its own. It reads the parent dispenser's mode and readiness, sets the can's status, and
 * hands the work to DoDispenseAsynch and then ManageCanDispensing. While that runs, the parent's
 * CanChangeDispenserMode flag is held false. Failures in any wrapper are logged and rethrown
 * unchanged.
 */
namespace hDispenserInterfaces
{
    using velveVex;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// This is the base class to represent commands and command results for a canister device.
    /// </summary>
    public class hDispenserCommands : IDispenserCommands
    {
        /// <summary>
        /// The logger is named after the runtime type, so a derived command class logs under its
        /// own class name, not this base name.
        /// </summary>
        private ILog _Log;
        /// <summary>
        /// The dispenser these commands act for; DispenseCanAsync reads its mode and readiness and
        /// toggles its mode-change flag, so it must be non-null before a dispense is requested.
        /// </summary>
        private IDispenser _Parent;
        public hDispenserCommands(IDispenser pParent)
        {
            _Log = LogManager.GetLogger(this.GetType().Name);

            _Parent = pParent;
        }

        /// <summary>
        /// Open the cap.
        /// </summary>
        public E_DispenserOperationResult OpenCap()
        {
            try
            {
                // Task.Run starts the async method on a pool thread, and .Result blocks the caller
                // until it finishes. A fault reaches the catch wrapped in an AggregateException,
                // not as the original exception. The other blocking wrappers below use the same
                // shape.
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await OpenCapAsync(); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                // The exception is logged here and rethrown with its original stack, so callers
                // still see the failure.
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// Open the cap asynchronously.
        /// </summary>
        public virtual async Task<E_DispenserOperationResult> OpenCapAsync()
        {
            // The base body throws NotImplementedException, so OpenCap only works when a derived
            // class overrides this; the same holds for the other throwing async hooks below.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Close the cap.
        /// </summary>
        public E_DispenserOperationResult CloseCap()
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await CloseCapAsync(); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// Close the cap.
        /// </summary>
        public virtual async Task<E_DispenserOperationResult> CloseCapAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Move the carriage down.
        /// </summary>
        public E_DispenserOperationResult MoveElevatorDown()
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await MoveElevatorDownAsync(); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// Move the carriage down asynchronously.
        /// </summary>
        public virtual async Task<E_DispenserOperationResult> MoveElevatorDownAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Move the carriage up.
        /// </summary>
        public E_DispenserOperationResult MoveElevatorUp()
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await MoveElevatorUpAsync(); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// Move the carriage up asynchronously.
        /// </summary>
        public virtual async Task<E_DispenserOperationResult> MoveElevatorUpAsync()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Move the carriage to a given position. To be implemented in children.
        /// </summary>
        public E_DispenserOperationResult MoveElevatorAt(Double pMm)
        {
            try
            {
                // The requested position in millimetres is passed through unchanged; this class
                // checks no range, so the override decides what values are accepted.
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await MoveElevatorAtAsync(pMm); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        public virtual async Task<E_DispenserOperationResult> MoveElevatorAtAsync(Double pMm)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Dispense the can.
        /// </summary>
        public void DispenseCan(IDispensingCan pCan)
        {
            try
            {
                // The lambda returns DispenseCanAsync's task, and Task.Run unwraps it. Wait
                // therefore blocks until the whole dispense finishes, including DoDispenseAsynch,
                // not just until the method is first started.
                Task aTask = Task.Run(() => { return DispenseCanAsync(pCan); });
                aTask.Wait();
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        public async Task DispenseCanAsync(IDispensingCan pCan)
        {
            try
            {
                // Mode changes are blocked before the mode is read, so DispenserMode cannot be
                // switched while the status decision and dispense below are in progress.
                _Parent.CanChangeDispenserMode = false;
                // A null can, or one with Count of zero, is skipped without any status change. The
                // method then just runs the finally block and returns.
                if (pCan != null && pCan.Count > 0)
                {
                    switch (_Parent.DispenserMode)
                    {
                        // If the device is disconnected, the can is marked DeviceNotReadyToStart
                        // without checking readiness.
                        case E_DispenserMode.Disconnected:
                            pCan.Status = E_DispensingCanStatus.DeviceNotReadyToStart;
                            break;
                        case E_DispenserMode.Dispensing:
                            // In Dispensing mode, only a can whose status is AssignedToDevice is
                            // processed. A can with any other status is left untouched, so
                            // repeating a call on a can already Started does nothing.
                            if (pCan.Status == E_DispensingCanStatus.AssignedToDevice)
                            {
                                // Readiness is checked with the argument true. Only when it passes
                                // is the status set to Started and the dispense awaited. Otherwise
                                // the can is marked DeviceNotReadyToStart and nothing is
                                // dispensed.
                                if (_Parent.IsReadyToDispense(true))
                                {
                                    // Started is set before awaiting DoDispenseAsynch, so the
                                    // status already reads Started while dispensing is still
                                    // running.
                                    pCan.Status = E_DispensingCanStatus.Started;
                                    await DoDispenseAsynch(pCan);
                                }
                                else
                                    pCan.Status = E_DispensingCanStatus.DeviceNotReadyToStart;
                            }
                            break;
                        // Any mode other than Disconnected or Dispensing gives DeviceModeNotSet;
                        // for example, a mode added later lands here unless a case is added above.
                        default:
                            pCan.Status = E_DispensingCanStatus.DeviceModeNotSet;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
            finally
            {
                // Mode changes are allowed again here once the dispense has finished, even if it failed.
                _Parent.CanChangeDispenserMode = true;
            }
        }

        /// <summary>
        /// Dispensing the can.
        /// </summary>
        public virtual async Task DoDispenseAsynch(IDispensingCan pCan)
        {
            // The default dispense step only delegates to ManageCanDispensing. An override can add
            // work around that call, or replace it entirely.
            await ManageCanDispensing(pCan);
        }

        /// <summary>
        /// Dispenses the can's items. To be implemented in children.
        /// </summary>
        public virtual async Task ManageCanDispensing(IDispensingCan pCan)
        {
        }

        /// <summary>
        /// Dispense one item - part of the circuit. To be implemented in children.
        /// </summary>
        public E_DispenserOperationResult DispenseCanItemCircuits(IEnumerable<IDispensingCanItemCircuit> pArgs)
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await DispenseCanItemCircuitsAsync(pArgs); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// This receives the same circuit sequence that DispenseCanItemCircuits was given; the base
        /// does not enumerate or check it, so null or empty input is left for the override to
        /// handle.
        /// </summary>
        public virtual async Task<E_DispenserOperationResult> DispenseCanItemCircuitsAsync(IEnumerable<IDispensingCanItemCircuit> pArgs)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Operation before canister placing into the dispenser. To be implemented in children.
        /// </summary>
        public E_DispenserOperationResult PerformBeforePlaceCanOperations(IDispensingCan pCan)
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await PerformBeforePlaceCanOperationsAsync(pCan); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        /// <summary>
        /// The four place and remove hooks receive the can as given and return a result value; this
        /// class calls none of them itself, so the caller is responsible for running them in order
        /// around placing or removing a can.
        /// </summary>
        public virtual async Task<E_DispenserOperationResult> PerformBeforePlaceCanOperationsAsync(IDispensingCan pCan)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Operation after canister placing into the dispenser. To be implemented in children.
        /// </summary>
        public E_DispenserOperationResult PerformAfterPlaceCanOperations(IDispensingCan pCan)
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await PerformAfterPlaceCanOperationsAsync(pCan); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        public virtual async Task<E_DispenserOperationResult> PerformAfterPlaceCanOperationsAsync(IDispensingCan pCan)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Operation before canister removing from the dispenser. To be implemented in children.
        /// </summary>
        public E_DispenserOperationResult PerformBeforeRemoveCanOperations(IDispensingCan pCan)
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await PerformBeforeRemoveCanOperationsAsync(pCan); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        public virtual async Task<E_DispenserOperationResult> PerformBeforeRemoveCanOperationsAsync(IDispensingCan pCan)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Operation after canister removing from the dispenser. To be implemented in children.
        /// </summary>
        public E_DispenserOperationResult PerformAfterRemoveCanOperations(IDispensingCan pCan)
        {
            try
            {
                Task<E_DispenserOperationResult> aTask = Task.Run(async () => { return await PerformAfterRemoveCanOperationsAsync(pCan); });
                return aTask.Result;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
        public virtual async Task<E_DispenserOperationResult> PerformAfterRemoveCanOperationsAsync(IDispensingCan pCan)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Abort operations.
        /// </summary>
        public virtual void Abort()
        {
        }
        public async Task AbortAsync()
        {
            try
            {
                // Task.Yield makes AbortAsync return an incomplete task to its caller before any
                // abort work starts.
                await Task.Yield();
                // The synchronous Abort then runs on a pool thread, so an override that blocks
                // does not hold the caller's thread; an exception from it is logged and rethrown.
                await Task.Run(() => { Abort(); });
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }
    }
}
