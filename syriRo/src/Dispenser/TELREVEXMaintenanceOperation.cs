/*
 * Models one scheduled maintenance task of a dispenser: wetting the cap sponge, cleaning the cap,
 * or a custom task. It tracks the task's interval, its last run and whether it is due. A task is
 * due by time through IsExpired or by request through ExecutionRequired, and both read false while
 * IsAvailable is false. Operations link through IncludedOperations: a request clears the included
 * operations' requests and stops them expiring, and Done stamps them with the same time. Only
 * non-custom operations go to and from XML, and a loaded WetCapSponge is attached to the owner's
 * single CleanCap operation.
 */
using hSharedStringsPCL;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Dispenser
{
    public class TELREVEXMaintenanceOperation : hStorableBaseItem, ISAETMaintenanceOperation
    {
        /// <summary>
        /// Owning collection, searched for sibling operations and, through its own Parent, for the
        /// dispenser features that decide IsAvailable.
        /// </summary>
        private TELREVEXMaintenance _Parent;
        /// <summary>
        /// Default interval of 10 hours between executions.
        /// </summary>
        private TimeSpan _ExecuteEvery= new TimeSpan(10, 0, 0);
        /// <summary>
        /// MinValue means never executed: Informations then shows the never-completed text, and
        /// IsExpired turns true at once because the elapsed time exceeds any interval.
        /// </summary>
        private DateTime _LastExecutionDT = DateTime.MinValue;
        /// <summary>
        /// Raw request flag; the public getter also requires IsAvailable.
        /// </summary>
        private bool _ExecutionRequired;
        private E_TELREVEXMaintenanceOperationType _Type;
        private object _CustomObject;
        private string _CustomDescription = "";
        private string _CustomInformations = "";
        /// <summary>
        /// Cleared while an including operation has a pending request, so this one does not also
        /// show as expired; restored by ResetCanBeExpiredManagement.
        /// </summary>
        private bool _CanBeExpired = true;
        /// <summary>
        /// Operations covered by this one: a request on this one cancels theirs, and Done is passed
        /// on to them.
        /// </summary>
        private List<ISAETMaintenanceOperation> _IncludedOperations = new List<ISAETMaintenanceOperation>();

        public TELREVEXMaintenanceOperation(TELREVEXMaintenance pParent)
        {
            _Parent = pParent;
        }
        public TELREVEXMaintenance Parent
        {
            get { return _Parent; }
        }
        public TimeSpan ExecuteEvery
        {
            get { return _ExecuteEvery; }
            set 
            {
                if(value != _ExecuteEvery)
                {
                    _ExecuteEvery = value;
                    OnPropertyChanged(nameof(ExecuteEvery));
                    // IsExpired depends on the interval, so its change is raised too.
                    OnPropertyChanged(nameof(IsExpired));
                }
            }
        }
        /// <summary>
        /// True only when more than ExecuteEvery has passed since the last run, expiry is allowed
        /// and the operation is available. Example: a last run 11 hours ago with the 10-hour
        /// default gives true, unless CanBeExpired is false or a cap task runs on a dispenser
        /// without a cap.
        /// </summary>
        public virtual bool IsExpired
        {
            get { return (DateTime.Now - _LastExecutionDT) > ExecuteEvery && _CanBeExpired && IsAvailable; }
        }
        public bool CanBeExpired
        {
            get
            {
                return _CanBeExpired;
            }

            // Only code in this assembly can change it, as ExecutionRequired does on included
            // operations.
            internal set
            {
                if(_CanBeExpired != value)
                {
                    _CanBeExpired = value;
                    OnPropertyChanged(nameof(CanBeExpired));
                    OnPropertyChanged(nameof(IsExpired));
                }
            }
        }
        public bool ExecutionRequired
        {
            // A stored request reads false while the operation is unavailable.
            get { return _ExecutionRequired && IsAvailable; }
            set 
            {
                // Changes are dropped while unavailable, so no request can be stored for a cap
                // task on a dispenser without a cap.
                if(value != _ExecutionRequired && IsAvailable)
                {
                    _ExecutionRequired = value;
                    OnPropertyChanged(nameof(ExecutionRequired));

                    // Only raising a request cascades; clearing one changes nothing else, which
                    // also keeps the cascades below from recursing further.
                    if(_ExecutionRequired)
                    {
                        // dependency
                        if (_IncludedOperations != null && _IncludedOperations.Count > 0)
                        {
                            // Each included operation loses its request and, when it is of this
                            // class, stops expiring, since running this operation covers it.
                            foreach (var item in _IncludedOperations)
                            {
                                item.ExecutionRequired = false;
                                if(item is TELREVEXMaintenanceOperation)
                                {
                                    (item as TELREVEXMaintenanceOperation).CanBeExpired = false;
                                }
                            }
                        }
                        // inclusion
                        if (_Parent != null && _Parent.Count > 0)
                        {
                            // Finds siblings that list this operation among their included ones
                            // and clears their requests. Example: after loading, CleanCap includes
                            // WetCapSponge, so requesting WetCapSponge clears a pending CleanCap
                            // request.
                            var IncludedOperations = _Parent.Where(item => item.IncludedOperations != null && item.IncludedOperations.Contains(this));
                            if (IncludedOperations != null && IncludedOperations.Count() > 0)
                            {
                                foreach (var item in IncludedOperations)
                                {
                                    item.ExecutionRequired = false;
                                }
                            }
                        }
                    }
                }
            }
        }
        public DateTime LastExecutionDT
        {
            get { return _LastExecutionDT; }
            set 
            {
                if(value != _LastExecutionDT)
                {
                    _LastExecutionDT = value;
                    OnPropertyChanged(nameof(LastExecutionDT));
                    OnPropertyChanged(nameof(IsExpired));
                    OnPropertyChanged(nameof(Informations));
                }
            }
        }
        public E_TELREVEXMaintenanceOperationType Type
        {
            get { return _Type; }
            set
            {
                if(value != _Type)
                {
                    _Type = value;
                    // Non-custom types derive the file name from the enum name, e.g. CleanCap
                    // gives CleanCap.xml; a Custom type keeps the previous file name.
                    if (_Type != E_TELREVEXMaintenanceOperationType.Custom)
                    {
                        FileName = _Type.ToString() + ".xml";
                    }
                    OnPropertyChanged(nameof(Type));
                    // Description and Informations are derived from the type, so their changes are
                    // raised as well.
                    OnPropertyChanged(nameof(Description));
                    OnPropertyChanged(nameof(Informations));
                }
            }
        }
        public List<ISAETMaintenanceOperation> IncludedOperations
        {
            get { return _IncludedOperations; }
            set 
            {
                if(value != _IncludedOperations)
                {
                    _IncludedOperations = value;
                    OnPropertyChanged(nameof(IncludedOperations));
                }
            }
        }
        public object CustomObject
        {
            get { return _CustomObject; }
            set {
                if(value != _CustomObject)
                {
                    _CustomObject = value;
                    OnPropertyChanged(nameof(CustomObject));
                }
            }
        }

        /// <summary>
        /// Cap types take their text from shared resources and Custom takes the text given to
        /// SetCustomDescription. Undefined or unknown values give an empty string.
        /// </summary>
        public string Description
        {
            get {
                string ret = "";
                try
                {
                    switch (_Type)
                    {
                        case E_TELREVEXMaintenanceOperationType.WetCapSponge:
                            {
                                ret = hSharedStringsPCL.Properties.Resources.WetCapSponge;
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.CleanCap:
                            {
                                ret = hSharedStringsPCL.Properties.Resources.CleanCap;
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.Custom:
                            {
                                ret = _CustomDescription;
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.Undefined:
                        default:
                            {
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns numbered instructions joined with CR LF line breaks; Custom reuses the custom
        /// description rather than a separate help text.
        /// </summary>
        public string HelpMessage
        {
            get
            {
                string ret = "";
                try
                {
                    switch (_Type)
                    {
                        case E_TELREVEXMaintenanceOperationType.WetCapSponge:
                            {
                                ret = $"1. {hSharedStringsPCL.Properties.Resources.WetCapSpongeHelpStr}\r\n2. {hSharedStringsPCL.Properties.Resources.RestoreTheCap}";
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.CleanCap:
                            {
                                ret = $"1. {hSharedStringsPCL.Properties.Resources.RemoveCapToCleanIt}\r\n2. {hSharedStringsPCL.Properties.Resources.RestoreTheCap}\r\n3. {hSharedStringsPCL.Properties.Resources.ClickOkWhenDone}";
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.Custom:
                            {
                                ret = _CustomDescription;
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.Undefined:
                        default:
                            {
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return ret;
            }
        }
        /// <summary>
        /// Cap types show the last execution time, or the never-completed text while
        /// LastExecutionDT is MinValue. Custom shows the text given to SetCustomInformations.
        /// </summary>
        public string Informations
        {
            get
            {
                string ret = "";
                try
                {
                    switch (_Type)
                    {
                        case E_TELREVEXMaintenanceOperationType.WetCapSponge:
                        case E_TELREVEXMaintenanceOperationType.CleanCap:
                            {
                                if (LastExecutionDT == DateTime.MinValue)
                                {
                                    ret = hSharedStringsPCL.Properties.Resources.NeverCompleted;
                                }
                                else
                                {
                                    // Formatted with the default DateTime ToString of the current
                                    // culture.
                                    ret = $"{hSharedStringsPCL.Properties.Resources.LastExecution}: {LastExecutionDT.ToString()}";
                                }
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.Custom:
                            {
                                ret = _CustomInformations;
                                break;
                            }
                        case E_TELREVEXMaintenanceOperationType.Undefined:
                        default:
                            {
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                }
                return ret;
            }
        }
        /// <summary>
        /// Cap types are available only when the dispenser features reached through the owner and
        /// its parent report HasCap as true; a null anywhere on that chain counts as unavailable.
        /// Every other type is always available.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                bool ret = true;
                switch (_Type)
                {
                    case E_TELREVEXMaintenanceOperationType.WetCapSponge:
                    case E_TELREVEXMaintenanceOperationType.CleanCap:
                        {
                            ret = _Parent?.Parent?.CastedDispenserFeatures?.HasCap == true;
                            break;
                        }
                    case E_TELREVEXMaintenanceOperationType.Undefined:
                    case E_TELREVEXMaintenanceOperationType.Custom:
                    default:
                        {
                            break;
                        }
                }
                return ret;
            }
        }
        /// <summary>
        /// Ignored unless Type is already Custom, so Type must be set before the custom texts; no
        /// change notification is raised for the new text.
        /// </summary>
        public void SetCustomDescription(string pDescription)
        {
            try
            {
                if(_Type == E_TELREVEXMaintenanceOperationType.Custom)
                {
                    _CustomDescription = pDescription;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Same rule as SetCustomDescription: the text is stored only when Type is already Custom.
        /// </summary>
        public void SetCustomInformations(string pInfo)
        {
            try
            {
                if (_Type == E_TELREVEXMaintenanceOperationType.Custom)
                {
                    _CustomInformations = pInfo;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Records completion at the current local time.
        /// </summary>
        public void Done()
        {
            Done(DateTime.Now);
        }
        /// <summary>
        /// Stamps the time and clears the request. It then calls Done with the same time on each
        /// included operation of this class, so they share one timestamp and each saves itself
        /// before this one saves. Errors are logged, and steps already done stay applied.
        /// </summary>
        public void Done(DateTime pLastExecutionDT)
        {
            try
            {
                LastExecutionDT = pLastExecutionDT;
                ExecutionRequired = false;
                if (_IncludedOperations != null && _IncludedOperations.Count > 0)
                {
                    foreach (var item in _IncludedOperations)
                    {
                        if (item is TELREVEXMaintenanceOperation)
                        {
                            (item as TELREVEXMaintenanceOperation).Done(LastExecutionDT);
                        }
                    }
                }
                Save();
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        /// <summary>
        /// Lets this operation expire again after an including operation's request blocked it.
        /// </summary>
        public void ResetCanBeExpiredManagement()
        {
            try
            {
                CanBeExpired = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }



        #region IXElementSerializableItem Members

        /// <summary>
        /// Custom operations return null and are never written. Other types store the interval as
        /// ticks, the last execution time and the type name.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement ret = null;
            try
            {
                if (_Type != E_TELREVEXMaintenanceOperationType.Custom)
                {
                    ret = new XElement(this.ClassName,
                                   new XElement("Ticks", _ExecuteEvery.Ticks),
                                   new XElement("LastExecutionDT", _LastExecutionDT),
                                   new XElement("Type", _Type));
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                ret = null;
            }
            return ret;
        }
        /// <summary>
        /// Accepts either the operation's own element or a parent element that contains it. For a
        /// Custom operation nothing is read, and the call still reports success.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool ret = false;
            try
            {
                if(_Type != E_TELREVEXMaintenanceOperationType.Custom)
                {
                    XElement xml = pArgs;

                    if (!pArgs.Name.LocalName.Equals(this.ClassName))
                        xml = pArgs.Element(this.ClassName);

                    // Values go through the property setters, so change notifications fire while
                    // loading.
                    ExecuteEvery = new TimeSpan((long)xml.Element("Ticks"));
                    LastExecutionDT = (DateTime)xml.Element("LastExecutionDT");
                    E_TELREVEXMaintenanceOperationType tmpType = E_TELREVEXMaintenanceOperationType.Undefined;
                    // Type names are matched ignoring case; an unknown name yields Undefined
                    // rather than a failure.
                    if(!Enum.TryParse<E_TELREVEXMaintenanceOperationType>(xml.Element("Type").Value, true, out tmpType))
                    {
                        Type = E_TELREVEXMaintenanceOperationType.Undefined;
                    }
                    else
                    {
                        Type = tmpType;
                        // A loaded WetCapSponge attaches itself to the owner's CleanCap operation,
                        // so completing CleanCap also completes the sponge. The link is made only
                        // when exactly one CleanCap exists, and Contains prevents adding it twice
                        // on a reload.
                        if(_Type == E_TELREVEXMaintenanceOperationType.WetCapSponge)
                        {
                            var tmpParent = _Parent.Where(item => item.Type == E_TELREVEXMaintenanceOperationType.CleanCap);
                            if(tmpParent != null && tmpParent.Count() == 1)
                            {
                                if(!tmpParent.ElementAt(0).IncludedOperations.Contains(this))
                                {
                                    tmpParent.ElementAt(0).IncludedOperations.Add(this);
                                }
                            }
                        }
                    }
                    
                    ret = true;
                }
                else
                {
                    _Log.InfoFormat("Current maintenance operation has type = {0}: it will not be saved on file", _Type);
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                // A missing element throws and lands here; values set before the failure remain.
                _Log.Error("Runtime error", ex);
                ret = false;
            }
            return ret;
        }

        #endregion
    }
}
