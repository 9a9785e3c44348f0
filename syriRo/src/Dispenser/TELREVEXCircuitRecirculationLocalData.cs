/*
 * Tracks how far the contents of a circuit's pipe have separated, as a percentage kept within 0 to
 * 100 and as the matching volume in ml, which comes from the pipe capacity in the parent circuit's
 * recirculation settings. RefreshCurrentSeparationPerc raises the percentage in line with the time
 * since the last refresh, reaches 100 once the full separation time has passed, and reports
 * whether the dispense threshold is reached. HasDispensed refreshes first and then subtracts the
 * dispensed volume. The percentage and refresh time are saved to XML, and loading them runs a
 * refresh so time spent offline is counted. When settings are missing or incomplete, every
 * calculation is skipped.
 */
namespace syriRo.Dispenser
{
    using System;
    using System.Xml.Linq;
    using hDispenserInterfaces;
    using hStorageManagementPCL;
    public class TELREVEXCircuitRecirculationLocalData : hSynchronizableBaseItem, IXElementSerializableItem
    {
        private ICircuit _Parent = null;
        private double _CurrentSeparationPerc = 0;
        private DateTime? _LastSeparationPercRefresh = null;

        public TELREVEXCircuitRecirculationLocalData(ICircuit pParent)
        {
            Initialize(pParent);
        }

