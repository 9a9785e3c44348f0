using System;
using hDispenserInterfaces;
using hUnitConverter;
using velveVex;

namespace syriRo.ViewModels
{
    /// <summary>
    /// Logic behind Dispensing colorants page.
    /// </summary>
    public class TELREVEXDispensingColorantsVM : BaseModel
    {
        #region Fields
        private ILog _Log;
        private hVirtualDispenser _Drv;
        private IUnit _DisplayUnit;
        private hDispensingCan _Can;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="pParent">Reference to the dispenser driver.</param>
        public TELREVEXDispensingColorantsVM(hVirtualDispenser pParent)
        {
            try
            {
                // The logger is created first so the catch below can use it.
                this._Log = velveVex.LogManager.GetLogger(this.GetType().Name);
                this._Drv = pParent;
                // If the driver is null or has no unit settings, the exception is only logged and
                // construction still succeeds with DisplayUnit left null.
                this.DisplayUnit = pParent.CustomizablesUnits.ComponentsUnit;
            }
            catch (Exception ex)
            {
                this._Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets which unit to use when displaying colorant weight.
        /// </summary>
        public IUnit DisplayUnit
        {
            get { return _DisplayUnit; }
            // The setter is internal, so pages outside this assembly can read the unit but not
            // change it.
            internal set
            {
                if (_DisplayUnit != value)
                {
                    _DisplayUnit = value;
                    this.OnPropertyChanged("DisplayUnit");
                }
            }
        }

        /// <summary>
        /// Gets reference to dispensing can.
        /// </summary>
        public hDispensingCan Can
        {
            get { return _Can; }
            set
            {
                if (_Can != value)
                {
                    _Can = value;
                    this.OnPropertyChanged("Can");
                }
            }
        }

        /// <summary>
        /// Gets a reference to the dispenser driver.
        /// </summary>
        public hVirtualDispenser Drv
        {
            // Read-only: the driver is fixed by the constructor.
            get { return _Drv; }
        }
        #endregion
    }
}
