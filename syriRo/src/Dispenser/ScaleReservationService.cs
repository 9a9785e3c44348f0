/*
 * Tracks which dispensing boards have reserved a shared scale and pushes the scale's current
 * weight to each of them over the board command driver. Adding the first reservation connects the
 * scale driver and subscribes to its weight-changed event. Removing the last one disconnects it
 * and unsubscribes. Each weight change starts at most one background pass, which writes a
 * per-board weight and steadiness value under a read lock and updates dispensed amounts. Adding
 * and removing take the write lock, so they never overlap a pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using velveVex;
using System.Threading;
using hDefaultScalePCL;
using syriRo.Protocol;
using hDispenserInterfaces;
using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;

namespace syriRo.Dispenser
{
    public class ScaleReservationService
    {
        #region Last Fields
        /// <summary>
        /// Static, so every instance shares one logger, reassigned by each constructor.
        /// </summary>
        protected static velveVex.ILog _Log;
        protected SAETPCPRev1Dispenser _ParentDispenser;
        protected List<ScaleReservation> _ReservationList;
        /// <summary>
        /// Static, so reservation changes and weight passes are serialized across all instances,
        /// not only within one dispenser.
        /// </summary>
        protected static ReaderWriterLockSlim _Locker = new ReaderWriterLockSlim();
        E_ScaleReservationServiceStatus _Status;
        /// <summary>
        /// Set when a weight-changed event starts a background pass and cleared when that pass
        /// ends; events arriving in between start no new pass.
        /// </summary>
        volatile bool _IsWritingWeights;
        #endregion

        public ScaleReservationService( SAETPCPRev1Dispenser pParentDispenser )
        {
            _Log = velveVex.LogManager.GetLogger( this.GetType().Name ) ;
            _ParentDispenser = pParentDispenser;
        }

        #region Last Properties
        public SAETPCPRev1Dispenser ParentDispenser
        {
            get
            {
                return _ParentDispenser;
            }
        }
        /// <summary>
        /// Resolves the driver for the current mode: calibration and test use their own driver when
        /// the parent has one and fall back to the dispense driver otherwise; any other status also
        /// uses the dispense driver.
        /// </summary>
        public IDefaultScale ScaleDrv
        {
            get
            {
                if ( _ParentDispenser == null )
                    return null;

                switch ( Status )
                {
                    case E_ScaleReservationServiceStatus.Dispense:
                        return _ParentDispenser.DispenseScaleDrv;
                    case E_ScaleReservationServiceStatus.Calibration:
                        // A null calibration driver means calibration runs on the dispense scale.
                        if ( _ParentDispenser.CalibrationScaleDrv != null )
                            return _ParentDispenser.CalibrationScaleDrv;
                        else
                            return _ParentDispenser.DispenseScaleDrv;
                    case E_ScaleReservationServiceStatus.Test:
                        if ( _ParentDispenser.DispensesTestScaleDrv != null )
                            return _ParentDispenser.DispensesTestScaleDrv;
                        else
                            return _ParentDispenser.DispenseScaleDrv;
                }

                return _ParentDispenser.DispenseScaleDrv;
            }
        }
        public List<ScaleReservation> ReservationList
        {
            get
            {
                return _ReservationList;
            }
        }

        public E_ScaleReservationServiceStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // The comparison only skips assigning an equal value; nothing else reacts to the
                // change.
                if ( value != _Status )
                    _Status = value;
            }
        }
        #endregion

        /// <summary>
        /// Ajoute une demande de réservation
        /// </summary>
        /// <param name="pNewReservation"></param>
        /// <returns>Indique si la réservation a été ajoutée</returns>
        public bool ConnectForNewReservation( ScaleReservation pNewReservation )
        {
            // Stays false when the scale is already connected, and becomes true only once the
            // reservation is actually added below.
            bool aResult = false ;
            _Locker.EnterWriteLock();

            try
            {
                if ( ScaleDrv == null )
                {
                    _Log.Warn( "Cannot add a reservation, ScaleDrv is null" ) ;
                }
                else
                {
                    // Connects only when needed, so the weight handler is subscribed once per
                    // connection rather than once per reservation.
                    if (ScaleDrv.ScaleMode != E_ScaleMode.ConnectedMode)
                    {
                        _Log.DebugFormat( "Scale {0} connection started for new reservation: {1}", ScaleDrv.ScaleCode, pNewReservation.ReservationLogInfo );
                        aResult = ScaleDrv.Connect();
                        if ( aResult )
                        {
                            ScaleDrv.ScaleWeightChanged += ScaleDrv_ScaleWeightChanged;
                            _Log.Debug("Scale connected");
                        }
                        else
                        {
                            _Log.Warn("Scale connection failed");
                        }
                    }

                    // Checked again instead of relying on Connect's result: the reservation is
                    // added whenever the driver ends up connected, whether it was already
                    // connected or has just been connected.
                    if ( ScaleDrv.ScaleMode == E_ScaleMode.ConnectedMode )
                    {
                        pNewReservation.Parent = this;
                        // The list is created on the first reservation and set back to null when
                        // the last one is removed.
                        if ( _ReservationList == null )
                            _ReservationList = new List<ScaleReservation>();
                        _ReservationList.Add( pNewReservation );
                        _Log.DebugFormat( "Reservation added: {0}", pNewReservation.ReservationLogInfo );
                        aResult = true;
                    }
                }
            }
            catch ( Exception ex  )
            {
                _Log.Error( "Runtime error", ex ) ;
                throw;
            }
            finally
            {
                _Locker.ExitWriteLock();
            }

            // Runs after the write lock is released, because the pass takes the read lock; it
            // gives the new board a weight without waiting for the next weight change. The
            // returned task is not awaited.
            try
            {
                if ( aResult )
                    SendWeightToReservedBoards();
            }
            catch ( Exception ex )
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

            return aResult;
        }


        /// <summary>
        /// Supprime une demande de réservation
        /// </summary>
        /// <param name="pReservation"></param>
        /// <returns>Indique si la carte de pesée doit toujours être connectée</returns>
        public bool RemoveReservation( ScaleReservation pReservation )
        {
            try
            {
                _Locker.EnterWriteLock();

                try
                {
                    // Removing the last entry tears down the connection: the list becomes null,
                    // the driver is disconnected and the weight handler is unsubscribed.
                    _ReservationList.Remove( pReservation );
                    if ( _ReservationList.Count == 0 )
                    {
                        _ReservationList = null;
                        // ScaleDrv is resolved again from the current Status, so it is the driver
                        // for the present mode.
                        if ( ScaleDrv != null && ScaleDrv.ScaleMode == E_ScaleMode.ConnectedMode )
                        {
                            ScaleDrv.Disconnect();
                            ScaleDrv.ScaleWeightChanged -= ScaleDrv_ScaleWeightChanged;
                        }
                    }
                    _Log.DebugFormat("Reservation removed: {0}, IsLastReservation={1}", pReservation.ReservationLogInfo, _ReservationList == null );
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
                finally
                {
                    _Locker.ExitWriteLock();
                }

                // Read after the lock is released; true means other reservations still keep the
                // scale connected.
                return ScaleDrv != null && ScaleDrv.ScaleMode == E_ScaleMode.ConnectedMode;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }


        void ScaleDrv_ScaleWeightChanged( object sender, ScaleWeightChangedEventArgs pArgs )
        {
            try
            {
                // Collapses bursts of weight changes into one pass; changes that arrive while a
                // pass runs are dropped, and the next change after it finishes starts a new one.
                if ( ! _IsWritingWeights )
                {
                    _IsWritingWeights = true;
                    // The pass runs on the thread pool so the driver's event thread is not blocked
                    // by board writes.
                    System.Threading.Tasks.Task.Run( () => SendWeightToReservedBoards() );
                }
            }
            catch ( Exception ex  )
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        async Task SendWeightToReservedBoards()
        {
            // Makes sure the rest of the method runs asynchronously, even when it is called
            // directly from ConnectForNewReservation.
            await System.Threading.Tasks.Task.Yield(); 

            try
            {
                _Locker.EnterReadLock();

                // Only reservations whose type is not None get weights, and each one is handled in
                // parallel. The scale must still be connected, because a removal may have
                // disconnected it before this pass took the lock.
                if ( ReservationList != null && ScaleDrv != null && ScaleDrv.ScaleMode == E_ScaleMode.ConnectedMode )
                {
                    // Rev1: Parallel.ForEach : not limited with QuadCore I7 processor ( 8 task in parallle )
                    Parallel.ForEach( ReservationList.Where( item => { return item.ReservationType != ScaleReservation.E_ScaleReservationType.None; } ),
                                                                            item =>
                        {
                             // The board's reference circuit is the one with the highest expected
                             // stop point. With stop points 12.0, 30.5 and 30.5 the strict
                             // comparison keeps index 1, the first of the tied highest values.
                             TELREVEXGravimetricDispensingItemCircuit aSingleBoardGravimetricDispensingItem = null;
                             int aScaleDigits = ScaleDrv.ScaleDigits;
                            if ( item.SingleBoardGravimetricDispensingItem != null && item.SingleBoardGravimetricDispensingItem.Count > 0 )
                            {
                                aSingleBoardGravimetricDispensingItem = item.SingleBoardGravimetricDispensingItem[ 0 ];
                                for ( int i = 0 ; i < item.SingleBoardGravimetricDispensingItem.Count ; i++ )
                                {
                                    if ( item.SingleBoardGravimetricDispensingItem[ i ].ExpectedAmount.ExpectedStopPointG > aSingleBoardGravimetricDispensingItem.ExpectedAmount.ExpectedStopPointG )
                                        aSingleBoardGravimetricDispensingItem = item.SingleBoardGravimetricDispensingItem[ i ];
                                }
                                // The reference circuit's digit count overrides the scale's own,
                                // so the board weight is encoded as that circuit expects.
                                aScaleDigits = aSingleBoardGravimetricDispensingItem.ExpectedAmount.ScaleWeightDigits;
                            }

                            int aWeightInt = 0;
                            bool aIsWeightSteady = false;
                            bool aShouldReportSended = false;
                            // Once the weight passes the reference stop point and the circuit asks
                            // for it, the board is sent the stop point itself, marked steady. For
                            // example, with stop point 30.5 and scale reading 31.2, 30.5 is
                            // written, so the board never sees the overshoot.
                            if ( aSingleBoardGravimetricDispensingItem != null && aSingleBoardGravimetricDispensingItem.ExpectedAmount.StopSendWeightAfterStopPoint && ScaleDrv.CurrentScaleWeight > aSingleBoardGravimetricDispensingItem.ExpectedAmount.ExpectedStopPointG )
                            {
                                aWeightInt = TELREVEXDefault.ConvertGToBoardWeight( aSingleBoardGravimetricDispensingItem.ExpectedAmount.ExpectedStopPointG, aScaleDigits );
                                aIsWeightSteady = true;
                                aShouldReportSended = true;
                            }
                            else
                            {
                                aWeightInt = TELREVEXDefault.ConvertGToBoardWeight( ScaleDrv.CurrentScaleWeight, aScaleDigits );
                                aIsWeightSteady = ScaleDrv.IsSteady;
                            }

                            // Boards get integer weights converted with the digit count chosen
                            // above, plus the steadiness flag.
                            TELREVEXWriteScaleWeightArgs aWriteScaleWeightArgs = new TELREVEXWriteScaleWeightArgs() { BoardIndex = item.BoardIndex, ScaleWeight = aWeightInt, IsWeightSteady = aIsWeightSteady };

                            // Writes only when the integer weight or the steadiness differs from
                            // the last successful write; a change smaller than one board unit
                            // causes no traffic.
                            if ( item.LastWrittenWeightArgs == null ||
                                 item.LastWrittenWeightArgs.ScaleWeight != aWeightInt || item.LastWrittenWeightArgs.IsWeightSteady != aIsWeightSteady )
                                
                            {
                                // The last-written values are updated only on an OK reply, so a
                                // failed write is retried on the next pass even if the weight is
                                // unchanged.
                                if ( ParentDispenser.BoardCmdDrv.WriteArea( aWriteScaleWeightArgs ).ErrorCode == E_TelrevexSTMErrorCodes.OK )
                                {
                                    if ( aShouldReportSended && aSingleBoardGravimetricDispensingItem != null )
                                    {
                                        // Records when the clamped stop-point weight reached the
                                        // board. Later passes produce the same clamped value and
                                        // skip the write, so this time is not overwritten.
                                        aSingleBoardGravimetricDispensingItem.ParentDispensingCanItemCircuit.TerminatedDateTime = DateTime.Now;
                                    }
                                    item.LastWrittenWeightArgs = aWriteScaleWeightArgs;
                                    item.LastWrittenWeightDateTime = DateTime.Now;
                                    _Log.DebugFormat( "WriteScaleWeight on board {0}, Weight={1}, IsSteady={2}", item.BoardIndex, aWeightInt, aIsWeightSteady );
                                }
                                else
                                {
                                    _Log.WarnFormat( "WriteScaleWeight failed on board {0}, Weight={1}, IsSteady={2}", item.BoardIndex, aWeightInt, aIsWeightSteady );
                                }
                            }

                            // Runs on every pass for all circuits of the board, whether or not a
                            // write happened, so dispensed amounts follow the scale even when the
                            // board value is unchanged.
                            if ( item.SingleBoardGravimetricDispensingItem != null )
                            {
                                foreach ( TELREVEXGravimetricDispensingItemCircuit aSingleBoardGravimetricDispensingItemCircuit in item.SingleBoardGravimetricDispensingItem )
                                {
                                    if ( aSingleBoardGravimetricDispensingItemCircuit?.ParentDispensingCanItemCircuit != null && !aSingleBoardGravimetricDispensingItemCircuit.ReportRead )
                                    {
                                        // Circuits whose report is already read keep their final
                                        // amount; the others recompute dispensed grams from the
                                        // current scale weight.
                                        aSingleBoardGravimetricDispensingItemCircuit.ParentDispensingCanItemCircuit.Amount.DispensedAmount.G = aSingleBoardGravimetricDispensingItemCircuit.ExpectedAmount.GetDispensedAmountG( ScaleDrv.CurrentScaleWeight );
                                        // Raising CurrentLevel on the canister's local data lets
                                        // anything bound to that property refresh the level.
                                        if ( aSingleBoardGravimetricDispensingItemCircuit?.ParentDispensingCanItemCircuit?.Circuit?.ParentCanister?.LocalData != null )
                                        {
                                            ( aSingleBoardGravimetricDispensingItemCircuit.ParentDispensingCanItemCircuit.Circuit.ParentCanister.LocalData as hCanisterLocalData ).OnPropertyChanged( "CurrentLevel" );
                                        }
                                    }
                                }
                            }

                        });
                }
            }
            catch ( Exception ex )
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
            finally
            {
                // The read lock is released before the flag is cleared, so an event-triggered pass
                // starting next finds the lock free.
                _Locker.ExitReadLock();
                _IsWritingWeights = false;
            }
        }
    }
}