        public ICircuit Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged(nameof(Parent));
                }
            }
        }

        public double CurrentSeparationPerc
        {
            get
            {
                return _CurrentSeparationPerc;
            }
            set
            {

                if (_CurrentSeparationPerc != value)
                {
                    // The inequality check uses the raw value, so setting 150 while already at 100
                    // still stores 100 and raises both notifications.
                    _CurrentSeparationPerc = Math.Min(Math.Max(value, 0), 100);

                    OnPropertyChanged(nameof(CurrentSeparationPerc));
                    // CurrentSeparatedMl is derived from the percentage, so its listeners are
                    // notified as well.
                    OnPropertyChanged(nameof(CurrentSeparatedMl));
                }
            }
        }

        public DateTime? LastSeparationPercRefresh
        {
            get
            {
                return _LastSeparationPercRefresh;
            }
            set
            {
                if (_LastSeparationPercRefresh != value)
                {
                    _LastSeparationPercRefresh = value;
                    OnPropertyChanged(nameof(LastSeparationPercRefresh));
                }
            }
        }

        public double CurrentSeparatedMl
        {
            get
            {
                if ((Settings != null) && (Settings.IsEnableAndHasAllData))
                {
                    // Example: with PipeCapacityMl 200 and a percentage of 25, this returns 50 ml.
                    return Settings.PipeCapacityMl * (CurrentSeparationPerc / 100.0);
                }

                return 0;
            }
            set
            {
                if ((Settings != null) && (Settings.IsEnableAndHasAllData))
                {
                    // This is the inverse of the getter. With a capacity of 200, setting 50 ml
                    // stores 25%, and the percentage setter then clamps the result.
                    this.CurrentSeparationPerc = (value * 100) / Settings.PipeCapacityMl;
                }
            }
        }

        public void HasDispensed(double pMl)
        {
            try
            {
                if ((Settings != null) && (Settings.IsEnableAndHasAllData))
                {
                    // Refreshing first counts the separation built up until now before the
                    // dispensed volume is removed. Example: at 30% of 200 ml (60 ml), dispensing
                    // 20 ml leaves 40 ml, which is 20%. A result below zero clamps to 0.
                    this.RefreshCurrentSeparationPerc();

                    this.CurrentSeparatedMl -= pMl;
                }
            }
            catch (Exception Error)
            {
                this._Log.Error("Runtime error", Error);
                throw;
            }
        }

        public bool RefreshCurrentSeparationPerc()
        {
            try
            {
                if ((Settings != null) && (Settings.IsEnableAndHasAllData))
                {
                    // With no earlier refresh on record, the pipe is treated as fully separated.
                    if (LastSeparationPercRefresh.HasValue)
                    {
                        var DeltaAfterLastRefresh = (DateTime.Now - LastSeparationPercRefresh.Value);

                        if (DeltaAfterLastRefresh < Settings.FullSeparationTime)
                        {
                            // Example: a FullSeparationTime of 4 h adds 25 points per hour, so 1.5
                            // h since the last refresh adds 37.5 points. The setter caps the total
                            // at 100.
                            var PercAddedPerHour = 100.0 / Settings.FullSeparationTime.TotalHours;

                            CurrentSeparationPerc += PercAddedPerHour * DeltaAfterLastRefresh.TotalHours;
                        }
                        else
                        {
                            CurrentSeparationPerc = 100.0;
                        }
                    }
                    else
                    {
                        this.CurrentSeparationPerc = 100.0;
                    }

                    // The timestamp moves forward on every refresh, so the next call adds only the
                    // time after this one, and frequent calls don't inflate the total.
                    this.LastSeparationPercRefresh = DateTime.Now;

                    // Returns true when the percentage has reached the threshold. When settings
                    // are unavailable, false is returned instead.
                    return this.CurrentSeparationPerc >= this.Settings.SeparationPercDispenseThreshold;
                }

                return false;
            }
            catch (Exception Error)
            {
                this._Log.Error("Runtime error", Error);
                throw;
            }
        }

        public TELREVEXCircuitRecirculationSettings Settings
        {
            get
            {
                try
                {
                    // This is resolved through Parent on every access and returns null when any
                    // link in the chain is null.
                    return (Parent?.Settings?.DispenserSpecificSettings != null) ? 
                                (Parent?.Settings?.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings).RecirculationSettings : 
                                null;
                }
                catch (Exception Error)
                {
                    this._Log.Error("Runtime error", Error);
                    throw;
                }
            }
        }

        private void Initialize(ICircuit pParent)
        {
            try
            {
                this._Parent = pParent;
            }
            catch (Exception Error)
            {
                this._Log.Error("Runtime error", Error);
                throw;
            }
        }

        public XElement ToXElement()
        {
            XElement ret = null;

            try
            {
                // A null LastSeparationPercRefresh becomes an empty element, which FromXElement
                // reads back as null.
                ret = new XElement(this.ClassName,
                        new XElement("CurrentSeparationPerc", this.CurrentSeparationPerc),
                        new XElement("LastSeparationPercRefresh", this.LastSeparationPercRefresh));
            }
            catch (Exception Error)
            {
                this._Log.Error("Runtime error", Error);
                ret = null;
            }

            return ret;
        }

        public Boolean FromXElement(XElement pArgs)
        {
            Boolean ret = false;

            try
            {
                if (pArgs != null)
                {
                    XElement Root = pArgs;

                    // Accepts either the item's own element or a parent element that contains it.
                    if (!pArgs.Name.LocalName.Equals(this.ClassName))
                    {
                        Root = pArgs.Element(this.ClassName);
                    }

                    if (Root != null)
                    {
                        // The explicit XElement cast throws if the element is absent or not
                        // numeric. The catch below then logs the error and makes the method return
                        // false.
                        this.CurrentSeparationPerc = (Double)(Root.Element("CurrentSeparationPerc"));

                        if (!String.IsNullOrEmpty(Root.Element("LastSeparationPercRefresh")?.Value))
                        {
                            this.LastSeparationPercRefresh = (DateTime)(Root.Element("LastSeparationPercRefresh"));
                        }
                        else
                        {
                            this.LastSeparationPercRefresh = null;
                        }

                        // Refreshing after loading adds the time elapsed since the stored refresh.
                        this.RefreshCurrentSeparationPerc();
                    }
                    else
                    {
                        // When the element is not found, the item is marked NotInitialized, but
                        // the method still returns true.
                        this.Status = E_SynchronizableItemStatus.NotInitialized;
                    }
                }

                // This is also reached when pArgs is null, so a null argument counts as success.
                ret = true;
            }
            catch (Exception Error)
            {
                ret = false;
                this._Log.Error("Runtime error", Error);
            }

            return ret;
        }
    }


    /// <summary>
    /// Pairs a set of recirculation settings with the valve status wanted before a dispense. It
    /// holds data only.
    /// </summary>
    internal class TELREVEXSwitchingRecirculationValveBeforeDispenseItem
    {
        public TELREVEXCircuitRecirculationSettings Settings { get; set; }
        public bool RequiredStatus { get; set; }

        public TELREVEXSwitchingRecirculationValveBeforeDispenseItem()
        {

        }
    }
}
