using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Threading.Tasks;

using velveVex;
using hUnitConverter;
using hCommunicationProtocol;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Canister list of one dispenser. Each added canister is initialised with this list, and
    /// adding one marks every canister for overwrite. Bulk load and save go on after a single
    /// failure and report it through the return value.
    /// </summary>
    public class hCanisters : ObservableCollection<ICanister>, ICanisters
    {
        #region Fields

        protected ILog _Log = null;
        private IDispenser _Parent = null;

        #endregion

        #region Constructors

        public hCanisters(IDispenser pParent)
            : base()
        {
            Initialize(pParent);
        }

        #endregion

        #region Proprietes

        #region IStorableItemList

        /// <summary>
        /// parent dispenser
        /// </summary>
        public IDispenser Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so assigning the same dispenser
                // is silent.
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }

        #endregion

        #endregion

        #region Methodes

        /// <summary>
        /// initialize current instance canister list
        /// </summary>
        /// <param name="pParent">IDispenser</param>
        private void Initialize(IDispenser pParent)
        {
            try
            {
                _Log = LogManager.GetLogger("hCanisters");
                _Parent = pParent;

                _Log.Debug("New instance");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // Setup failures are rethrown so construction fails instead of producing a list
                // without a logger.
                throw;
            }
        }

        /// <summary>
        /// get new canister instance
        /// </summary>
        /// <returns>new instance</returns>
        protected virtual ICanister GetNewCanisterInstance()
        {
            // Derived lists override this so that InitCanisters creates their own canister type.
            return new hCanister();
        }

        /// <summary>
        /// load all canister list
        /// </summary>
        /// <returns>true if succeded</returns>
        public bool LoadAll()
        {
            return LoadAll(true, true, true);
        }

        /// <summary>
        /// load all canisters list
        /// </summary>
        /// <param name="pSettings">load settings</param>
        /// <param name="pLocalData">load local data</param>
        /// <param name="pAssociation">load association</param>
        /// <returns>true if succeded</returns>
        public bool LoadAll(bool pSettings, bool pLocalData, bool pAssociation)
        {
            //variables
            bool _Return = true;

            // An exception stops the loop and leaves any remaining canisters unloaded, and the
            // result is false.
            try
            {
                //read all canisters
                foreach (ICanister _OneItem in this)
                {
                    //read item
                    if (!_OneItem.Load(pSettings, pLocalData, pAssociation))
                    {
                        _Return = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }

            //return
            return _Return;
        }

        /// <summary>
        /// save all canisters list
        /// </summary>
        /// <returns>true if succeded</returns>
        public bool SaveAll()
        {
            return SaveAll(true, true, true);
        }

        /// <summary>
        /// save all canisters list
        /// </summary>
        /// <param name="pSettings">save settings</param>
        /// <param name="pLocalData">save local data</param>
        /// <param name="pAssociation">save association</param>
        /// <returns>true if succeded</returns>
        public bool SaveAll(bool pSettings, bool pLocalData, bool pAssociation)
        {
            //variables
            bool _Return = true;

            // An exception stops the loop and leaves any remaining canisters unsaved, and the
            // result is false.
            try
            {
                //save all canisters
                foreach (ICanister _OneItem in this)
                {
                    //save item
                    if (!_OneItem.Save(pSettings, pLocalData, pAssociation))
                    {
                        _Return = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }

            //return
            return _Return;
        }

        /// <summary>
        /// initialize canisters list
        /// </summary>
        /// <returns>true if succeded</returns>
        public bool InitCanisters()
        {
            return InitCanisters(false);
        }

        /// <summary>
        /// initialize canisters list
        /// </summary>
        /// <param name="pSave">allow save</param>
        /// <returns>true if succeded</returns>
        public bool InitCanisters(bool pSave)
        {
            //variables
            bool _Return = false;

            try
            {
                // The target count comes from the parent's features. A null parent or null
                // features ends up logged, with false returned.
                _Return = InitCanisters(_Parent.Features.NOfCircuits, pSave);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }

            //return
            return _Return;
        }

        /// <summary>
        /// initialize canisters list
        /// </summary>
        /// <param name="pNumberOfCanisters">number of canisters to add</param>
        /// <returns>true if succeded</returns>
        public bool InitCanisters(int pNumberOfCanisters)
        {
            return InitCanisters(pNumberOfCanisters, true);
        }

        /// <summary>
        /// initialize canisters list
        /// </summary>
        /// <param name="pNumberOfCanisters">number of canisters to add</param>
        /// <param name="pSave">allow save</param>
        /// <returns>true if succeded</returns>
        public bool InitCanisters(int pNumberOfCanisters, bool pSave)
        {
            //variables
            bool _Return = false;

            try
            {
                //validate save
                if (pSave && Count > 0)
                {
                    //save items
                    SaveAll();
                }

                //init
                if (Count < pNumberOfCanisters)
                {
                    for (int _Index = Count; _Index < pNumberOfCanisters; _Index++)
                    {
                        //add a new canister
                        Add(GetNewCanisterInstance());
                    }
                }
                else
                {
                    // Removes from the highest index down so RemoveAt never shifts a canister that
                    // is still to be visited. For example, shrinking 8 to 6 handles index 7 and
                    // then index 6.
                    for (int _Index = Count - 1; _Index >= pNumberOfCanisters; _Index--)
                    {
                        //reset canister association
                        this[_Index].Association.Reset(true);

                        //clear canister circuits
                        this[_Index].Settings.Circuits.Clear();
                        // Each removed canister has its association reset, its circuits cleared
                        // and its agitation group set to -1. It is saved before removal, so
                        // storage keeps an unused state for it rather than its last configuration.
                        this[_Index].Settings.AgitationGroupIndex = -1;

                        //save canister
                        ((IStorableItemList)this[_Index]).Save();

                        //remove canister
                        this.RemoveAt(_Index);
                    }
                }

                //load canisters
                _Return = LoadAll();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }

            //return
            return _Return;
        }

        /// <summary>
        /// return the canister with pIndex
        /// </summary>
        /// <param name="pIndex">index to look for</param>
        /// <returns>found item or null</returns>
        public ICanister GetCanisterByIndex(int pIndex)
        {
            //variables
            ICanister _Return = null;

            try
            {
                // This matches the canister's Index property, not its list position. With
                // duplicates the first one wins, and when none match it returns null.
                _Return = this.FirstOrDefault(myItem => (myItem.Index.Equals(pIndex)));
            }
            catch (Exception ex)
            {
                _Return = null;
                _Log.Error("Runtime error", ex);
            }

            //return
            return _Return;
        }

        /// <summary>
        /// return a list of concerned canisters
        /// </summary>
        /// <param name="pColorantCode">code used</param>
        /// <returns>list of found canisters</returns>
        public IEnumerable<ICanister> GetCanistersByColorantCode(string pColorantCode)
        {
            try
            {
                // Unassociated canisters are skipped before the code is read. The comparison
                // ignores case under the current culture. ToList returns a snapshot, so later
                // changes to the collection do not alter the result. Errors are logged and
                // rethrown, not swallowed.
                return this.Where(myItem => !myItem.Association.IsNotAssociated && myItem.Association.ColorantCode.Equals(pColorantCode, StringComparison.CurrentCultureIgnoreCase)).ToList();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// return a list of concerned canisters
        /// </summary>
        /// <param name="pColorantID">ID used</param>
        /// <returns>list of found canisters</returns>
        public IEnumerable<ICanister> GetCanistersByColorantID(int pColorantID)
        {
            try
            {
                // Same filtering as the code search, but on the colorant ID.
                return this.Where(myItem => !myItem.Association.IsNotAssociated && myItem.Association.ColorantID.Equals(pColorantID)).ToList();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// return a list of concerned canisters
        /// </summary>
        /// <param name="pColorantID">IColorantIdentification</param>
        /// <returns>list of found canisters</returns>
        public IEnumerable<ICanister> GetCanistersByColorant(IColorantIdentification pColorantID)
        {
            try
            {
                //variables
                IEnumerable<ICanister> _FoundItems = null;

                // When both an ID above zero and a non-empty code are given, both must match. An
                // ID alone searches by ID. Otherwise the search is by code only, so ID 0 with code
                // "X" searches by "X".
                if (pColorantID.ColorantID > 0 && pColorantID.ColorantCode != "")
                {
                    _FoundItems = this.Where(myItem => !myItem.Association.IsNotAssociated && myItem.Association.ColorantID.Equals(pColorantID.ColorantID) && myItem.Association.ColorantCode.Equals(pColorantID.ColorantCode, StringComparison.CurrentCultureIgnoreCase)).ToList();
                }
                else if (pColorantID.ColorantID > 0)
                {
                    _FoundItems = GetCanistersByColorantID(pColorantID.ColorantID);
                }
                else
                {
                    _FoundItems = GetCanistersByColorantCode(pColorantID.ColorantCode);
                }

                //return
                return _FoundItems;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }

        }

        /// <summary>
        /// get canister index from circuit index
        /// </summary>
        /// <param name="pCircuitIndex">index of circuit considered</param>
        /// <returns>index of canister holding the circuit, -1 if not found</returns>
        public int GetIndexFromCircuitIndex(int pCircuitIndex)
        {
            //variables
            int _Return = -1;

            try
            {
                // Both loops stop at the first match, tested through _Return < 0. The value
                // returned is the list position, not the canister's Index property. A canister
                // whose settings or circuits are null is skipped.
                for (int _IndexCanister = 0; _IndexCanister < Count && _Return < 0; _IndexCanister++)
                {
                    if (this[_IndexCanister].Settings != null && this[_IndexCanister].Settings.Circuits != null)
                    {
                        for (int _IndexCircuit = 0; _IndexCircuit < this[_IndexCanister].Settings.Circuits.Count && _Return < 0; _IndexCircuit++)
                        {
                            // This matches the circuit's Settings.Index, not its position within
                            // the canister.
                            if (this[_IndexCanister].Settings.Circuits[_IndexCircuit].Settings.Index == pCircuitIndex)
                            {
                                _Return = _IndexCanister;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = -1;
            }

            //return
            return _Return;
        }

        /// <summary>
        /// on collection changed
        /// </summary>
        /// <param name="e">NotifyCollectionChangedEventArgs</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            try
            {
                //call the base
                base.OnCollectionChanged(e);

                //switch action
                switch (e.Action)
                {
                    // Any add flags every canister, not only the new one, to be overwritten on the
                    // next synchronisation. Other actions do nothing extra.
                    case NotifyCollectionChangedAction.Add:
                        foreach (ICanister _OneItem in this)
                        {
                            ((IStorableItemList)_OneItem).SetChildrenStatus(E_SynchronizableItemStatus.RegisterForOverWrite);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors here are logged and swallowed so the collection change itself still
                // stands.
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// add an item to the collection and initialises it
        /// </summary>
        /// <param name="pItem"></param>
        public void Add(ICanister pItem)
        {
            try
            {
                //call the base
                base.Add(pItem);

                //initialize
                this[this.IndexOf(pItem)].Initialize(this);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// propertyChanged
        /// </summary>
        /// <param name="pPropertyName">name of changed property</param>
        private void OnPropertyChanged(string pPropertyName)
        {
            //call the base
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(pPropertyName));
        }

        /// <summary>
        /// cloning the current instance
        /// </summary>
        /// <returns>cloned object</returns>
        public object Clone()
        {
            //variables
            hCanisters _Return = null;

            try
            {
                //clone
                _Return = new hCanisters(_Parent);
                //clear the cloned instance
                _Return.Clear();

                //clone all items
                foreach (ICanister _OneItem in this)
                {
                    // Goes through Add so each cloned canister is initialised with the clone as
                    // its list and fires the add handling.
                    _Return.Add(_OneItem.Clone());
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);

                // On failure the caller gets null rather than a partly filled clone.
                if (_Return != null)
                {
                    _Return = null;
                }
            }

            //return
            return _Return;
        }

        /// <summary>
        /// Dispose all items
        /// </summary>
        public void Dispose()
        {
            try
            {
                //dispose all canisters
                Parallel.ForEach(this, myItem => { ((IDisposable)myItem).Dispose(); return; });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

    }
}
