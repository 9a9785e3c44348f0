/*
 * Holds the purge configuration of one circuit: purge settings items, each with its own steps and
 * alarm time, plus a cap-opened alarm and a minimum-scheduled-dispense rule. IsPurgeNeeded and
 * CurrentPurgeSettingsItem combine these sources to decide whether to purge and with which item.
 * The tree is saved to and loaded from XML, and synchronization status is pushed down to the two
 * rule objects. Steps are recalculated when calibration changes, and CreateDefaultSettings
 * replaces the items with a Normal and an Advanced set.
 */
using System;
using System.Linq;
using System.Xml.Linq;




using hStorageManagementPCL;
using hDispenserInterfaces;

using syriRo.Dispenser;

namespace syriRo.Dispenser
{
    public partial class TELREVEXPurgeSettings : hSynchronizableBaseItem<TELREVEXPurgeSettingsItem> , IXElementSerializableItem
    {
        private TELREVEXCapOpenedPurgeAlarm _CapOpenedPurgeAlarm;
        private TELREVEXMinimumScheduledDispense _MinimumScheduledDispense;
        /// <summary>
        /// Purging is on by default, and also when saved XML has no PurgeEnabled element.
        /// </summary>
        private bool _PurgeEnabled = true;

        public TELREVEXPurgeSettings(ICircuit pParent)
        {
            Initialize(pParent);
        }

