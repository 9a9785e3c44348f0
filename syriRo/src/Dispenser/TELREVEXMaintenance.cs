/*
 * Holds the maintenance operations of one dispenser as an observable list whose members are chosen
 * by the parent's features, and fans each bulk call out to every operation. Load, Save and
 * ResetCanBeExpiredManagement loop over the items and only merge their results or log their
 * errors. DataPath is kept here and copied into each item's FilePath when it changes. IsNeeded is
 * recomputed on every read, and a change of it is announced whenever the collection changes.
 */
using System;
using System.Linq;
using hStorageManagementPCL;
using System.ComponentModel;

using hCommunicationProtocol.TELREVEX;
using hTimers;
using velveVex;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace syriRo.Dispenser
{
    #region TELREVEXMaintenance
    /// <summary>
    /// Represents an Observable list of TELREVEX Maintenance operation
    /// </summary>
    public class TELREVEXMaintenance : ObservableCollection<TELREVEXMaintenanceOperation>
    {
        #region Properties
        private ILog _Log = null;
        private SAETPCPRev1Dispenser _Parent = null;
        private string _DataPath = "";
        #endregion

        #region Constructors
        public TELREVEXMaintenance(SAETPCPRev1Dispenser pParent)
        {
            Initialize(pParent);
        }
        #endregion

        #region Accessors
        public SAETPCPRev1Dispenser Parent
        {
            get
            {
                return _Parent;
            }
        }

        /// <summary>
        /// Get or Set the data path
        /// </summary>
        public string DataPath
        {
            get
            {
                return _DataPath;
            }
            set
            {
                // Assigning the current value raises no event and pushes nothing to the items.
                // Since the field starts as an empty string, assigning an empty string first does
                // nothing.
                if (value != _DataPath)
                {
                    _DataPath = value;
                    OnPropertyChanged("DataPath");

                    // Repush to all
                    foreach (var item in this)
                    {
                        // Items added after the last change keep whatever FilePath they had; only
                        // the items present at assignment time are updated.
                        item.FilePath = this._DataPath;
                    }
                }
            }
        }

        public bool IsNeeded
        {
            get
            {
                // True as soon as one item requires execution; an empty list gives false.
                return this.Count(item => item.ExecutionRequired) > 0;
            }
        }
        #endregion

        #region Methods
        private void Initialize(SAETPCPRev1Dispenser pParent)
        {
            try
            {
                // The logger is created first so the catch block below can use it even if a later
                // step fails.
                _Log = LogManager.GetLogger(this.GetType().Name);

                _Parent = pParent;

                // Subscribing before the Adds makes each of the two Adds raise an IsNeeded change.
                // Changes inside an item do not pass through this handler.
                this.CollectionChanged += new NotifyCollectionChangedEventHandler(TELREVEXMaintenance_CollectionChanged);

                // Without the cap feature the list stays empty, so Load and Save return true and
                // IsNeeded is false.
                if (pParent.Features.HasCap)
                {
                    this.Add(new TELREVEXMaintenanceOperation(this) { Type = E_TELREVEXMaintenanceOperationType.WetCapSponge });
                    this.Add(new TELREVEXMaintenanceOperation(this) { Type = E_TELREVEXMaintenanceOperationType.CleanCap });
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Rethrowing makes the constructor fail rather than leave a half-built list.
                throw;
            }
        }

        public bool Load()
        {
            bool bResult = true;
            try
            {
                foreach (var item in this)
                {
                    // The loop keeps going after a failed item, so every item is tried; one false
                    // makes the whole result false.
                    if (!item.Load())
                    {
                        bResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // An exception ends the loop, so items after the throwing one are not loaded.
                bResult = false;
            }
            return bResult;
        }

        public bool Save()
        {
            bool bResult = true;
            try
            {
                foreach (var item in this)
                {
                    if (!item.Save())
                    {
                        bResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // As in Load, items after a throwing one are not saved.
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Reset the can been expired management : 
        /// Manage this when transaction is End, Pay, Cancel or Fail
        /// </summary>
        public void ResetCanBeExpiredManagement()
        {
            try
            {
                foreach (var item in this)
                {
                    item.ResetCanBeExpiredManagement();
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; items after the throwing one are not reset, and the
                // caller is not told.
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Events
        void TELREVEXMaintenance_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsNeeded");
        }
        #endregion

        #region Events management
        private void OnPropertyChanged(string pPropertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(pPropertyName));
        }
        #endregion
    }
    #endregion
}
