/*
 * Decides, for each phase of handling a can, whether to open or close the cap or move the
 * elevator, based on the parent's dispenser feature settings. Four async steps cover before and
 * after placing a can and before and after removing one. Each step reads settings, awaits at most
 * one cap call and at most one elevator call, and returns an E_DispenserOperationResult.
 * NO_WAITING_CAN marks a step that had nothing to do; it and SUCCESS are logged at debug level,
 * and any other result is logged as a warning. Cap opening is split between the two place steps
 * and cap closing between the two remove steps, so a given setting lets at most one step of each
 * pair act. Every step catches all exceptions, logs them and returns its result instead of
 * throwing.
 */
using System;
using System.Threading.Tasks;

namespace syriRo.Dispenser
{
    using hDispenserInterfaces;

    public partial class TELREVEXDispenserCommands : hDispenserCommands, IDisposable
    {
        /// <summary>
        /// Perform before place can operations
        /// </summary>
        /// <returns>Result of operation</returns>
        private new async Task<E_DispenserOperationResult> BeforePlaceCanOperations(IDispensingCan pCan)
        {
            // This starting value is what an exception leaves as the return, so a failure anywhere
            // below reports ERROR_CAP_SENSOR even when the fault is elsewhere.
            var result = E_DispenserOperationResult.ERROR_CAP_SENSOR;

            try
            {
                this._Log.Debug("Perform before place can operations: Start");

                if (this._Parent.CastedDispenserFeatures.HasCap)
                {
                    switch (this._Parent.CastedDispenserFeatures.CastedCapSettings.OpenCapBehaviourBeforeDispense)
                    {
                        // With CAP_OPEN_AFTER, opening is left to AfterPlaceCanOperations, which
                        // tests for this same value, so this step reports that it had nothing to
                        // do.
                        case E_InPlaceCanOpenCapBehaviour.CAP_OPEN_AFTER:
                            result = E_DispenserOperationResult.NO_WAITING_CAN;
                            break;
                        case E_InPlaceCanOpenCapBehaviour.CAP_OPEN_BEFORE:
                        // Any value other than CAP_OPEN_AFTER lands here and is treated as opening
                        // the cap before the can is placed.
                        default:
                            switch (this._Parent.CastedDispenserFeatures.CapSettings.CapBehaviourDuringProduction)
                            {
                                // While the cap stays in transfer position, it is opened only for
                                // the can whose Info.CurrentCan is 1. A can with CurrentCan 2 gets
                                // NO_WAITING_CAN and the cap is not moved.
                                case E_InProductionCapBehaviour.LEAVE_CAP_IN_TRANSFER_POSITION:
                                    if (pCan.Info.CurrentCan == 1)
                                    {
                                        result = await this.OpenCapAsync();
                                    }
                                    else
                                    {
                                        result = E_DispenserOperationResult.NO_WAITING_CAN;
                                    }
                                    break;
                                // When the cap is parked, or the behaviour is not listed, the cap
                                // is opened for every can, and the OpenCapAsync result becomes the
                                // step's result.
                                case E_InProductionCapBehaviour.MOVE_CAP_TO_PARK_POSITION:
                                default:
                                    result = await this.OpenCapAsync();
                                    break;
                            }
                            break;
                    }
                }
                else
                {
                    // Without a cap there is nothing to open, so no hardware is touched.
                    result = E_DispenserOperationResult.NO_WAITING_CAN;
                }

                // Only NO_WAITING_CAN and SUCCESS count as normal outcomes. Any other code is
                // logged as a warning and still returned to the caller rather than thrown.
                if (result == E_DispenserOperationResult.NO_WAITING_CAN || result == E_DispenserOperationResult.SUCCESS)
                {
                    this._Log.Debug(String.Format("Perform before place can operations: Result = {0}", result));
                }
                else
                {
                    this._Log.Warn(String.Format("Perform before place can operations: Result = {0}", result));
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller only sees the returned result,
                // which is still ERROR_CAP_SENSOR unless the cap call had already set it.
                this._Log.Error("Runtime error", ex);
            }

            return result;
        }

        new private async Task<E_DispenserOperationResult> AfterPlaceCanOperations(IDispensingCan pCan)
        {
            // Every assignment below sits inside the null check, so a null pCan returns
            // ERROR_CAP_SENSOR and is logged as a warning.
            var result = E_DispenserOperationResult.ERROR_CAP_SENSOR;

            try
            {
                this._Log.Debug("Perform after place can operations: Start");

                if (pCan != null)
                {
                    // Opening here applies only to CAP_OPEN_AFTER, the one value that
                    // BeforePlaceCanOperations skips, so each can gets the cap opened by at most
                    // one of the two steps.
                    if ((this._Parent.CastedDispenserFeatures.HasCap)
                        && (this._Parent.CastedDispenserFeatures.CastedCapSettings.OpenCapBehaviourBeforeDispense == E_InPlaceCanOpenCapBehaviour.CAP_OPEN_AFTER)
                    )
                    {
                        switch (this._Parent.CastedDispenserFeatures.CapSettings.CapBehaviourDuringProduction)
                        {
                            case E_InProductionCapBehaviour.LEAVE_CAP_IN_TRANSFER_POSITION:
                                // This is the same rule as before placing: with the cap left in
                                // transfer position, only the can with CurrentCan 1 opens it.
                                if (pCan.Info.CurrentCan == 1)
                                {
                                    result = await this.OpenCapAsync();
                                }
                                else
                                {
                                    result = E_DispenserOperationResult.NO_WAITING_CAN;
                                }
                                break;
                            case E_InProductionCapBehaviour.MOVE_CAP_TO_PARK_POSITION:
                            default:
                                result = await this.OpenCapAsync();
                                break;
                        }
                    }
                    else
                    {
                        result = E_DispenserOperationResult.NO_WAITING_CAN;
                    }

                    // The elevator moves only when this step did not call OpenCapAsync. If the cap
                    // call returned SUCCESS or an error code, this block is skipped and that
                    // result is returned unchanged.
                    if (result == E_DispenserOperationResult.NO_WAITING_CAN)
                    {
                        switch (this._Parent.CastedDispenserFeatures.ElevatorFeatures.BeforePlaceCanElevatorMoveUpBehaviour)
                        {
                            // DO_NOTHING keeps NO_WAITING_CAN. Any value not listed also keeps it,
                            // because this switch has no default.
                            case E_InProductionElevatorMoveUpBehaviour.DO_NOTHING:
                                break;
                            case E_InProductionElevatorMoveUpBehaviour.MOVE_ELEVATOR_TO_TOP:
                                // The elevator result replaces NO_WAITING_CAN, so the caller sees
                                // whatever the upward move reports.
                                result = await this.MoveElevatorUpAsync();
                                break;
                        }
                    }
                }

                if (result == E_DispenserOperationResult.NO_WAITING_CAN || result == E_DispenserOperationResult.SUCCESS)
                {
                    this._Log.Debug(String.Format("Perform after place can operations: Result = {0}", result));
                }
                else
                {
                    this._Log.Warn(String.Format("Perform after place can operations: Result = {0}", result));
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }

            return result;
        }

        new private async Task<E_DispenserOperationResult> BeforeRemoveCanOperations(IDispensingCan pCan)
        {
            // A null pCan skips all work and returns this value, logged as a warning.
            var result = E_DispenserOperationResult.ERROR_CAP_SENSOR;

            try
            {
                this._Log.Debug("Perform before remove can operations: Start");

                if (pCan != null)
                {
                    // Computed once and used for both the elevator choice and the cap choice
                    // below, so the two decisions agree on whether this is the last can.
                    var pIsLastCan = this.IsLastCan(pCan);

                    if (pIsLastCan)
                    {
                        // The last can follows AfterLastRemoveCanElevatorMoveDownBehaviour, while
                        // other cans follow AfterRemoveCanElevatorMoveDownBehaviour.
                        switch (this._Parent.CastedDispenserFeatures.ElevatorFeatures.AfterLastRemoveCanElevatorMoveDownBehaviour)
                        {
                            // Both move modes call MoveElevatorDownAsync with no argument, so the
                            // two values act the same in this method.
                            case E_InProductionElevatorMoveDownBehaviour.MOVE_TO_ZERO_POSITION:
                                result = await this.MoveElevatorDownAsync();
                                break;
                            case E_InProductionElevatorMoveDownBehaviour.MOVE_TO_PRIMARY_DISPENSING_POSITION:
                                result = await this.MoveElevatorDownAsync();
                                break;
                            case E_InProductionElevatorMoveDownBehaviour.DO_NOTHING:
                            default:
                                result = E_DispenserOperationResult.NO_WAITING_CAN;
                                break;
                        }
                    }
                    else
                    {
                        switch (this._Parent.CastedDispenserFeatures.ElevatorFeatures.AfterRemoveCanElevatorMoveDownBehaviour)
                        {
                            case E_InProductionElevatorMoveDownBehaviour.MOVE_TO_ZERO_POSITION:
                                result = await this.MoveElevatorDownAsync();
                                break;
                            case E_InProductionElevatorMoveDownBehaviour.MOVE_TO_PRIMARY_DISPENSING_POSITION:
                                result = await this.MoveElevatorDownAsync();
                                break;
                            case E_InProductionElevatorMoveDownBehaviour.DO_NOTHING:
                            default:
                                result = E_DispenserOperationResult.NO_WAITING_CAN;
                                break;
                        }
                    }

                    // The cap step runs after the elevator step and can replace its result. For
                    // the last can with CAP_CLOSE_BEFORE, the CloseCapAsync result takes over. For
                    // any earlier can with the cap left in transfer position, the result is set to
                    // NO_WAITING_CAN, discarding the elevator result.
                    switch (this._Parent.CastedDispenserFeatures.CastedCapSettings.CapBehaviourDuringProduction)
                    {
                        case E_InProductionCapBehaviour.LEAVE_CAP_IN_TRANSFER_POSITION:
                            // For the last can under any other close setting, the elevator result
                            // is kept.
                            if (pIsLastCan)
                            {
                                if (this._Parent.CastedDispenserFeatures.CastedCapSettings.CloseCapBehaviourAfterDispense == E_InRemoveCanCloseCapBehaviour.CAP_CLOSE_BEFORE)
                                {
                                    result = await this.CloseCapAsync();
                                }
                            }
                            else
                            {
                                result = E_DispenserOperationResult.NO_WAITING_CAN;
                            }
                            break;
                        case E_InProductionCapBehaviour.MOVE_CAP_TO_PARK_POSITION:
                        default:
                            // With the cap parked, closing before removal applies to every can.
                            // Under any other close setting, the elevator result stands.
                            if (this._Parent.CastedDispenserFeatures.CastedCapSettings.CloseCapBehaviourAfterDispense == E_InRemoveCanCloseCapBehaviour.CAP_CLOSE_BEFORE)
                            {
                                result = await this.CloseCapAsync();
                            }
                            break;
                    }
                }

                if (result == E_DispenserOperationResult.NO_WAITING_CAN || result == E_DispenserOperationResult.SUCCESS)
                {
                    this._Log.Debug(String.Format("Perform before remove can operations: Result = {0}", result));
                }
                else
                {
                    this._Log.Warn(String.Format("Perform before remove can operations: Result = {0}", result));
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }

            return result;
        }

        new private async Task<E_DispenserOperationResult> AfterRemoveCanOperations(IDispensingCan pCan)
        {
            var result = E_DispenserOperationResult.ERROR_CAP_SENSOR;

            try
            {
                this._Log.Debug("Perform after remove can operations: Start");

                if (pCan != null)
                {
                    // Unlike the before-remove step, every branch here sets the result itself.
                    // With a non-null can, the initial error is returned only after an exception.
                    switch (this._Parent.CastedDispenserFeatures.CastedCapSettings.CapBehaviourDuringProduction)
                    {
                        case E_InProductionCapBehaviour.LEAVE_CAP_IN_TRANSFER_POSITION:
                            if (this.IsLastCan(pCan))
                            {
                                // Closing here applies only to CAP_CLOSE_AFTER, the counterpart of
                                // the CAP_CLOSE_BEFORE check in BeforeRemoveCanOperations, so one
                                // setting closes the cap in at most one of the two steps.
                                if (this._Parent.CastedDispenserFeatures.CastedCapSettings.CloseCapBehaviourAfterDispense == E_InRemoveCanCloseCapBehaviour.CAP_CLOSE_AFTER)
                                {
                                    result = await this.CloseCapAsync();
                                }
                                else
                                {
                                    result = E_DispenserOperationResult.NO_WAITING_CAN;
                                }
                            }
                            else
                            {
                                // While the cap stays in transfer position, cans before the last
                                // leave it where it is.
                                result = E_DispenserOperationResult.NO_WAITING_CAN;
                            }
                            break;
                        case E_InProductionCapBehaviour.MOVE_CAP_TO_PARK_POSITION:
                        default:
                            // With the cap parked, every can closes it here when the setting is
                            // CAP_CLOSE_AFTER. Any other setting reports nothing to do.
                            if (this._Parent.CastedDispenserFeatures.CastedCapSettings.CloseCapBehaviourAfterDispense == E_InRemoveCanCloseCapBehaviour.CAP_CLOSE_AFTER)
                            {
                                result = await this.CloseCapAsync();
                            }
                            else
                            {
                                result = E_DispenserOperationResult.NO_WAITING_CAN;
                            }
                            break;
                    }
                }

                // As in the other steps, only NO_WAITING_CAN and SUCCESS are logged at debug
                // level, and the result is returned either way.
                if (result == E_DispenserOperationResult.NO_WAITING_CAN || result == E_DispenserOperationResult.SUCCESS)
                {
                    this._Log.Debug(String.Format("Perform after remove can operations: Result = {0}", result));
                }
                else
                {
                    this._Log.Warn(String.Format("Perform after remove can operations: Result = {0}", result));
                }
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }

            return result;
        }
    }
}