        /// <summary>
        /// Both rule objects receive this instance as owner; they are built here and replaced only
        /// through their setters.
        /// </summary>
        private void Initialize(ICircuit pParent)
        {
            _Parent = pParent;
            _CapOpenedPurgeAlarm = new TELREVEXCapOpenedPurgeAlarm(this);
            _MinimumScheduledDispense = new TELREVEXMinimumScheduledDispense(this);
        }
        public TELREVEXCapOpenedPurgeAlarm CapOpenedPurgeAlarm
        {
            get { return _CapOpenedPurgeAlarm; }
            set
            {
                if (_CapOpenedPurgeAlarm != value)
                {
                    _CapOpenedPurgeAlarm = value;
                    OnPropertyChanged("CapOpenedPurgeAlarm");
                }
            }
        }
        public TELREVEXMinimumScheduledDispense MinimumScheduledDispense
        {
            get { return _MinimumScheduledDispense; }
            set
            {
                if (_MinimumScheduledDispense != value)
                {
                    _MinimumScheduledDispense = value;
                    OnPropertyChanged("MinimumScheduledDispense");
                }
            }
        }
        private ICircuit _Parent;
        public ICircuit Parent
        {
            get { return _Parent; }
            set
            {
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }
        /// <summary>
        /// Orders items by alarm time, longest first, and returns the first needed item, or else
        /// the one with the shortest alarm time. Example with the defaults: if Normal (20 h) and
        /// Advanced (72 h) are both needed, Advanced wins; if neither is, Normal is returned.
        /// Returns null with no parent circuit or no items; errors are logged and rethrown.
        /// </summary>
        public TELREVEXPurgeSettingsItem CurrentPurgeSettingsItem
        {
            get
            {
                try
                {
                    TELREVEXPurgeSettingsItem ret = null;
                    if ((Parent != null) && ( HasChilds))
                    {
                        var settingsEnum = Childs.OrderByDescending(myItem => myItem.AlarmTime);
                        ret = settingsEnum.FirstOrDefault(myItem => myItem.IsNeeded);
                        if (ret == null)
                            ret = settingsEnum.Last();
                    }
                    return ret;
                }
                catch(Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Set from outside to force a purge; raises no change notification.
        /// </summary>
        private bool _PurgeRequiredByFormula = false;
        public bool PurgeRequiredByFormula
        {
            get { return _PurgeRequiredByFormula; }
            set 
            {
                if(_PurgeRequiredByFormula != value)
                {
                    _PurgeRequiredByFormula = value;
                }
            }
        }

        public bool PurgeEnabled
        {
            get { return _PurgeEnabled; }
            set 
            { 
                if(value != _PurgeEnabled)
                {
                    _PurgeEnabled = value;
                    OnPropertyChanged("PurgeEnabled");
                    OnPropertyChanged("PurgeAvailable");
                }
            }
        }
        /// <summary>
        /// True only when purging is enabled and at least one settings item exists; it is refreshed
        /// on PurgeEnabled changes and on item-list changes.
        /// </summary>
        public bool PurgeAvailable
        {
            get { return _PurgeEnabled && ( HasChilds); }
        }

        /// <summary>
        /// Checks in order: disabled gives false; otherwise the formula flag or any needed item
        /// decides. Only if both are false are the cap-opened alarm and the minimum scheduled
        /// dispense asked. Any error is logged and reported as not needed.
        /// </summary>
        public bool IsPurgeNeeded()
        {
            bool ret = false;
            try
            {
                if (_PurgeEnabled)
                {
                    ret = PurgeRequiredByFormula || ( HasChilds && Childs.FirstOrDefault(myItem => myItem.IsNeeded) != null);
                    if (!ret)
                        ret = CapOpenedPurgeAlarm.IsNeeded || MinimumScheduledDispense.IsNeeded;
                        
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// The two rule objects add their own elements inside this one, and the item list element
        /// is left out when there are no items. Returns null on error.
        /// </summary>
        public XElement ToXElement()
        {
            XElement ret = null;
            try
            {
                ret = new XElement(ClassName,
                                   _CapOpenedPurgeAlarm.ToXElement(),
                                   _MinimumScheduledDispense.ToXElement(),
                                   new XElement("PurgeEnabled", _PurgeEnabled));


                if ( HasChilds)
                {
                    ret.Add(new XElement("PurgeSettingsItemList", Childs.Select(myItem => myItem.ToXElement())));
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
        /// Accepts its own element or a parent containing it. A null argument changes nothing and
        /// still reports success; a missing element sets the status to Unknown and also reports
        /// success.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool ret = false;
            try
            {
                if (pArgs != null)
                {
                    XElement xml = pArgs;

                    if (!pArgs.Name.LocalName.Equals(ClassName))
                        xml = pArgs.Element(ClassName);

                    if (xml != null)
                    {
                        CapOpenedPurgeAlarm.FromXElement(xml);

                        MinimumScheduledDispense.FromXElement(xml);

                        // A missing PurgeEnabled element falls back to true.
                        PurgeEnabled = xml.Element("PurgeEnabled") != null ? (bool)xml.Element("PurgeEnabled") : true;

                        XElement xmlpurgePurgeSettingsItemList = xml.Element("PurgeSettingsItemList");
                        // The item list is cleared even when no PurgeSettingsItemList element
                        // exists, so loading such XML leaves no items.
                        this.ResetChilds();
                        if (xmlpurgePurgeSettingsItemList != null)
                        {
                            foreach (var myXML in xmlpurgePurgeSettingsItemList.Elements())
                            {
                                // Each item is added before it is loaded so it already has its
                                // owner; the item's own load result is not checked.
                                AddChild(new TELREVEXPurgeSettingsItem() { Parent = this });
                                Childs.Last().FromXElement(myXML);
                            }
                        }
                    }
                    else
                    {
                        Status = E_SynchronizableItemStatus.Unknown;
                    }
                }

                ret = true;
            }
            catch (Exception ex)
            {
                ret = false;
                _Log.Error("Runtime error", ex);
            }


            return ret;
        }

        /// <summary>
        /// Only a real change is applied. The four working statuses are copied to both rule
        /// objects, while Unknown and Updated stay here only. Errors are logged and rethrown.
        /// </summary>
        public override E_SynchronizableItemStatus Status
        {
            get { return base.Status; }
            set
            {
                try
                {
                    if (value != Status)
                    {
                        base.Status = value;
                        switch (Status)
                        {
                            case E_SynchronizableItemStatus.Unknown:
                                {
                                    break;
                                }
                            case E_SynchronizableItemStatus.ImplementationRequired:
                            case E_SynchronizableItemStatus.ToBeUpdated:
                            case E_SynchronizableItemStatus.Implemented:
                            case E_SynchronizableItemStatus.ToBeSentToHost:
                                {
                                    CapOpenedPurgeAlarm.Status = Status;
                                    MinimumScheduledDispense.Status = Status;
                                    
                                    break;
                                }
                            case E_SynchronizableItemStatus.Updated:
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Every added item gets this object as owner, which covers items added without one;
        /// PurgeAvailable is raised because it depends on whether items exist.
        /// </summary>
        public override void OnChilds_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                base.OnChilds_CollectionChanged(sender, e);

                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                    {
                        (item as TELREVEXPurgeSettingsItem).Parent = this;
                    }
                }

                OnPropertyChanged("PurgeAvailable");
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        /// <summary>
        /// Replaces all items with two defaults. Normal alarms after 20 hours, unblocks once and
        /// purges 0.5 ml; Advanced alarms after 72 hours, unblocks three times and purges 2 ml.
        /// Both unblock 14 steps forward at speed 0.1 and recover that amount backward, then purge
        /// at speed 25 using suckback. Errors are logged and rethrown.
        /// </summary>
        public void CreateDefaultSettings()
        {
            try
            {
                ResetChilds();

                TELREVEXPurgeSettingsItem tmpTELREVEXPurgeSettingsItem = null;
                tmpTELREVEXPurgeSettingsItem = new TELREVEXPurgeSettingsItem(this)
                {
                    Name = "Normal",
                    AlarmTime = new TimeSpan(20, 0, 0),
                    IsAlarmEnabled = true,
                    RecoverProduct = false
                };

                tmpTELREVEXPurgeSettingsItem.AddChild(new TELREVEXPurgeStep(tmpTELREVEXPurgeSettingsItem) { Name = "Unblock", ForwardAmountType = E_PurgeForwardAmountType.Steps, ForwardSpeedPerc = 0.1, ForwardSteps = 14, Repetitions = 1, BackwardAmountType = E_PurgeBackwardAmountType.RecoverForwardAmount, BackwardSpeedPerc = 0.1 });
                tmpTELREVEXPurgeSettingsItem.AddChild(new TELREVEXPurgeStep(tmpTELREVEXPurgeSettingsItem) { Name = "Purge", ForwardAmountType = E_PurgeForwardAmountType.Ml, ForwardSpeedPerc = 25, ForwardMl = 0.5, Repetitions = 1, BackwardAmountType = E_PurgeBackwardAmountType.UseSuckback });

                // Forward and backward amounts are computed for each step before its item is
                // added.
                foreach (var item in tmpTELREVEXPurgeSettingsItem.Childs)
                {
                    item.CalculateForward();
                    item.CalculateBackward();
                }

                AddChild(tmpTELREVEXPurgeSettingsItem);



                tmpTELREVEXPurgeSettingsItem = new TELREVEXPurgeSettingsItem(this)
                {
                    Name = "Advanced",
                    AlarmTime = new TimeSpan(72, 0, 0),
                    IsAlarmEnabled = true,
                    RecoverProduct = false
                };

                tmpTELREVEXPurgeSettingsItem.AddChild(new TELREVEXPurgeStep(tmpTELREVEXPurgeSettingsItem) { Name = "Unblock", ForwardAmountType = E_PurgeForwardAmountType.Steps, ForwardSpeedPerc = 0.1, ForwardSteps = 14, Repetitions = 3, BackwardAmountType = E_PurgeBackwardAmountType.RecoverForwardAmount, BackwardSpeedPerc = 0.1 });
                tmpTELREVEXPurgeSettingsItem.AddChild(new TELREVEXPurgeStep(tmpTELREVEXPurgeSettingsItem) { Name = "Purge", ForwardAmountType = E_PurgeForwardAmountType.Ml, ForwardSpeedPerc = 25, ForwardMl = 2, Repetitions = 1, BackwardAmountType = E_PurgeBackwardAmountType.UseSuckback });

                foreach (var item in tmpTELREVEXPurgeSettingsItem.Childs)
                {
                    item.CalculateForward();
                    item.CalculateBackward();
                }

                AddChild(tmpTELREVEXPurgeSettingsItem);

                tmpTELREVEXPurgeSettingsItem = null;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Recomputes the forward and backward amounts of every step of every item, since these
        /// follow the calibration; errors are logged, not rethrown.
        /// </summary>
        internal void OnCalibrationChanged()
        {
            try
            {
                foreach (var tmpCirculationStep in Childs.SelectMany(item => item.Childs))
                {
                    tmpCirculationStep.CalculateForward();
                    tmpCirculationStep.CalculateBackward();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
    }
}
