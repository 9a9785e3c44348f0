using System.Collections.Generic;
using System.Threading.Tasks;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the commands of a dispenser.
    /// </summary>
    public interface IDispenserCommands
    {
        /// <summary>
        /// Opens the cap.
        /// </summary>
        E_DispenserOperationResult OpenCap();

        /// <summary>
        /// Opens the cap asynchronous.
        /// </summary>
        Task<E_DispenserOperationResult> OpenCapAsync();

        /// <summary>
        /// Closes the cap.
        /// </summary>
        E_DispenserOperationResult CloseCap();

        /// <summary>
        /// Closes the cap asynchronous.
        /// </summary>
        Task<E_DispenserOperationResult> CloseCapAsync();

        /// <summary>
        /// Moves the elevator up.
        /// </summary>
        E_DispenserOperationResult MoveElevatorUp();

        /// <summary>
        /// Moves the elevator up asynchronous.
        /// </summary>
        Task<E_DispenserOperationResult> MoveElevatorUpAsync();

        /// <summary>
        /// Moves the elevator down.
        /// </summary>
        E_DispenserOperationResult MoveElevatorDown();

        /// <summary>
        /// Moves the elevator down asynchronous.
        /// </summary>
        Task<E_DispenserOperationResult> MoveElevatorDownAsync();

        /// <summary>
        /// Moves the elevator at the given position.
        /// </summary>
        /// <param name="pMm"></param>
        E_DispenserOperationResult MoveElevatorAt(double pMm);

        /// <summary>
        /// Moves the elevator at the given position asynchronous.
        /// </summary>
        /// <param name="pMm"></param>
        Task<E_DispenserOperationResult> MoveElevatorAtAsync(double pMm);

        /// <summary>
        /// Dispenses the can.
        /// </summary>
        /// <param name="pCan"></param>
        void DispenseCan(IDispensingCan pCan);

        /// <summary>
        /// Dispenses the can asynchronous.
        /// </summary>
        /// <param name="pCan"></param>
        Task DispenseCanAsync(IDispensingCan pCan);

        /// <summary>
        /// Dispenses the given can item circuits.
        /// </summary>
        /// <param name="pArgs"></param>
        E_DispenserOperationResult DispenseCanItemCircuits(IEnumerable<IDispensingCanItemCircuit> pArgs);

        /// <summary>
        /// Dispenses the given can item circuits asynchronous.
        /// </summary>
        /// <param name="pArgs"></param>
        Task<E_DispenserOperationResult> DispenseCanItemCircuitsAsync(IEnumerable<IDispensingCanItemCircuit> pArgs);

        /// <summary>
        /// Performs the operations before a can is placed.
        /// </summary>
        /// <param name="pCan"></param>
        E_DispenserOperationResult PerformBeforePlaceCanOperations(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations before a can is placed asynchronous.
        /// </summary>
        /// <param name="pCan"></param>
        Task<E_DispenserOperationResult> PerformBeforePlaceCanOperationsAsync(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations after a can is placed.
        /// </summary>
        /// <param name="pCan"></param>
        E_DispenserOperationResult PerformAfterPlaceCanOperations(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations after a can is placed asynchronous.
        /// </summary>
        /// <param name="pCan"></param>
        Task<E_DispenserOperationResult> PerformAfterPlaceCanOperationsAsync(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations before a can is removed.
        /// </summary>
        /// <param name="pCan"></param>
        E_DispenserOperationResult PerformBeforeRemoveCanOperations(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations before a can is removed asynchronous.
        /// </summary>
        /// <param name="pCan"></param>
        Task<E_DispenserOperationResult> PerformBeforeRemoveCanOperationsAsync(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations after a can is removed.
        /// </summary>
        /// <param name="pCan"></param>
        E_DispenserOperationResult PerformAfterRemoveCanOperations(IDispensingCan pCan);

        /// <summary>
        /// Performs the operations after a can is removed asynchronous.
        /// </summary>
        /// <param name="pCan"></param>
        Task<E_DispenserOperationResult> PerformAfterRemoveCanOperationsAsync(IDispensingCan pCan);

        /// <summary>
        /// Aborts the current operation.
        /// </summary>
        void Abort();

        /// <summary>
        /// Aborts the current operation asynchronous.
        /// </summary>
        Task AbortAsync();
    }
}
