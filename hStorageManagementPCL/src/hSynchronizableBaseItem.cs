using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace hStorageManagementPCL
{
    /// <summary>
    /// Rappresenta una classe sincronizzabile esplicitamente con un supporto di memoria
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class hSynchronizableBaseItem<T> : AbstractWithChildsClass<T>, ISynchronizableWithDataValidationBaseItem, IHasAdvancedDataValidationItem where T : ISynchronizableBaseItem
    {
        /// <summary>
        /// Backing field for Status; the property setter carries the notifications, timestamp and
        /// child propagation, so writing this field directly skips all of them.
        /// </summary>
        protected E_SynchronizableItemStatus _Status;
        /// <summary>
        /// Set at construction, so until the first status change it reports when the instance was
        /// created.
        /// </summary>
        protected DateTime _LatestItemStatusChangeDT = DateTime.Now;
        /// <summary>
        /// The constructor fills this with the runtime type's name, which is the derived class name
        /// and not this abstract base.
        /// </summary>
        protected string _ClassName = "";

        /// <summary>
        /// Holds at most one entry per property name, because GetAdvancedDataValidationItems skips
        /// a name already present; the getter hands out this same list, not a copy.
        /// </summary>
        private List<hAdvancedDataValidationMonitoredItem> _AdvancedDataValidationMonitoringItems = new List<hAdvancedDataValidationMonitoredItem>();
        /// <summary>
        /// Guards the full load pass in LoadAdvancedDataValidationItems(false); it stays None if
        /// the manager is missing or disabled, so a later call can still run the pass.
        /// </summary>
        private E_AdvancedDataValidationLoadStatus _AdvancedDataValidationLoadStatus;
        /// <summary>
        /// Guards the child-only load pass, LoadAdvancedDataValidationItems(true), independently of
        /// the full pass, so an instance can run both once.
        /// </summary>
        private E_AdvancedDataValidationLoadStatus _AdvancedDataValidationLoadChildsStatus;
        /// <summary>
        /// Guards RefreshDefaultData so defaults are applied at most once per instance.
        /// </summary>
        private E_AdvancedDataValidationLoadStatus _AdvancedDataValidationRefreshDefaultStatus;
        /// <summary>
        /// True only while GetDefaultDataFromAdvancedDataValidationItems writes a default;
        /// OnPropertyChanged checks it to skip validation and the Modified transition for that
        /// write.
        /// </summary>
        private bool _IsManagingNewDefaultValue;

        /// <summary>
        /// Costruttore di default
        /// </summary>
        public hSynchronizableBaseItem()
        {
            //imposto il nome della classe
            _ClassName = this.GetType().Name;

            //inizializzo il logger
            _Log = velveVex.LogManager.GetLogger(this.ClassName);
        }

        /// <summary>
        /// Variabile che contiene il nome della classe
        /// </summary>
        public virtual string ClassName
        {
            // The constructor already calls this through the logger setup, so an override runs
            // before the derived constructor body and must not rely on fields that body sets.
            get { return _ClassName; }
        }

        /// <summary>
        /// Stato di sincronizzazione dell'oggetto nella sottostante memoria persistente
        /// </summary>
        public virtual E_SynchronizableItemStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                try
                {
                    // Assigning the current status is a no-op: no notifications, no timestamp
                    // change and no propagation to children.
                    if (value != _Status)
                    {
                        // SaveNeeded is captured before the change so a flip can be detected; for
                        // example New to Modified keeps it true and raises nothing, while Modified
                        // to Synchronized turns it false and raises "SaveNeeded".
                        bool myOriginalValue = SaveNeeded;

                        _Status = value;

                        // This goes through the override below; "Status" is excluded by
                        // ChangeStatusToModifiedRequiredForThisProperty, so this notification
                        // cannot set the status to Modified again.
                        OnPropertyChanged("Status");

                        // Updated after the Status notification, so Status listeners still read
                        // the previous timestamp; going through the property also raises its own
                        // notification, which is excluded from the Modified rule.
                        LatestItemStatusChangeDT = DateTime.Now;

                        if (myOriginalValue != SaveNeeded)
                            OnPropertyChanged("SaveNeeded");

                        // if this object has childs, ... //
                        if (this.HasChilds)
                        {
                            // Only loading, load failure, missing default file and Synchronized
                            // are pushed down to every child; New, Modified and any other status
                            // leave children as they are.
                            switch (_Status)
                            {
                                case E_SynchronizableItemStatus.New:
                                    break;

                                case E_SynchronizableItemStatus.LoadingFrom:
                                case E_SynchronizableItemStatus.DefaultDataFileNotFound:
                                case E_SynchronizableItemStatus.LoadFailed:
                                case E_SynchronizableItemStatus.Synchronized:
                                    // ... status of childs ... //
                                    foreach (T myChild in this.Childs)
                                        myChild.Status = _Status;
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown, so callers of the setter still see a
                    // failure from a child's setter or a change handler.
                    this._Log.Error("Runtime error", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// Variabile che indica se gli attributi dell'istanza devono essere salvati nella memoria persistente
        /// </summary>
        public virtual Boolean SaveNeeded
        {
            get
            {
                // Three statuses mean the in-memory state differs from storage; LoadingFrom,
                // LoadFailed and Synchronized do not.
                return _Status == E_SynchronizableItemStatus.New || _Status == E_SynchronizableItemStatus.Modified || _Status == E_SynchronizableItemStatus.DefaultDataFileNotFound;
            }
        }

        /// <summary>
        /// Variabile che indica quando l'ultima modifica dello status è avvenuta
        /// Utile per il salvataggio a intervalli prefissati
        /// </summary>
        public DateTime LatestItemStatusChangeDT
        {
            get
            {
                return _LatestItemStatusChangeDT;
            }
            set
            {
                // Compares full DateTime values, so two changes within the same tick raise no
                // second notification.
                if (value != _LatestItemStatusChangeDT)
                {
                    _LatestItemStatusChangeDT = value;

                    OnPropertyChanged("LatestItemStatusChangeDT");
                }
            }
        }

        /// <summary>
        /// Returns the live list; callers that add or remove entries change what OnPropertyChanged
        /// and RefreshDefaultData see.
        /// </summary>
        public List<hAdvancedDataValidationMonitoredItem> AdvancedDataValidationMonitoringItems
        {
            get
            {
                return _AdvancedDataValidationMonitoringItems;
            }
        }

        /// <summary>
        /// The internal setters on this and the next two guard properties let only this assembly
        /// move a pass between None, Started and Completed.
        /// </summary>
        public E_AdvancedDataValidationLoadStatus AdvancedDataValidationLoadStatus
        {
            get
            {
                return _AdvancedDataValidationLoadStatus;
            }
            internal set
            {
                if (value != _AdvancedDataValidationLoadStatus)
                {
                    _AdvancedDataValidationLoadStatus = value;
                }
            }
        }

        public E_AdvancedDataValidationLoadStatus AdvancedDataValidationLoadChildsStatus
        {
            get
            {
                return _AdvancedDataValidationLoadChildsStatus;
            }
            internal set
            {
                if (value != _AdvancedDataValidationLoadChildsStatus)
                {
                    _AdvancedDataValidationLoadChildsStatus = value;
                }
            }
        }

        public E_AdvancedDataValidationLoadStatus AdvancedDataValidationRefreshDefaultStatus
        {
            get
            {
                return _AdvancedDataValidationRefreshDefaultStatus;
            }
            internal set
            {
                if (value != _AdvancedDataValidationRefreshDefaultStatus)
                {
                    _AdvancedDataValidationRefreshDefaultStatus = value;
                }
            }
        }

        /// <summary>
        /// The private setter keeps this flag under the sole control of the default-writing pass.
        /// </summary>
        public bool IsManagingNewDefaultValue
        {
            get
            {
                return _IsManagingNewDefaultValue;
            }
            private set
            {
                if (value != _IsManagingNewDefaultValue)
                {
                    _IsManagingNewDefaultValue = value;
                }
            }
        }

        /// <summary>
        /// With pOnlyChilds false, each new entry records the current value as its baseline and
        /// nothing is validated yet; with true, no baseline is stored and each new entry is checked
        /// at once as if loading, so a value hitting an Error threshold is replaced by its default
        /// or by null.
        /// </summary>
        private void GetAdvancedDataValidationItems(bool pOnlyChilds)
        {
            try
            {
                Type myType = this.GetType();

                List<PropertyInfo> myProperties = GetDeclaredPropertiesByType(myType);

                if (myProperties != null && myProperties.Count() > 0)
                {
                    foreach (PropertyInfo myProperty in myProperties)
                    {
                        object myPropertyValue = null;

                        try
                        {
                            // Getter exceptions are swallowed; the value stays null and falls to
                            // the last branch, so a matching entry is registered with a null
                            // baseline.
                            myPropertyValue = myProperty.GetValue(this);
                        }
                        catch { }

                        // Nested validatable objects run their own pass with the same flag, and
                        // their own guard statuses stop a second run.
                        if (myPropertyValue is IHasAdvancedDataValidationItem)
                        {
                            (myPropertyValue as IHasAdvancedDataValidationItem).LoadAdvancedDataValidationItems(pOnlyChilds);
                        }
                        else if (myPropertyValue is IEnumerable && !(myPropertyValue is string))
                        {
                            // Only elements that are validatable objects are loaded; other
                            // elements in the collection are ignored.
                            foreach (object myItem in (myPropertyValue as IEnumerable))
                            {
                                if (myItem is IHasAdvancedDataValidationItem)
                                {
                                    (myItem as IHasAdvancedDataValidationItem).LoadAdvancedDataValidationItems(pOnlyChilds);
                                }
                            }
                        }
                        else
                        {
                            // Matching uses the runtime type's short Name, so an inherited
                            // property is looked up under the derived class name and a subclass
                            // needs its own manager entries.
                            hAdvancedDataValidationItem myPropertyInvolvedItem =
                                Common.AdvancedDataValidationManager.Childs.FirstOrDefault(item =>
                                item.PropertyName.Equals(myProperty.Name) &&
                                item.ContainerClassName.Equals(myType.Name));

                            // Duplicates are detected by property name only, so a second pass or
                            // another type's entry with the same property name does not add a
                            // second entry.
                            if (myPropertyInvolvedItem != null &&
                                this.AdvancedDataValidationMonitoringItems.FirstOrDefault(item =>
                                 item.AdvancedValidationItem != null && item.AdvancedValidationItem.PropertyName.Equals(myPropertyInvolvedItem.PropertyName)) == null)
                            {
                                hAdvancedDataValidationMonitoredItem myMonitoringItem = new hAdvancedDataValidationMonitoredItem() { AdvancedValidationItem = myPropertyInvolvedItem };

                                // The baseline is stored only on the full pass; later changes are
                                // compared against it in ManageMonitoredItemChanging.
                                if (!pOnlyChilds)
                                    myMonitoringItem.PreviousPropertyValue = myPropertyValue;

                                this.AdvancedDataValidationMonitoringItems.Add(myMonitoringItem);

                                // With a null baseline any non-null current value counts as
                                // changed, so the threshold check always runs for it here.
                                if (pOnlyChilds)
                                    ManageMonitoredItemChanging(myMonitoringItem, true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Searches DeclaredProperties of pType first and then each base type in turn, so the
        /// most-derived declaration of a name wins; it returns null when no type in the chain
        /// declares the name or pType is null.
        /// </summary>
        private PropertyInfo GetRelatedPropertyByName(string pPropertyName, Type pType)
        {
            PropertyInfo myProperty = null;

            try
            {
                if (pType != null)
                {
                    var myTypeInfo = pType.GetTypeInfo();

                    if (myTypeInfo != null)
                    {
                        myProperty = myTypeInfo.DeclaredProperties?.FirstOrDefault(item => item.Name.Equals(pPropertyName));

                        if (myProperty == null)
                            myProperty = GetRelatedPropertyByName(pPropertyName, myTypeInfo.BaseType);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return myProperty;
        }

        /// <summary>
        /// Starts the walk at depth 0 so the runtime type itself is treated as the type whose own
        /// properties are collected.
        /// </summary>
        private List<PropertyInfo> GetDeclaredPropertiesByType(Type pType)
        {
            return GetDeclaredPropertiesByType(pType, 0);
        }

        /// <summary>
        /// Collects properties to scan, from the most-derived type upward; pRecursionIndex tells
        /// the runtime type (0) from its base types (above 0), which changes how framework base
        /// classes are handled.
        /// </summary>
        private List<PropertyInfo> GetDeclaredPropertiesByType(Type pType, int pRecursionIndex)
        {
            List<PropertyInfo> myResult = new List<PropertyInfo>();

            try
            {
                // The walk stops at any type named "Object", so nothing from System.Object is
                // collected.
                if (pType != null && !pType.Name.Equals(typeof(System.Object).Name))
                {
                    // Types whose names contain these framework class names, including generic
                    // names such as "hSynchronizableBaseItem`1", are not scanned as a whole, which
                    // keeps this class's own bookkeeping properties out of validation.
                    if (!pType.Name.Contains("hSynchronizableBaseItem") &&
                        !pType.Name.Contains("hStorableBaseItem") &&
                        !pType.Name.Contains("AbstractWithChildsClass"))
                    {
                        var myTypeInfo = pType.GetTypeInfo();

                        if (myTypeInfo?.DeclaredProperties != null)
                        {
                            // Excluded types match exactly, so bool, DateTime and the listed bool
                            // and string collections are skipped, while for example bool?, int or
                            // List<int> are kept.
                            List<Type> myExcludedTypes = new List<Type>()
                            {
                                typeof(bool),
                                new List<bool>().GetType(),
                                new ObservableCollection<bool>().GetType(),
                                new bool[0].GetType(),

                                new List<string>().GetType(),
                                new ObservableCollection<string>().GetType(),
                                new string[0].GetType(),

                                typeof(DateTime)
                            };

                            // DeclaredProperties includes non-public properties declared on this
                            // type, so those are scanned too.
                            myResult.AddRange(myTypeInfo.DeclaredProperties.Where(item => !myExcludedTypes.Contains(item.PropertyType)));

                            // For a type Derived of hSynchronizableBaseItem<T>, this recursion
                            // collects Derived's properties, passes through
                            // hSynchronizableBaseItem`1 at depth 1 and takes only Childs from
                            // AbstractWithChildsClass`1 at depth 2.
                            myResult.AddRange(GetDeclaredPropertiesByType(myTypeInfo.BaseType, pRecursionIndex + 1));
                        }
                    }
                    else if (pType.Name.Contains("AbstractWithChildsClass") && pRecursionIndex > 0)
                    {
                        var myTypeInfo = pType.GetTypeInfo();

                        // Only the Childs property is taken and the walk ends here, so children
                        // are reached through the enumerable branch of the callers.
                        myResult.AddRange(myTypeInfo.DeclaredProperties.Where(item => item.Name.Equals("Childs")));
                    }
                    else if (pRecursionIndex > 0)
                    {
                        // A framework base reached during recursion contributes no properties but
                        // the walk continues upward; at depth 0 such a type yields an empty list.
                        var myTypeInfo = pType.GetTypeInfo();

                        myResult.AddRange(GetDeclaredPropertiesByType(myTypeInfo.BaseType, pRecursionIndex + 1));
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return myResult;
        }

        /// <summary>
        /// Mirrors the load traversal: nested validatable objects and collection elements refresh
        /// their own defaults, and each scalar property with an entry and a non-empty DefaultValue
        /// is set to that default converted to the property type, only when it differs.
        /// </summary>
        private void GetDefaultDataFromAdvancedDataValidationItems()
        {
            try
            {
                Type myType = this.GetType();

                var myProperties = this.GetDeclaredPropertiesByType(myType);

                if (myProperties != null && myProperties.Count() > 0)
                {
                    foreach (PropertyInfo myProperty in myProperties)
                    {
                        // Unlike the load pass, a getter exception here is not caught per
                        // property, so it ends the whole pass through the outer catch.
                        object myPropertyValue = myProperty.GetValue(this);

                        if (myPropertyValue is IHasAdvancedDataValidationItem)
                        {
                            (myPropertyValue as IHasAdvancedDataValidationItem).RefreshDefaultData();
                        }
                        else if (myPropertyValue is IEnumerable && !(myPropertyValue is string))
                        {
                            foreach (object myItem in (myPropertyValue as IEnumerable))
                            {
                                if (myItem is IHasAdvancedDataValidationItem)
                                {
                                    (myItem as IHasAdvancedDataValidationItem).RefreshDefaultData();
                                }
                            }
                        }
                        else
                        {
                            // Entries are matched by property name alone, since the list belongs
                            // to this instance.
                            hAdvancedDataValidationMonitoredItem myMonitoringItem =
                                AdvancedDataValidationMonitoringItems.FirstOrDefault(item =>
                                 item.AdvancedValidationItem.PropertyName.Equals(myProperty.Name));

                            if (myMonitoringItem != null && !String.IsNullOrEmpty(myMonitoringItem.AdvancedValidationItem.DefaultValue))
                            {
                                // Convert.ChangeType turns the managed default into the property
                                // type, for example a default of "5" on an int property becomes 5;
                                // a failed conversion also ends the pass for the remaining
                                // properties.
                                object myDefaultValue = 
                                    Convert.ChangeType(
                                    myMonitoringItem.AdvancedValidationItem.GetManagedDefaultValue(myPropertyValue is Double),
                                    myProperty.PropertyType);

                                // Object.Equals handles null on either side, so a null current
                                // value with a non-null default is written.
                                if (!Object.Equals(myPropertyValue, myDefaultValue))
                                {
                                    // The flag keeps the setter's notification from being
                                    // validated or marking the item Modified for this write.
                                    IsManagingNewDefaultValue = true;

                                    myProperty.SetValue(this, myDefaultValue);

                                    IsManagingNewDefaultValue = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Imposta lo status dell'elemento a "Synchronized"
        /// </summary>
        public virtual void SetAllSynchronized()
        {
            // Goes through the Status setter, so children with this status pushed down and
            // listeners are notified.
            this.Status = E_SynchronizableItemStatus.Synchronized;
        }

        /// <summary>
        /// Returns false while loading, for a null or empty name and for the three bookkeeping
        /// properties; any other property change outside loading requires Modified.
        /// </summary>
        public virtual Boolean ChangeStatusToModifiedRequiredForThisProperty(String pPropertyName)
        {
            Boolean myResult = false;

            try
            {
                if (!this.Status.Equals(E_SynchronizableItemStatus.LoadingFrom) &&
                    !String.IsNullOrEmpty(pPropertyName) &&
                    !pPropertyName.Equals("SaveNeeded") &&
                    !pPropertyName.Equals("LatestItemStatusChangeDT") &&
                    !pPropertyName.Equals("Status"))
                {
                    myResult = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myResult = false;
            }

            return myResult;
        }

        /// <summary>
        /// Does nothing when the manager is missing or disabled, and then the guard stays None so a
        /// later call can still run the pass.
        /// </summary>
        public virtual void LoadAdvancedDataValidationItems(Boolean pOnlyChilds)
        {
            try
            {
                if (Common.AdvancedDataValidationManager != null && Common.AdvancedDataValidationManager.Enabled)
                {
                    if (pOnlyChilds)
                    {
                        if (this.AdvancedDataValidationLoadChildsStatus == E_AdvancedDataValidationLoadStatus.None)
                        {
                            // Started is set before the scan so a re-entrant call for this
                            // instance, for example through an object graph leading back to it,
                            // sees a non-None guard and returns.
                            this.AdvancedDataValidationLoadChildsStatus = E_AdvancedDataValidationLoadStatus.Started;

                            GetAdvancedDataValidationItems(true);

                            // GetAdvancedDataValidationItems catches its own errors, so Completed
                            // is reached even after a failed scan.
                            this.AdvancedDataValidationLoadChildsStatus = E_AdvancedDataValidationLoadStatus.Completed;
                        }
                    }
                    else
                    {
                        if (this.AdvancedDataValidationLoadStatus == E_AdvancedDataValidationLoadStatus.None)
                        {
                            this.AdvancedDataValidationLoadStatus = E_AdvancedDataValidationLoadStatus.Started;

                            GetAdvancedDataValidationItems(false);

                            this.AdvancedDataValidationLoadStatus = E_AdvancedDataValidationLoadStatus.Completed;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Requires at least one monitoring entry, so it must follow a load that registered
        /// entries; if this instance has none, nested objects are not refreshed from here either.
        /// </summary>
        public virtual void RefreshDefaultData()
        {
            try
            {
                if (Common.AdvancedDataValidationManager != null && 
                    Common.AdvancedDataValidationManager.Enabled &&
                    this.AdvancedDataValidationMonitoringItems != null && this.AdvancedDataValidationMonitoringItems.Count > 0 &&
                    this.AdvancedDataValidationRefreshDefaultStatus == E_AdvancedDataValidationLoadStatus.None)
                {
                    this.AdvancedDataValidationRefreshDefaultStatus = E_AdvancedDataValidationLoadStatus.Started;

                    GetDefaultDataFromAdvancedDataValidationItems();

                    this.AdvancedDataValidationRefreshDefaultStatus = E_AdvancedDataValidationLoadStatus.Completed;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Returns whether the current value is accepted. A null value returns true with no action,
        /// and an unchanged value returns false. A changed value is checked against its threshold:
        /// during loading any action other than Error accepts it, otherwise an advise decides. A
        /// rejected value is replaced by the previous value or, while loading, by the default when
        /// one is set.
        /// </summary>
        public virtual Boolean ManageMonitoredItemChanging(hAdvancedDataValidationMonitoredItem pItem, Boolean pIsMonitoringChilds)
        {
            Boolean myResult = true;

            try
            {
                // The name is resolved through the whole type hierarchy; if no property matches,
                // the method returns true without touching anything.
                PropertyInfo myProperty = GetRelatedPropertyByName(pItem.AdvancedValidationItem.PropertyName, this.GetType());

                if (myProperty != null)
                {
                    object myPropertyValue = myProperty.GetValue(this);

                    object myPreviousValue = pItem.PreviousPropertyValue;

                    // Equals on the boxed current value compares value types by content, so an int
                    // 5 against a stored 5 counts as unchanged.
                    if (myPropertyValue != null &&
                        !myPropertyValue.Equals(myPreviousValue))
                    {
                        // A child-only load pass is treated like loading from storage, so no
                        // advise is raised and no change is logged for it.
                        Boolean myIsManagingLoadingFrom = (this.Status == E_SynchronizableItemStatus.LoadingFrom) || pIsMonitoringChilds;

                        hAdvancedDataValidationThreshold myInvolvedOutOfBoundThreshold = 
                            pItem.AdvancedValidationItem.GetThreshold(myPropertyValue);

                        // No threshold for this value means it is accepted as is.
                        if (myInvolvedOutOfBoundThreshold != null)
                        {
                            if (myIsManagingLoadingFrom)
                            {
                                // During loading only an Error action rejects the value; the
                                // rejection is logged as a warning, not shown as an advise.
                                myResult = myInvolvedOutOfBoundThreshold.ActionType != E_AdvancedDataValidationThresholdRequiredActionType.Error;

                                if (!myResult)
                                {
                                    try
                                    {
                                        _Log.Warn(String.Format("Unable to use value {0} loaded from file for property {1} ({2})",
                                        myPropertyValue,
                                        pItem.AdvancedValidationItem.PropertyName, pItem.AdvancedValidationItem.ContainerClassName));
                                    }
                                    catch (Exception ex)
                                    {
                                        _Log.Error("Runtime error", ex);
                                    }
                                }
                            }
                            else
                            {
                                // Info thresholds start as handled, so the value is accepted
                                // unless the advise handling clears Handled; other actions start
                                // unhandled and are rejected unless it sets Handled.
                                Boolean myIsInfoThresholdAction =
                                        myInvolvedOutOfBoundThreshold.ActionType == E_AdvancedDataValidationThresholdRequiredActionType.Info;

                                hAdvancedDataValidationAdviseEventArgs myArgs =
                                    new hAdvancedDataValidationAdviseEventArgs()
                                    {
                                        Handled = myIsInfoThresholdAction,
                                        InvolvedItem = pItem.AdvancedValidationItem,
                                        InvolvedThreshold = myInvolvedOutOfBoundThreshold,
                                        NewValue = myPropertyValue,
                                        PreviousValue = myPreviousValue
                                    };

                                // The base implementation forwards the arguments to the manager to
                                // create an alarm; overrides can set Handled to accept or reject
                                // the value.
                                ShowValidationAdvise(myArgs);

                                // Read after the advise so that whatever the advise handling set
                                // wins.
                                myResult = myArgs.Handled;

                                if (!myResult)
                                {
                                    try
                                    {
                                        _Log.Warn(String.Format("Unable to change value for property {0} ({1}) from {2} to {3}",
                                            pItem.AdvancedValidationItem.PropertyName, pItem.AdvancedValidationItem.ContainerClassName, myPreviousValue, myPropertyValue));
                                    }
                                    catch (Exception ex)
                                    {
                                        _Log.Error("Runtime error", ex);
                                    }
                                }
                            }
                        }

                        if (myResult)
                        {
                            // The baseline moves only on acceptance, so a rejected value never
                            // becomes the comparison point for the next change.
                            pItem.PreviousPropertyValue = myPropertyValue;

                            // Changes are logged only outside loading and only when the validation
                            // item asks for it.
                            if (!myIsManagingLoadingFrom && pItem.AdvancedValidationItem.LogPropertyChangedRequired)
                            {
                                try
                                {
                                    _Log.Info(String.Format("Property {0} ({1}) changed from {2} to {3}",
                                    pItem.AdvancedValidationItem.PropertyName, pItem.AdvancedValidationItem.ContainerClassName, myPreviousValue, myPropertyValue));
                                }
                                catch (Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                }
                            }
                        }
                        else
                        {
                            if (myIsManagingLoadingFrom)
                            {
                                // While loading, a configured default replaces the rejected value;
                                // without one the previous value is written back, which on a
                                // child-only pass is null.
                                if (!String.IsNullOrEmpty(pItem.AdvancedValidationItem.DefaultValue))
                                {
                                    String myDefaultValue = pItem.AdvancedValidationItem.GetManagedDefaultValue(myPropertyValue is Double);

                                    myProperty.SetValue(this, Convert.ChangeType(myDefaultValue, myProperty.PropertyType));
                                }
                                else
                                {
                                    myProperty.SetValue(this, myPreviousValue);
                                }
                            }
                            else
                            {
                                // If the property's setter raises a notification, the restored
                                // value re-enters this method, compares equal to the baseline and
                                // returns false, so that write neither validates again nor marks
                                // the item Modified.
                                myProperty.SetValue(this, myPreviousValue);
                            }
                        }
                    }
                    else if (myPropertyValue != null)
                    {
                        // An unchanged monitored value returns false, which keeps
                        // OnPropertyChanged from marking the item Modified for a notification that
                        // changed nothing.
                        myResult = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

            return myResult;
        }

        public virtual void ShowValidationAdvise(hAdvancedDataValidationAdviseEventArgs pArgs)
        {
            try
            {
                // A missing manager throws here; the error is only logged and pArgs.Handled keeps
                // its preset value.
                Common.AdvancedDataValidationManager.CreateNewAlarmForValidationAdvise(pArgs);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Sets the field and raises the change when the value differs; returns whether it did.
        /// </summary>
        protected bool SetProperty<TV>(ref TV pField, TV pValue, [System.Runtime.CompilerServices.CallerMemberName] string pPropertyName = null)
        {
            // EqualityComparer<TV>.Default avoids boxing for value types and handles nulls, so
            // assigning an equal value raises nothing.
            if (EqualityComparer<TV>.Default.Equals(pField, pValue))
                return false;
            pField = pValue;
            // A validation rejection inside this call may write the previous value back through
            // the property, so a true result only means the field was assigned.
            OnPropertyChanged(pPropertyName);
            return true;
        }

        /// <summary>
        /// Raises the base notification first, so listeners see the new value before any rollback;
        /// then validates a monitored property and marks the item Modified unless the value was
        /// rejected or is unchanged, loading is in progress, or the name is excluded. Returns false
        /// on rejection, on an unchanged value or on error.
        /// </summary>
        public override Boolean OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String pPropertyName = null)
        {
            Boolean myResult = true;

            try
            {
                base.OnPropertyChanged(pPropertyName);

                // Default writes from RefreshDefaultData pass only the base notification and skip
                // everything below.
                if (!this.IsManagingNewDefaultValue)
                {
                    if (Common.AdvancedDataValidationManager != null && Common.AdvancedDataValidationManager.Enabled)
                    {
                        var myMonitoringItem = this.AdvancedDataValidationMonitoringItems?.FirstOrDefault(item => 
                            item.AdvancedValidationItem != null && item.AdvancedValidationItem.PropertyName.Equals(pPropertyName));
                
                        if (myMonitoringItem != null)
                        {
                            myResult = ManageMonitoredItemChanging(myMonitoringItem, false);
                        }
                    }

                    // For example, changing an unmonitored property on a Synchronized item sets
                    // Modified, while a monitored value rejected by its threshold leaves the
                    // status unchanged.
                    if (myResult && ChangeStatusToModifiedRequiredForThisProperty(pPropertyName))
                    {
                        this.Status = E_SynchronizableItemStatus.Modified;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myResult = false;
            }

            return myResult;
        }

        protected override void OnChild_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only child Status changes matter here; other child notifications are ignored.
                if (e.PropertyName.Equals("Status"))
                {
                    // A sender that does not implement the interface throws here, and the error is
                    // only logged.
                    ISynchronizableWithDataValidationBaseItem sItem = (ISynchronizableWithDataValidationBaseItem)sender;

                    if (sItem.SaveNeeded)
                    {
                        // A child needing a save marks the parent Modified, except when both are
                        // DefaultDataFileNotFound, so that status pushed down by the Status setter
                        // does not turn the parent into Modified when children report it back.
                        if (_Status != E_SynchronizableItemStatus.DefaultDataFileNotFound ||
                            sItem.Status != E_SynchronizableItemStatus.DefaultDataFileNotFound)
                        {
                            this.Status = E_SynchronizableItemStatus.Modified;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        public override Boolean PropagateChildsPropertyChanged
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares the monitoring list, the children and the
        /// logger with the source, and copies the guard statuses, so a clone of a loaded item does
        /// not load again.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
