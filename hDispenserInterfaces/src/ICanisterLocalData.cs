using System;
using System.Collections.Generic;
using System.Linq;
using hStorageManagementPCL;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines the stored data for a canister
    /// </summary>
    public interface ICanisterLocalData : IStorableBaseItem, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The parent ICanister.
        /// </summary>
        ICanister Parent { get; set; }

        /// <summary>
        /// Gets the not reserved current level.
        /// </summary>
        double NotReservedCurrentLevel { get; }

        /// <summary>
        /// The current level reserved.
        /// </summary>
        double WithoutReservationCurrentLevel { get; }

        /// <summary>
        /// The current Ml contained in the parent canister.
        /// </summary>
        double CurrentLevel { get; set; }

        /// <summary>
        /// CurrentLevel is expressed in %. 
        /// </summary>
        double CurrentLevelPerc { get; set; }

        /// <summary>
        /// The available level contained in the parent canister.
        /// </summary>
        double AvailableLevel { get; }

        /// <summary>
        /// Gets the status of the level.
        /// </summary>
        E_CanisterLevelStatus LevelStatus { get; }

        /// <summary>
        /// The defined total steps for parent canister.
        /// </summary>
        int TotalSteps { get; set; }

        /// <summary>
        /// The number of current related batch.
        /// </summary>
        string CurrentBatch { get; set; }

        /// <summary>
        /// Gets or sets the last movement date time.
        /// </summary>
        DateTime LastMovementDateTime { get; set; }

        /// <summary>
        /// The data of the last fill up operation.
        /// </summary>
        ICanisterLastFillUpData LastFillUp { get; set; }

        /// <summary>
        /// Updates the last movement date time.
        /// </summary>
        /// <returns></returns>
        void HasDispensed(ICircuit pCircuit, double pMl);

        /// <summary>
        /// Adds or subtracts a specified amount, expressed as a ml.
        /// </summary>
        /// <param name="pMl">280 = add 280ml, -280 = subtract 280 ml</param>
        /// <returns>Returns the Real Added Amount. This method avoids to add quantities if the max level per canister has been reached.</returns>
        double FillUp(double pMl);

        /// <summary>
        /// Adds or subtracts a specified amount, expressed as a ml.
        /// </summary>
        /// <param name="pMl">280 = add 280ml, -280 = subtract 280 ml</param>
        /// <param name="pCurrentBatch">Current Batch of this level.</param>
        /// <returns>Returns the Real Added Ml. This method avoids to add quantities if the max level per canister has been reached.</returns>
        double FillUp(double pMl, string pCurrentBatch);

        /// <summary>
        /// Adds or subtracts a specified amount, expressed as a g.
        /// </summary>
        /// <param name="pG">280 = add 280g, -280 = subtract 280 g</param>
        /// <returns></returns>
        double FillUpG(double pG);

        /// <summary>
        /// Adds or subtracts a specified amount, expressed as a g.
        /// </summary>
        /// <param name="pG">280 = add 280g, -280 = subtract 280 g</param>
        /// <param name="pCurrentBatch">Current Batch of this level.</param>
        /// <returns></returns>
        double FillUpG(double pG, string pCurrentBatch);

        /// <summary>
        /// Sets the level to the required amount.
        /// </summary>
        /// <param name="pMl">The p ml.</param>
        /// <returns>The level set.</returns>
        double SetLevel(double pMl);

        /// <summary>
        /// Sets the level to the required amount.
        /// </summary>
        /// <param name="pMl">The p ml.</param>
        /// <param name="pCurrentBatch">Current Batch of this level.</param>
        /// <returns>The level set.</returns>
        double SetLevel(double pMl, string pCurrentBatch);

        /// <summary>
        /// Sets the level to the required amount.
        /// </summary>
        /// <param name="pG">The p g.</param>
        /// <returns>The level set.</returns>
        double SetLevelG(double pG);

        /// <summary>
        /// Sets the level to the required amount.
        /// </summary>
        /// <param name="pG">The p g.</param>
        /// <param name="pCurrentBatch">Current Batch of this level.</param>
        /// <returns>The level set.</returns>
        double SetLevelG(double pG, string pCurrentBatch);

        /// <summary>
        /// Sets the level to full level.
        /// </summary>
        /// <returns>The new level</returns>
        double SetLevelFull();

        /// <summary>
        /// Sets the level to full level.
        /// </summary>
        /// <param name="pCurrentBatch">Current Batch of this level.</param>
        /// <returns>The new level</returns>
        double SetLevelFull(string pCurrentBatch);

        /// <summary>
        /// Sets the level to zero.
        /// </summary>
        /// <returns></returns>
        double SetLevelEmpty();

        /// <summary>
        /// Sets the level to zero.
        /// </summary>
        /// <param name="pCurrentBatch">Current Batch of this level.</param>
        /// <returns></returns>
        double SetLevelEmpty(string pCurrentBatch);

        /// <summary>
        /// Gets the time elapsed from the last movement.
        /// </summary>
        /// <returns></returns>
        TimeSpan GetTimeFromLastMovement { get; }

        /// <summary>
        /// Returns True if the canister can dispense, False if is empty
        /// </summary>
        /// <returns></returns>
        bool CanDispense();

        /// <summary>
        /// Returns True if the canister can dispense the given amount, False if not
        /// </summary>
        /// <returns></returns>
        bool CanDispense(double pML);

        /// <summary>
        /// Adds a IDispensingCanItemCircuit that is reserved to this canister.
        /// </summary>
        /// <param name="pReservation">The p reservation.</param>
        void AddReservation(IDispensingCanItemCircuit pReservation);

        /// <summary>
        /// Commits the reservation and removes the correct amount from the reservation
        /// </summary>
        /// <param name="pReservation">The p reservation.</param>
        void CommitReservation(IDispensingCanItemCircuit pReservation);

        /// <summary>
        /// Gets all reservations related to this canister.
        /// </summary>
        /// <returns></returns>
        IEnumerable<IDispensingCanItemCircuit> GetReservations();

        /// <summary>
        /// Adds the fill up during dispense reservation.
        /// </summary>
        /// <param name="pReservation">The p reservation.</param>
        void AddFillUpDuringDispenseReservation(ICanisterFillUpDuringDispenseReservation pReservation);

        /// <summary>
        /// Commits the fill up during dispense reservation.
        /// </summary>
        /// <param name="pCanItem">The p can item.</param>
        void CommitFillUpDuringDispenseReservation(IDispensingCanItem pCanItem);

        /// <summary>
        /// Commits the fill up during dispense reservation.
        /// </summary>
        /// <param name="pReservation">The p reservation.</param>
        void CommitFillUpDuringDispenseReservation(ICanisterFillUpDuringDispenseReservation pReservation);

        /// <summary>
        /// Gets all the fillup reservations.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ICanisterFillUpDuringDispenseReservation> GetFillUpDuringDispenseReservations();

        /// <summary>
        /// Gets all the fillup reservations for the given canitem.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ICanisterFillUpDuringDispenseReservation> GetFillUpDuringDispenseReservations(IDispensingCanItem pCanItem);

        /// <summary>
        /// Clear all Fillup reservations.
        /// </summary>
        void ClearFillUpDuringDispenseReservations();

    }
}
