/*
 * Models named dispenser calibration presets, each pairing an options object and a data object
 * that live as Options.xml and Data.xml in one preset directory. A preset built with a path
 * creates both objects and points them at that directory. Load and Save then handle options first
 * and data second, stop at the first false, and report any exception as false instead of throwing
 * it. The preset list, once initialized with a dispenser, asks that dispenser for the
 * CalibrationPresets configuration directory. The preset raises change events when Name, Options
 * or Data is replaced.
 */
using hDispenserInterfaces;
using velveVex;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXCalibrationPreset : INotifyPropertyChanged
    {
        #region Private Members ...........................................................................
        private ILog _Log = null;
        private TELREVEXCalibrationPresets _Parent = null;
        private TELREVEXCalibrationOptions _Options = null;
        private TELREVEXCalibrationData _Data = null;
        #endregion Private Members ........................................................................

        #region Constructor ===============================================================================
        /// <summary>
        /// Passes an empty path, so Initialize creates neither Options nor Data. Both stay null
        /// until they are assigned through their properties, and a Load or Save before that ends in
        /// the catch block and returns false.
        /// </summary>
        public TELREVEXCalibrationPreset(TELREVEXCalibrationPresets pParent, string pPresetName) : this(pParent, pPresetName, "") { }
        public TELREVEXCalibrationPreset(TELREVEXCalibrationPresets pParent, string pPresetName, string pPresetPath)
        {
            // The logger is obtained before Initialize runs, so a failure there can be logged.
            _Log = LogManager.GetLogger(GetType().Name);

            _Parent = pParent;
            _Name   = pPresetName;
            // _Name is set directly rather than through Name, so construction raises no
            // PropertyChanged event.
            Initialize(pPresetPath);
        }
        #endregion Constructor ============================================================================

        #region Public Properties ========================================================================
        string _Name = "";
        public string Name 
        {
            get { return _Name; }
            set
            {
                // For strings this compares text, so assigning an equal name raises no event.
                if (value != _Name)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        public TELREVEXCalibrationOptions Options
        {
            get { return _Options; }
            set
            {
                // Replacing the options object does not repoint its FilePath or FileName; the
                // caller must set them.
                if (value != _Options)
                {
                    _Options = value;
                    OnPropertyChanged("Options");
                }
            }
        }
        public TELREVEXCalibrationData Data
        {
            get { return _Data; }
            set
            {
                if (value != _Data)
                {
                    _Data = value;
                    OnPropertyChanged("Data");
                }
            }
        }
        #endregion Public Properties =====================================================================

        #region Private Methods ==========================================================================
        /// <summary>
        /// Only the empty string skips creation. Any other value, null included, creates both
        /// objects with that value as their directory.
        /// </summary>
        private void Initialize(string pPresetPath)
        {
            try 
            {
                if (pPresetPath != "")
                {
                    // Calibration options ...........................
                    _Options = new TELREVEXCalibrationOptions();
                    _Options.FilePath = pPresetPath;
                    _Options.FileName = "Options.xml";

                    // Calibration data ..............................
                    _Data = new TELREVEXCalibrationData(null);
                    _Data.FilePath = pPresetPath;
                    _Data.FileName = "Data.xml";
                }
            }
            catch (Exception err)
            {
                // Logs and rethrows, so a failing constructor propagates to whoever builds the
                // preset.
                _Log.Error("Runtime error", err);
                throw;
            }
        }
        #endregion Private Methods =======================================================================

        #region Public Methods ===========================================================================
        /// <summary>
        /// Data is loaded only when options loaded successfully. For example, options true and data
        /// false gives false, while options false gives false and leaves data untouched. Exceptions
        /// are logged and never leave this method.
        /// </summary>
        public bool Load()
        {
            bool result = false;

            try 
            {
                result = _Options.Load();
                if (result)
                {
                    result = _Data.Load();
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
                result = false;
            }

            return result;
        }
        /// <summary>
        /// Follows the same order as Load: a false from the options save skips the data save, and
        /// any exception is logged and turned into false.
        /// </summary>
        public bool Save()
        {
            bool result = false;

            try 
            {
                result = _Options.Save();
                if (result)
                {
                    result = _Data.Save();
                }
            }
            catch (Exception err)
            {
                _Log.Error("Runtime error", err);
                result = false;
            }

            return result;
        }
        #endregion Public Methods ========================================================================

        #region INotifyPropertyChanged Implementation ====================================================
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion INotifyPropertyChanged Implementation =================================================
    }
    /// <summary>
    /// Holds presets through the ordinary List methods. DispenserParent stays null and
    /// DirectoryFullPath stays empty until Initialize is called.
    /// </summary>
    public class TELREVEXCalibrationPresets : List<TELREVEXCalibrationPreset>, INotifyPropertyChanged
    {
        // Private fields -------------------------------------------------------------------
        private ILog _Log = null;
        private SAETPCPRev1Dispenser _DispenserParent = null;
        private string _DirectoryFullPath = "";
        //-----------------------------------------------------------------------------------

        // Property ================================================================================
        public SAETPCPRev1Dispenser DispenserParent
        {
            get
            {
                return _DispenserParent;
            }
        }
        public string DirectoryFullPath
        {
            get
            {
                return _DirectoryFullPath;
            }
        }
        //========================================================================================

        // Public methods ==========================================================================
        public void Initialize(SAETPCPRev1Dispenser pDispenserParent)
        {
            try 
            {
                _Log = LogManager.GetLogger(GetType().Name);

                _DispenserParent = pDispenserParent;
                // Asks the dispenser for the CalibrationPresets folder inside the dispenser
                // implementor's configuration-files section.
                _DirectoryFullPath = _DispenserParent.GetPathForSection(E_StorableItemSection.ConfigurationFiles,
                                                                      E_StorableItemSectionOwner.DispenserImplementor,
                                                                      true, "CalibrationPresets");
            }
            catch (Exception err)
            {
                // Logs and rethrows. If the path lookup throws, _DispenserParent is already
                // assigned while _DirectoryFullPath keeps its previous value.
                _Log.Error("Runtime error", err);
                throw;
            }
        }
        //========================================================================================

        // INotifyPropertyChanged -----------------------------------------------------------
        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion INotifyPropertyChanged Implementation
    }
}
