using hDispenserInterfaces;
using System.Collections.ObjectModel;
using hStorageManagementPCL;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Calibration interface for dispensing circuit
    /// </summary>
    public class TELREVEXCalibrationDispensingCanItemCircuit : hDispensingCanItemCircuit
    {        
        #region Constructors
        public TELREVEXCalibrationDispensingCanItemCircuit(): base()
        {            
        }
        #endregion
    }

    /// <summary>
    /// Calibration interface for canister inside collection
    /// </summary>
    public class TELREVEXCalibrationDispensingCanItem : hDispensingCanItem
    {
        #region Fields
        /// <summary>
        /// Holds only the reference to the circuit being calibrated. Setting it raises no change
        /// notification.
        /// </summary>
        ICircuit _CurrentCalibrationCircuit;
        #endregion

        #region Constructors
        public TELREVEXCalibrationDispensingCanItem(): base() { }
        #endregion
        #region Properties
        /// <summary>
        /// Circuit to be on calibration process
        /// </summary>
        public ICircuit CurrentCalibrationCircuit
        {
            get { return _CurrentCalibrationCircuit; }
            set
            {
                // Writing the same circuit again does nothing.
                if (value != _CurrentCalibrationCircuit)
                {
                    _CurrentCalibrationCircuit = value;
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// Collection to contain canisters to calibrate (one canister, could be more)
    /// </summary>
    public class TELREVEXCalibrationDispensingCan : hDispensingCan
    {
        #region Constructors
        public TELREVEXCalibrationDispensingCan() : base() { }
        #endregion
    }
}
