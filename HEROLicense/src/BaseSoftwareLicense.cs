/*
 * Tracks whether the software is registered, in trial or expired. It keeps encrypted trial dates,
 * counters, flags and used activation codes in three places: an INI license file under the data
 * path, a current-user registry key and a local-machine registry key. CheckLicense calls
 * LoadAndManageLicenseInformation to read and cross-check the copies and charge elapsed days, then
 * writes the trial values back through SaveLicenseInformation. Register validates an activation
 * code against the request code, merges it into the stored activation code and persists it. Nearly
 * every member first requires IsActive, which ActivateClass sets with a key shared by the request
 * and activation code objects, and otherwise throws TypeLoadException. A separate online path
 * builds a pending request, sends it through the back-end handler and registers any accepted code
 * that CheckOnlineLicenseStatus gets back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.IO;
using System.Windows.Forms;
using hAMSLicense;
using hAMSLicenseDataModel;

namespace HERO_License
{
    /// <summary>
    /// Extends BaseActivatedClass, whose ActivateClass and DeactivateClass are overridden at the
    /// end. The IsActive flag and ActivationKey used throughout are not declared in this class;
    /// ActivationKey feeds every Crypting and ActivationCode built here, so values saved under one
    /// key only decode under the same key.
    /// </summary>
    public class BaseSoftwareLicense : BaseActivatedClass
    {
        /// <summary>
        /// Starts as Expired, so an instance that has never loaded anything cannot report a working
        /// license. LoadAndManageLicenseInformation also resets it to Expired before deciding.
        /// </summary>
        protected E_SoftwareLicenseType _LicenseType = E_SoftwareLicenseType.Expired;
        /// <summary>
        /// Trial length granted on a first run, when it is copied into _TrialDaysLeft. On later
        /// loads it is replaced by the stored FTTD value, so changing it only matters before the
        /// first check.
        /// </summary>
        protected int _FirstTimeTrialDays = 120;
        /// <summary>
        /// Remaining trial days. Each load lowers it by the days charged since the last check, and
        /// the final step sets it to 0 when it has reached or passed zero.
        /// </summary>
        protected int _TrialDaysLeft;
        /// <summary>
        /// Replaced by the stored FTD value on load, or by DateTime.Now on a first run or when the
        /// stored date lies in the future.
        /// </summary>
        protected DateTime _FirstTimeDate = DateTime.Now;
        /// <summary>
        /// Replaced by the stored TLCD value on load and then set to DateTime.Now at the end of
        /// every successful load, so the next save records today as the last check.
        /// </summary>
        protected DateTime _TrialLastCheckDate = DateTime.Now;
        /// <summary>
        /// Outcome of the last load. During a load it is only raised through
        /// SetMaxValCheckLicenseResult, so the worst problem found wins.
        /// </summary>
        protected E_CheckLicenseResult _CheckLicenseResult = E_CheckLicenseResult.NotChecked;
        /// <summary>
        /// The bytes of its CryptedCode name the license file and both registry subkeys. They are
        /// also the text sent in online requests after FormatRequestCode groups them.
        /// </summary>
        protected RequestCode _ReqCode = new RequestCode();
        /// <summary>
        /// Accumulated activation code. Register merges each accepted code into it with the +
        /// operator, its Flags are persisted in the license file, and
        /// LoadAndManageLicenseInformation rebuilds it from the stored Code entry.
        /// </summary>
        protected ActivationCode _ActCode = new ActivationCode();
        /// <summary>
        /// String forms of activation codes that have already been consumed. Only Period
        /// registrations add to it. Register refuses any code already listed here, and each load
        /// rebuilds the list from the INI file and both registry keys.
        /// </summary>
        protected List<String> _AlreadyUsed = new List<string>();
        /// <summary>
        /// Base keys under which a subkey per request code is created. The local-machine one is
        /// combined in RegistryLocalMachineSubKey and the current-user one in
        /// RegistryCurrentUserSubKey.
        /// </summary>
        protected String _RegistryLocalMachineLicensePath = @"Software\C199FA66732842";
        protected String _RegistryCurrentUserLicensePath = @"Software\D119FA667A2841";
        /// <summary>
        /// Folder holding the .lic file. OnInitialize sets it, and both load and save create the
        /// folder when it is absent.
        /// </summary>
        protected String _DataPath;
        /// <summary>
        /// Trial-day threshold at or below which NeedToAdvise reports true for a Trial license.
        /// </summary>
        protected int _AdviseDaysBeforeExpire = 30;
        /// <summary>
        /// Folder searched by PendingRequestFileExists. While it stays empty, Path.Combine yields a
        /// bare file name that resolves against the current directory.
        /// </summary>
        protected String _PendingRequestFilePath = "";         
        protected String _PendingRequestFileExtension = ".xml";

        /// <summary>
        /// Back-end client for logins and online requests. OnInitialize creates it with the managed
        /// software id and points its XML save path at the license folder.
        /// </summary>
        protected hAMSLicenseBackEndHandler _AMSLicenseHandler;
        /// <summary>
        /// Request being built or resent online. Create_Update_PendingRequest refills it and
        /// SavePendingRequest writes it out.
        /// </summary>
        protected PendingRequest _PendingRequest;
        /// <summary>
        /// User returned by the handler after the last AMSLicenseLogin call.
        /// </summary>
        private hAMSLicenseDataModel.User _AMSLoggedUser;
        protected Boolean _PendingRequestExists;

        /// <summary>
        /// OnInitialize reads ManagedSoftwareID and DataPath, whose getters require IsActive, so
        /// this constructor completes only when the instance is already active.
        /// </summary>
        public BaseSoftwareLicense()
        {
            try
            {
                OnInitialize();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Activation has to come before OnInitialize because OnInitialize reads SoftwareID through
        /// ManagedSoftwareID, as well as DataPath, and both throw TypeLoadException while the
        /// instance is inactive.
        /// </summary>
        public BaseSoftwareLicense(byte[] pActivationKey)
        {
            try
            {
                this.ActivateClass(pActivationKey);
                OnInitialize();
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the license type
        /// </summary>
        public E_SoftwareLicenseType LicenseType
        {
            get
            {
                // Reports Expired both when inactive and when no check has set
                // _CheckLicenseResult. A caller therefore sees Trial or Registered only after
                // CheckLicense, Register or ResetLicense has run.
                if (this.IsActive)
                {
                    if (this._CheckLicenseResult != E_CheckLicenseResult.NotChecked)
                    {
                        return this._LicenseType;
                    }
                    else
                    {
                        return E_SoftwareLicenseType.Expired;
                    }
                }
                else
                {
                    return E_SoftwareLicenseType.Expired;
                }
            }
            // Used by Register. Unlike the getter, it throws when the instance is inactive.
            internal set
            {
                if (this.IsActive)
                {
                    this._LicenseType = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets and sets the first time trial days of the class
        /// </summary>
        public int FirstTimeTrialDays
        {
            // Throws rather than returning a default when inactive; this holds for most properties
            // of this class.
            get
            {
                if (this.IsActive)
                {
                    return this._FirstTimeTrialDays;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            // Set this before the first CheckLicense for a new install, since a first run copies
            // it into TrialDaysLeft.
            set
            {
                if (this.IsActive)
                {
                    this._FirstTimeTrialDays = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Returns the days left trial
        /// </summary>
        public int TrialDaysLeft
        {
            // Value from the last load or Register call. It is not recomputed on read, so it stays
            // at the count charged when CheckLicense last ran.
            get
            {
                if (this.IsActive)
                {
                    return this._TrialDaysLeft;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            internal set
            {
                if (this.IsActive)
                {
                    this._TrialDaysLeft = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets the date of first time ever the software is used
        /// </summary>
        public DateTime FirstTimeDate
        {
            // Stored first-use date as chosen by the last load: the earliest of the decoded copies
            // when they disagree.
            get
            {
                if (this.IsActive)
                {
                    return this._FirstTimeDate;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            internal set
            {
                if (this.IsActive)
                {
                    this._FirstTimeDate = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets the date of last time the class was checked
        /// </summary>
        public DateTime TrialLastCheckDate
        {
            // After a successful load this holds the moment of that load, because
            // LoadAndManageLicenseInformation stamps DateTime.Now at its end.
            get
            {
                if (this.IsActive)
                {
                    return this._TrialLastCheckDate;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            internal set
            {
                if (this.IsActive)
                {
                    this._TrialLastCheckDate = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets the last result of check SoftLicense
        /// </summary>
        public E_CheckLicenseResult CheckLicenseResult
        {
            get
            {
                // Returns NotChecked while inactive instead of throwing, so it can be read safely
                // before activation.
                if (this.IsActive)
                {
                    return this._CheckLicenseResult;
                }
                else
                {
                    return E_CheckLicenseResult.NotChecked;
                }
            }
            internal set
            {
                if (this.IsActive)
                {
                    this._CheckLicenseResult = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Reads and writes straight through to the request code object. The same holds for
        /// SoftwareID, FreeInfo, FreeInfoLenght, SoftwareSubID and RequestCode below.
        /// </summary>
        public Byte[] LicenseID
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ReqCode.LicenseID;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._ReqCode.LicenseID = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// ManagedSoftwareID reads this byte, and OnInitialize passes the resulting id to the
        /// back-end handler.
        /// </summary>
        public Byte SoftwareID
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ReqCode.SoftwareID;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._ReqCode.SoftwareID = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        public Byte[] FreeInfo
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ReqCode.FreeInfo;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._ReqCode.FreeInfo = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        public int FreeInfoLenght
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ReqCode.FreeInfoLenght;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._ReqCode.FreeInfoLenght = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        public E_SoftwareID ManagedSoftwareID
        {
            get
            {
                try
                {
                    // Unknown is both the starting value and the loop's keep-going condition, so
                    // the search ends at the first member that matches.
                    E_SoftwareID _sofId = E_SoftwareID.Unknown;
                    Array _Ids = System.Enum.GetValues(typeof(E_SoftwareID));
                    if (_Ids != null)
                    {
                        // Example: if SoftwareID is 3, the loop scans members in their value order
                        // and stops on the one whose value cast to a byte is 3. If none matches,
                        // Unknown is returned.
                        for (int i = 0; i< _Ids.Length && _sofId == E_SoftwareID.Unknown; i++)
                        {
                            // The value is cast to int and then truncated to a byte, so a member
                            // whose value is 259 would also match SoftwareID 3.
                            if ((byte)((int)_Ids.GetValue(i)) == this.SoftwareID)
                            {
                                _sofId = (E_SoftwareID)((int)_Ids.GetValue(i));
                            }
                        }
                    }
                    return _sofId;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
            set
            {
                try
                {
                    // Storing keeps only the low byte of the enum value. The round trip through
                    // the getter therefore holds only for members whose values fit in a byte.
                    this.SoftwareID = (byte)value;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        public Byte SoftwareSubID
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ReqCode.SoftwareSubID;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._ReqCode.SoftwareSubID = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// The encrypted request bytes. RequestCodeByteCount, LicenseFileName and the registry
        /// subkey names are all derived from this value.
        /// </summary>
        public Byte[] RequestCode
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ReqCode.CryptedCode;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._ReqCode.CryptedCode = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// The enum naming the flag indexes of this licence; the base licence names none.
        /// </summary>
        public virtual Type TypeOfFlagsEnum
        {
            get { return null; }
        }
        /// <summary>
        /// Bits live on the accumulated activation code. The internal setter is used when a load
        /// finds the file's flags disagreeing with the code's.
        /// </summary>
        public virtual int Flags
        {
            get
            {
                if (this.IsActive)
                {
                    return this._ActCode.Flags;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            internal set
            {
                if (this.IsActive)
                {
                    this._ActCode.Flags = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets and sets the path where to save license information
        /// </summary>
        public String DataPath
        {
            // Path of the folder only; LicenseFileCompletePath appends a backslash and
            // LicenseFileName to it.
            get
            {
                if (this.IsActive)
                {
                    return this._DataPath;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._DataPath = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets and sets the registry local machine license path
        /// </summary>
        public String RegistryLocalMachineLicensePath
        {
            // Changing this after licenses were saved makes the next load look in a different key,
            // so values written under the old path are no longer found.
            get
            {
                if (this.IsActive)
                {
                    return this._RegistryLocalMachineLicensePath;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._RegistryLocalMachineLicensePath = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets and sets the registry CurrentUser license path
        /// </summary>
        public String RegistryCurrentUserLicensePath
        {
            // Same rule as the local-machine path: loads only read the path that is current at the
            // time.
            get
            {
                if (this.IsActive)
                {
                    return this._RegistryCurrentUserLicensePath;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._RegistryCurrentUserLicensePath = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets the Registry Local Machine subkey
        /// </summary>
        public String RegistryLocalMachineSubKey
        {
            get
            {
                try
                {
                    // Converts a copy so the request code's own array is never handed to the
                    // converter. The subkey is the base path plus the request code text.
                    Byte[] _code = (Byte[])this._ReqCode.CryptedCode.Clone();
                    return this._RegistryLocalMachineLicensePath + @"\" + Common.GetStringFromByteArray(_code);
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Gets the Registry Local Machine full path
        /// </summary>
        public String RegistryLocalMachineFullPath
        {
            get
            {
                try
                {
                    // RegistryKey.ToString gives the hive name, for example HKEY_LOCAL_MACHINE,
                    // which is the prefix Registry.GetValue and SetValue expect in a full key
                    // path.
                    return Microsoft.Win32.Registry.LocalMachine + @"\" + this.RegistryLocalMachineSubKey;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Gets the Registry Current User subkey
        /// </summary>
        public String RegistryCurrentUserSubKey
        {
            get
            {
                try
                {
                    Byte[] _code = (Byte[])this._ReqCode.CryptedCode.Clone();
                    // Uses the request code bytes in reverse order, so the current-user subkey
                    // name differs from the local-machine one. Example: bytes {1,2,3} become
                    // {3,2,1} before conversion.
                    Byte[] __code = new Byte[_code.Length];
                    // Index i takes the byte at Length-1-i. An empty request code gives an empty
                    // name and a subkey equal to the base path.
                    for (int i = 0; i < __code.Length; i++)
                    {
                        __code[i] = _code[__code.Length - i - 1];
                    }
                    return this._RegistryCurrentUserLicensePath + @"\" + Common.GetStringFromByteArray(__code);
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Gets the Registry Current User full path
        /// </summary>
        public String RegistryCurrentUserFullPath
        {
            get
            {
                try
                {
                    // Full path in the HKEY_CURRENT_USER form used by the static Registry.GetValue
                    // and SetValue calls during load and save.
                    return Microsoft.Win32.Registry.CurrentUser + @"\" + this.RegistryCurrentUserSubKey;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Gets the registry sub key for first time time.
        /// This key is studied to be invisible for non-advanced users.
        /// </summary>
        public String RegistryFirstTimeSubKey
        {
            get
            {
                try
                {
                    if (this.IsActive)
                    {
                        // Fixed key shared by every license. Each license keeps its own first-run
                        // marker there as a value named after LicenseFileName.
                        return @"Software\E516489923695511";
                    }
                   else
                    {
                        throw new TypeLoadException();
                    }
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Gets the Registry full path for first time key
        /// </summary>
        public String RegistryFirstTimeFullPath
        {
            get
            {
                try
                {
                    if (this.IsActive)
                    {
                        // Full path in which LoadAndManageLicenseInformation sets and reads the
                        // first-run marker, and which ResetLicense clears.
                        return Microsoft.Win32.Registry.CurrentUser + @"\" + this.RegistryFirstTimeSubKey;
                    }
                    else
                    {
                        throw new TypeLoadException();
                    }
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Gets the License file name
        /// </summary>
        public String LicenseFileName
        {
            get
            {
                if (this.IsActive)
                {
                    // One file per request code, named after its text form with a .lic extension.
                    return Common.GetStringFromByteArray(this._ReqCode.CryptedCode) + ".lic";
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets full path of license file
        /// </summary>
        public String LicenseFileCompletePath
        {
            get
            {
                if (this.IsActive)
                {
                    // Joined with a literal backslash, so DataPath should not already end with
                    // one.
                    return this.DataPath + @"\" + this.LicenseFileName;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Gets and sets days before expire that the class will inform about it
        /// </summary>
        public virtual int AdviseDaysBeforeExpire
        {
            // Only compared in NeedToAdvise; it is neither saved nor loaded.
            get
            {
                if (this.IsActive)
                {
                    return this._AdviseDaysBeforeExpire;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            set
            {
                if (this.IsActive)
                {
                    this._AdviseDaysBeforeExpire = value;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
        }
        /// <summary>
        /// Tells you when need to advise you for license, it means that licence is near to expire or be registered
        /// </summary>
        public virtual Boolean NeedToAdvise()
        {
            try
            {
                if (this.IsActive)
                {
                    // Reads the fields directly, so it is not affected by the LicenseType getter's
                    // NotChecked rule.
                    Boolean _NeedsAdvise = false;
                    if (this._LicenseType != E_SoftwareLicenseType.Registered)
                    {
                        // Example: with the default threshold of 30, a Trial with 25 days left
                        // needs advice and one with 31 does not. Expired always needs advice and
                        // Registered never does.
                        if (this._LicenseType == E_SoftwareLicenseType.Expired || (this._LicenseType == E_SoftwareLicenseType.Trial && this._TrialDaysLeft <= this._AdviseDaysBeforeExpire))
                        {
                            _NeedsAdvise = true;
                        }
                    }
                    return _NeedsAdvise;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// gets the request code byte count
        /// </summary>
        public virtual int RequestCodeByteCount
        {
            get
            {
                try
                {
                    // Reads through the RequestCode property, so it also throws TypeLoadException
                    // when inactive.
                    return this.RequestCode.Length;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// gets the activation code byte count
        /// </summary>
        public virtual int ActivationCodeByteCount
        {
            get
            {
                try
                {
                    // Fixed size, independent of the request code length.
                    return 16;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// gets the already used activation codes count
        /// </summary>
        public virtual int UsedActivationCodesCount
        {
            get
            {
                try
                {
                    // Counts only what the last load or Register calls put in the list; it does
                    // not read storage.
                    return _AlreadyUsed.Count;
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// gets if the license is never activated
        /// </summary>
        public virtual Boolean IsNeverActivated
        {
            get
            {
                Boolean _Result = false;
                try
                {
                    // Because only Period codes are added to the used list, a license registered
                    // only with a ForEver code still reports true here. Any failure yields false.
                    _Result = (UsedActivationCodesCount <= 0);
                }
                catch { _Result = false; }
                return _Result;
            }
        }
        /// <summary>
        /// gets and sets the pending request file path
        /// </summary>
        public virtual String PendingRequestFilePath
        {
            get
            {
                // Plain field access, with no IsActive check.
                return _PendingRequestFilePath;
            }
            set
            {
                if (_PendingRequestFilePath != value)
                {
                    _PendingRequestFilePath = value;
                }
            }
        }
        /// <summary>
        /// gets if exists the pending request file
        /// </summary>
        public virtual Boolean PendingRequestFileExists
        {
            get
            {
                // Looks for a file named after the managed software id, for example
                // "<id>_PendingRequest.xml", inside _PendingRequestFilePath.
                return File.Exists(Path.Combine(_PendingRequestFilePath, String.Format("{0}_PendingRequest{1}", ManagedSoftwareID.ToString(), _PendingRequestFileExtension)));
            }
        }
        /// <summary>
        /// The pending request object currently held in memory; it is not read from disk.
        /// </summary>
        public PendingRequest PedingReq
        {
            get
            {
                return _PendingRequest;
            }
        }

        /// <summary>
        /// Null until AMSLicenseLogin has run.
        /// </summary>
        public hAMSLicenseDataModel.User AMSLoggedUser
        {
            get
            {
                return _AMSLoggedUser;
            }
        }

        /// <summary>
        /// Initializes some properties
        /// </summary>
        protected virtual void OnInitialize()
        {
            // License files live in a Licenses subfolder of the HERODataPath returned by
            // SelbeBex.Statics.GalraTo.
            _DataPath = SelbeBex.Statics.GalraTo.HERODataPath + @"\Licenses";
            // The handler is tied to the numeric id of ManagedSoftwareID, which comes from the
            // request code's SoftwareID byte.
            _AMSLicenseHandler = new hAMSLicenseBackEndHandler((Int32)this.ManagedSoftwareID, true);
            // SavePendingRequest writes to the handler's XML save path, so pending requests end up
            // in the same folder as the license file.
            _AMSLicenseHandler.SetXmlSavePath(DataPath);
            // A blank request, so Create_Update_PendingRequest and CheckOnlineLicenseStatus always
            // find an object to work with.
            _PendingRequest = new PendingRequest();
        }
        /// <summary>
        /// Saves the license information
        /// </summary>
        protected virtual void SaveLicenseInformation(Boolean pSaveRegistration, Boolean pSaveTrial, Int32 pActivationCodeFlags)
        {
            if (this.IsActive)
            {
                try
                {
                    // The INI writes need the folder to exist, because the file itself is created
                    // on first write.
                    if (!Directory.Exists(_DataPath))
                    {
                        Directory.CreateDirectory(_DataPath);
                    }
                    // Built with the activation key, so LoadAndManageLicenseInformation can decode
                    // these values only under the same key.
                    Crypting _crypting = new Crypting(this.ActivationKey);
                    if (pSaveRegistration)
                    {
                        // The registration block writes the accumulated code, the flags and the
                        // used-code list. Load rebuilds the code by passing this string to
                        // Common.GetByteArrayFromString.
                        String myCode = _ActCode.ToString();
                        // By default the file gets the encoding of the current Flags.
                        String myFlagsCode = Common.GetStringFromByteArray(_crypting.EncodeInt(this.Flags));
                        SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "License", "Code", myCode);
                        String myActivationCodeFlags = Common.GetStringFromByteArray(_crypting.EncodeInt(pActivationCodeFlags));
                        String myCurrentFlags = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "License", "Flags");
                        // The caller's flags replace the default when they are not -1 and their
                        // encoding differs from what the file already holds. Register passes the
                        // flags of the code it just accepted; CheckLicense passes -1 but does not
                        // save registration anyway.
                        if (pActivationCodeFlags != -1 && !myActivationCodeFlags.Equals(myCurrentFlags))
                        {
                            myFlagsCode = myActivationCodeFlags;
                        }
                        SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "License", "Flags", myFlagsCode);

                        Int32 index;
                        // Entries are numbered from 1, both as keys in the INI Used section and as
                        // Used_n registry values. Load stops at the first missing number, so the
                        // numbering must not have gaps.
                        for (index = 0; index < _AlreadyUsed.Count; index++)
                        {
                            SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "Used", (index + 1).ToString(), _AlreadyUsed[index]);
                            try
                            {
                                // Any registry failure, such as no write access to the
                                // local-machine hive, is ignored and the INI copy still stands.
                                // Because both writes share one try, a failure on the current-user
                                // write also skips the local-machine one.
                                Microsoft.Win32.Registry.SetValue(this.RegistryCurrentUserFullPath, "Used_" + (index + 1).ToString(), _AlreadyUsed[index]);
                                Microsoft.Win32.Registry.SetValue(this.RegistryLocalMachineFullPath, "Used_" + (index + 1).ToString(), _AlreadyUsed[index]);

                            }
                            catch { }
                        }
                    }
                    // Trial values are only written when asked: CheckLicense does so after every
                    // load, and Register does so only for Period codes.
                    if (pSaveTrial)
                    {
                        // FTD, FTTD, TLCD and TDL hold the encrypted first-use date, first trial
                        // length, last check date and days left. Load reads the same names back
                        // from the INI file and, with a Trial_ prefix, from both registry keys.
                        String myFTD = Common.GetStringFromByteArray(_crypting.EncodeDateTime(this._FirstTimeDate));
                        String myFTTD = Common.GetStringFromByteArray(_crypting.EncodeInt(this._FirstTimeTrialDays));
                        String myLCD = Common.GetStringFromByteArray(_crypting.EncodeDateTime(this._TrialLastCheckDate));
                        String myTDL = Common.GetStringFromByteArray(_crypting.EncodeInt(this._TrialDaysLeft));

                        // Each value goes to the INI file first and then to both registry keys.
                        // The registry writes are guarded separately, so a failed registry write
                        // never stops the next value.
                        SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "Trial", "FTD", myFTD);
                        try
                        {
                            Microsoft.Win32.Registry.SetValue(this.RegistryCurrentUserFullPath, "Trial_FTD", myFTD);
                            Microsoft.Win32.Registry.SetValue(this.RegistryLocalMachineFullPath, "Trial_FTD", myFTD);
                        }
                        catch { }

                        SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "Trial", "FTTD", myFTTD);
                        try
                        {
                            Microsoft.Win32.Registry.SetValue(this.RegistryCurrentUserFullPath, "Trial_FTTD", myFTTD);
                            Microsoft.Win32.Registry.SetValue(this.RegistryLocalMachineFullPath, "Trial_FTTD", myFTTD);
                        }
                        catch { }

                        SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "Trial", "TLCD", myLCD);
                        try
                        {
                            Microsoft.Win32.Registry.SetValue(this.RegistryCurrentUserFullPath, "Trial_TLCD", myLCD);
                            Microsoft.Win32.Registry.SetValue(this.RegistryLocalMachineFullPath, "Trial_TLCD", myLCD);
                        }
                        catch { }
                        SelbeBex.Statics.INIFile.WriteINIValue(this.LicenseFileCompletePath, "Trial", "TDL", myTDL);
                        try
                        {
                            Microsoft.Win32.Registry.SetValue(this.RegistryCurrentUserFullPath, "Trial_TDL", myTDL);
                            Microsoft.Win32.Registry.SetValue(this.RegistryLocalMachineFullPath, "Trial_TDL", myTDL);
                        }
                        catch { }
                    }
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
            else
            {
                throw new TypeLoadException();
            }
        }
        /// <summary>
        /// Loads the saved license information
        /// </summary>
        protected virtual void LoadAndManageLicenseInformation()
        {
            if (this.IsActive)
            {
                try
                {
                    // Starts pessimistic. Only the steps below can raise the license to Trial or
                    // Registered, and the result to FirstTime or Normal.
                    _LicenseType = E_SoftwareLicenseType.Expired;
                    _CheckLicenseResult = E_CheckLicenseResult.NotChecked;
                    if (!Directory.Exists(_DataPath))
                    {
                        Directory.CreateDirectory(_DataPath);
                    }
                    String[] _myCurrentUserRegistrySubKeys = null;
                    String[] _myLocalMachineRegistrySubKeys = null;
                    try
                    {
                        // OpenSubKey returns null for a missing key, which makes GetValueNames
                        // throw. The exception is swallowed and the array stays null, meaning the
                        // key holds nothing.
                        _myCurrentUserRegistrySubKeys = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.RegistryCurrentUserSubKey).GetValueNames();
                    }
                    catch { }
                    // A key that exists but has no values is treated the same as a missing one.
                    if (_myCurrentUserRegistrySubKeys != null && _myCurrentUserRegistrySubKeys.Length == 0)
                    {
                        _myCurrentUserRegistrySubKeys = null;
                    }
                    try
                    {
                        // Same handling for the local-machine copy, which may be unreadable
                        // without the right permissions.
                        _myLocalMachineRegistrySubKeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(this.RegistryLocalMachineSubKey).GetValueNames();
                    }
                    catch { }
                    if (_myLocalMachineRegistrySubKeys != null && _myLocalMachineRegistrySubKeys.Length == 0)
                    {
                        _myLocalMachineRegistrySubKeys = null;
                    }

                    Boolean myFirstTimeFound = false;
                    // A first run is only possible when all three stores are empty: no license
                    // file and neither registry key holds values.
                    if (!File.Exists(LicenseFileCompletePath) && _myCurrentUserRegistrySubKeys == null && _myLocalMachineRegistrySubKeys == null)
                    {
                        try
                        {
                            // The marker decides between a real first run and stores that were
                            // removed after an earlier run. An empty or missing marker means first
                            // run; any other value gives UnexpectedDataUnfixed and Expired, and
                            // the stored trial is not read.
                            String myVal = (String)Microsoft.Win32.Registry.GetValue(RegistryFirstTimeFullPath, LicenseFileName, "");
                            if (myVal == null || myVal == "")
                            {
                                myFirstTimeFound = true;
                            }
                            else
                            {
                                this._CheckLicenseResult = E_CheckLicenseResult.UnexpectedDataUnfixed;
                                _LicenseType = E_SoftwareLicenseType.Expired;
                            }
                        }
                        catch { myFirstTimeFound = true; }
                        // Any failure while reading the marker is also treated as a first run.
                        if (myFirstTimeFound)
                        {
                            try
                            {
                                // A non-empty marker is left behind, so if the stores are later
                                // deleted, the next load takes the UnexpectedDataUnfixed path
                                // instead of granting a new trial.
                                Microsoft.Win32.Registry.SetValue(RegistryFirstTimeFullPath, LicenseFileName, "0000000000000001");
                            }
                            catch { }
                        }
                    }
                    // On a first run the full trial starts now. The final step makes it Trial, or
                    // Expired when FirstTimeTrialDays is 0 or less.
                    if (myFirstTimeFound)
                    {
                        _CheckLicenseResult = E_CheckLicenseResult.FirstTime;
                        _TrialDaysLeft = this._FirstTimeTrialDays;
                        _FirstTimeDate = DateTime.Now;
                    }
                    else
                    {
                        // The whole stored-data block is skipped when the marker showed removed
                        // stores, leaving the result at UnexpectedDataUnfixed.
                        if (_CheckLicenseResult != E_CheckLicenseResult.UnexpectedDataUnfixed)
                        {
                            // Normal is the baseline, which later problems can only raise through
                            // SetMaxValCheckLicenseResult.
                            _CheckLicenseResult = E_CheckLicenseResult.Normal;
                            Crypting _crypting = new Crypting(this.ActivationKey);
                            this._LicenseType = E_SoftwareLicenseType.Expired;

                            // ReadINIValue is compared against "" below, so an absent key has to
                            // come back as an empty string for these checks to hold.
                            String myCryptedCode = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "License", "Code");
                            String myCryptedFlags = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "License", "Flags");

                            if (myCryptedCode != "")
                            {
                                try
                                {
                                    this._ActCode.CryptedCode = Common.GetByteArrayFromString(myCryptedCode);
                                    // Only a stored code that validates against this request code
                                    // and is of the ForEver type makes the license Registered. A
                                    // Period code stored here leaves the trial logic in charge.
                                    if (this._ActCode.IsValid(this._ReqCode, false) && this._ActCode.LicenseType == E_LicenseType.ForEver)
                                    {
                                        this._LicenseType = E_SoftwareLicenseType.Registered;
                                    }
                                }
                                catch { }
                            }
                            // The file's flags are checked against the flags carried by the stored
                            // activation code, so editing either one alone shows up as a mismatch.
                            if (myCryptedFlags != "")
                            {
                                try
                                {
                                    Int32 _TmpFlags = _crypting.DecodeInt(Common.GetByteArrayFromString(myCryptedFlags));
                                    if (_ActCode.Flags != _TmpFlags)
                                    {
                                        this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                        // On mismatch the smaller integer wins. Example: the code
                                        // says 7 and the file says 5, so Flags becomes 5 and the
                                        // result is raised to UnexpectedDataFixed.
                                        this.Flags = System.Math.Min(_ActCode.Flags, _TmpFlags);

                                    }
                                }
                                catch { }
                            }

                            // Each value has three slots: 0 for the INI file, 1 for the
                            // current-user key and 2 for the local-machine key. An empty string
                            // marks a copy that is absent or unreadable.
                            String[] myCryptedFirstTimeDate = new string[] { "", "", "" };
                            String[] myCryptedFirstTimeTrialDays = new string[] { "", "", "" };
                            String[] myCryptedTrialLastCheckDate = new string[] { "", "", "" };
                            String[] myCryptedTrialDaysLeft = new string[] { "", "", "" };

                            myCryptedFirstTimeDate[0] = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "Trial", "FTD");
                            myCryptedFirstTimeTrialDays[0] = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "Trial", "FTTD");
                            myCryptedTrialLastCheckDate[0] = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "Trial", "TLCD");
                            myCryptedTrialDaysLeft[0] = SelbeBex.Statics.INIFile.ReadINIValue(this.LicenseFileCompletePath, "Trial", "TDL");

                            // Registry slots are read only when that key had values, so a missing
                            // key leaves its slot empty.
                            if (_myCurrentUserRegistrySubKeys != null)
                            {
                                try
                                {
                                    // Registry.GetValue returns the "" default for a missing value
                                    // name and null for a missing key. A non-string value makes
                                    // the cast throw. All of these end as "".
                                    myCryptedFirstTimeDate[1] = (String)Microsoft.Win32.Registry.GetValue(RegistryCurrentUserFullPath, "Trial_FTD", "");
                                    if (myCryptedFirstTimeDate[1] == null)
                                    {
                                        myCryptedFirstTimeDate[1] = "";
                                    }
                                }
                                catch { myCryptedFirstTimeDate[1] = ""; }
                                try
                                {
                                    myCryptedFirstTimeTrialDays[1] = (String)Microsoft.Win32.Registry.GetValue(RegistryCurrentUserFullPath, "Trial_FTTD", "");
                                    if (myCryptedFirstTimeTrialDays[1] == null)
                                    {
                                        myCryptedFirstTimeTrialDays[1] = "";
                                    }
                                }
                                catch { myCryptedFirstTimeTrialDays[1] = ""; }
                                try
                                {
                                    myCryptedTrialLastCheckDate[1] = (String)Microsoft.Win32.Registry.GetValue(RegistryCurrentUserFullPath, "Trial_TLCD", "");
                                    if (myCryptedTrialLastCheckDate[1] == null)
                                    {
                                        myCryptedTrialLastCheckDate[1] = "";
                                    }
                                }
                                catch { myCryptedTrialLastCheckDate[1] = ""; }
                                try
                                {
                                    myCryptedTrialDaysLeft[1] = (String)Microsoft.Win32.Registry.GetValue(RegistryCurrentUserFullPath, "Trial_TDL", "");
                                    if (myCryptedTrialDaysLeft[1] == null)
                                    {
                                        myCryptedTrialDaysLeft[1] = "";
                                    }
                                }
                                catch { myCryptedTrialDaysLeft[1] = ""; }
                            }
                            // The local-machine copies are read the same way into slot 2.
                            if (_myLocalMachineRegistrySubKeys != null)
                            {
                                try
                                {
                                    myCryptedFirstTimeDate[2] = (String)Microsoft.Win32.Registry.GetValue(RegistryLocalMachineFullPath, "Trial_FTD", "");
                                    if (myCryptedFirstTimeDate[2] == null)
                                    {
                                        myCryptedFirstTimeDate[2] = "";
                                    }
                                }
                                catch { myCryptedFirstTimeDate[2] = ""; }
                                try
                                {
                                    myCryptedFirstTimeTrialDays[2] = (String)Microsoft.Win32.Registry.GetValue(RegistryLocalMachineFullPath, "Trial_FTTD", "");
                                    if (myCryptedFirstTimeTrialDays[2] == null)
                                    {
                                        myCryptedFirstTimeTrialDays[2] = "";
                                    }
                                }
                                catch { myCryptedFirstTimeTrialDays[2] = ""; }
                                try
                                {
                                    myCryptedTrialLastCheckDate[2] = (String)Microsoft.Win32.Registry.GetValue(RegistryLocalMachineFullPath, "Trial_TLCD", "");
                                    if (myCryptedTrialLastCheckDate[2] == null)
                                    {
                                        myCryptedTrialLastCheckDate[2] = "";
                                    }
                                }
                                catch { myCryptedTrialLastCheckDate[2] = ""; }
                                try
                                {
                                    myCryptedTrialDaysLeft[2] = (String)Microsoft.Win32.Registry.GetValue(RegistryLocalMachineFullPath, "Trial_TDL", "");
                                    if (myCryptedTrialDaysLeft[2] == null)
                                    {
                                        myCryptedTrialDaysLeft[2] = "";
                                    }
                                }
                                catch { myCryptedTrialDaysLeft[2] = ""; }
                            }

                            // The four blocks below share one pattern. They collect the decoded
                            // copies of a value, note whether the copies agree, and use the first
                            // copy when they agree or the smallest when they do not.
                            List<DateTime> _DateTimeList = new List<DateTime>();
                            List<Int32> _Int32List = new List<Int32>();

                            _DateTimeList.Clear();
                            Boolean _FirstTimeDateOk = true;
                            // _FirstTimeDateOk is reused as the agreement flag for all four
                            // values; it is reset before each block.
                            Boolean _DisabledChecks = true;
                            for (Int32 myFirstTimeDateIndex = 0; myFirstTimeDateIndex < myCryptedFirstTimeDate.Length; myFirstTimeDateIndex++)
                            {
                                // While the copies still agree, disagreement or absence only
                                // counts in slots 0 and 1. A missing or different local-machine
                                // copy in slot 2 is therefore tolerated, but a slot 2 value that
                                // fails to decode still counts.
                                _DisabledChecks = (_FirstTimeDateOk) ? myFirstTimeDateIndex < 2 : true;
                                if (myCryptedFirstTimeDate[myFirstTimeDateIndex] != "")
                                {
                                    // Copies are compared in their encrypted string form against
                                    // the slot just before, so INI is compared with current-user
                                    // and current-user with local-machine.
                                    if (myFirstTimeDateIndex > 0 && !myCryptedFirstTimeDate[myFirstTimeDateIndex].Equals(myCryptedFirstTimeDate[myFirstTimeDateIndex - 1]))
                                    {
                                        if (_DisabledChecks)
                                        {
                                            _FirstTimeDateOk = false;
                                        }
                                    }
                                    // Only copies that decode are candidates. A copy that fails to
                                    // decode marks disagreement and raises the result.
                                    try
                                    {
                                        DateTime tmpVal = _crypting.DecodeDateTime(Common.GetByteArrayFromString(myCryptedFirstTimeDate[myFirstTimeDateIndex]));
                                        _DateTimeList.Add(tmpVal);
                                    }
                                    catch
                                    {
                                        _FirstTimeDateOk = false;
                                        this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                    }
                                }
                                else
                                {
                                    // An empty INI or current-user copy also counts as
                                    // disagreement. Example: INI present, current-user empty and
                                    // local-machine present gives disagreement, and the earlier of
                                    // the two decoded dates is used.
                                    if (_DisabledChecks)
                                    {
                                        _FirstTimeDateOk = false;
                                    }
                                }
                            }
                            // Any disagreement is reported as UnexpectedDataFixed, because the
                            // code below settles on a value.
                            if (!_FirstTimeDateOk)
                            {
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }
                            // With agreement the first decoded copy is used, which is the INI one
                            // when present. With disagreement the earliest date wins, so the trial
                            // is measured from the oldest recorded start.
                            if (_DateTimeList.Count > 0)
                            {
                                _FirstTimeDate = _DateTimeList[0];
                                if (!_FirstTimeDateOk)
                                {
                                    for (int i = 1; i < _DateTimeList.Count; i++)
                                    {
                                        if (_FirstTimeDate > _DateTimeList[i])
                                        {
                                            _FirstTimeDate = _DateTimeList[i];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When no copy decodes, _FirstTimeDate keeps its current value,
                                // which on a fresh instance is the construction time.
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }

                            _Int32List.Clear();
                            _FirstTimeDateOk = true;
                            _DisabledChecks = true;
                            // Same check for the initial trial length. On disagreement the smaller
                            // number wins; for example, copies of 120 and 90 give 90.
                            for (Int32 myFirstTimeTrialDaysIndex = 0; myFirstTimeTrialDaysIndex < myCryptedFirstTimeTrialDays.Length; myFirstTimeTrialDaysIndex++)
                            {
                                _DisabledChecks = (_FirstTimeDateOk) ? myFirstTimeTrialDaysIndex < 2 : true;
                                if (myCryptedFirstTimeTrialDays[myFirstTimeTrialDaysIndex] != "")
                                {
                                    if (myFirstTimeTrialDaysIndex > 0
                                        && !myCryptedFirstTimeTrialDays[myFirstTimeTrialDaysIndex].Equals(myCryptedFirstTimeTrialDays[myFirstTimeTrialDaysIndex - 1]))
                                    {
                                        if (_DisabledChecks)
                                        {
                                            _FirstTimeDateOk = false;
                                        }
                                    }
                                    try
                                    {
                                        Int32 tmpVal = _crypting.DecodeInt(Common.GetByteArrayFromString(myCryptedFirstTimeTrialDays[myFirstTimeTrialDaysIndex]));
                                        _Int32List.Add(tmpVal);
                                    }
                                    catch
                                    {
                                        _FirstTimeDateOk = false;
                                        this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                    }
                                }
                                else
                                {
                                    if (_DisabledChecks)
                                    {
                                        _FirstTimeDateOk = false;
                                    }
                                }
                            }
                            if (!_FirstTimeDateOk)
                            {
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }
                            if (_Int32List.Count > 0)
                            {
                                _FirstTimeTrialDays = _Int32List[0];
                                if (!_FirstTimeDateOk)
                                {
                                    for (int i = 1; i < _Int32List.Count; i++)
                                    {
                                        if (_FirstTimeTrialDays > _Int32List[i])
                                        {
                                            _FirstTimeTrialDays = _Int32List[i];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // When no copy decodes, _FirstTimeTrialDays keeps its current
                                // value.
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }

                            _DateTimeList.Clear();
                            _FirstTimeDateOk = true;
                            _DisabledChecks = true;
                            // Same check for the last check date. The earliest copy wins on
                            // disagreement, which makes the elapsed days counted below as large as
                            // possible.
                            for (Int32 myTrialLastCheckDateIndex = 0; myTrialLastCheckDateIndex < myCryptedTrialLastCheckDate.Length; myTrialLastCheckDateIndex++)
                            {
                                _DisabledChecks = (_FirstTimeDateOk) ? myTrialLastCheckDateIndex < 2 : true;
                                if (myCryptedTrialLastCheckDate[myTrialLastCheckDateIndex] != "")
                                {
                                    if (myTrialLastCheckDateIndex > 0
                                        && !myCryptedTrialLastCheckDate[myTrialLastCheckDateIndex].Equals(myCryptedTrialLastCheckDate[myTrialLastCheckDateIndex - 1]))
                                    {
                                        if (_DisabledChecks)
                                        {
                                            _FirstTimeDateOk = false;
                                        }
                                    }
                                    try
                                    {
                                        DateTime tmpVal = _crypting.DecodeDateTime(Common.GetByteArrayFromString(myCryptedTrialLastCheckDate[myTrialLastCheckDateIndex]));
                                        _DateTimeList.Add(tmpVal);
                                    }
                                    catch
                                    {
                                        _FirstTimeDateOk = false;
                                        this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                    }
                                }
                                else
                                {
                                    if (_DisabledChecks)
                                    {
                                        _FirstTimeDateOk = false;
                                    }
                                }
                            }
                            if (!_FirstTimeDateOk)
                            {
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }
                            if (_DateTimeList.Count > 0)
                            {
                                _TrialLastCheckDate = _DateTimeList[0];
                                if (!_FirstTimeDateOk)
                                {
                                    for (int i = 1; i < _DateTimeList.Count; i++)
                                    {
                                        if (_TrialLastCheckDate > _DateTimeList[i])
                                        {
                                            _TrialLastCheckDate = _DateTimeList[i];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With no usable copy the last check counts as three days ago, so
                                // three days are charged below.
                                _TrialLastCheckDate = DateTime.Now.AddDays(-3);
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }

                            _Int32List.Clear();
                            _FirstTimeDateOk = true;
                            _DisabledChecks = true;
                            // Same check for the days left. The smallest copy wins on
                            // disagreement; for example, INI 40 and current-user 35 give 35.
                            for (Int32 myTrialDaysLeft = 0; myTrialDaysLeft < myCryptedTrialDaysLeft.Length; myTrialDaysLeft++)
                            {
                                _DisabledChecks = (_FirstTimeDateOk) ? myTrialDaysLeft < 2 : true;
                                if (myCryptedTrialDaysLeft[myTrialDaysLeft] != "")
                                {
                                    if (myTrialDaysLeft > 0
                                        && !myCryptedTrialDaysLeft[myTrialDaysLeft].Equals(myCryptedTrialDaysLeft[myTrialDaysLeft - 1]))
                                    {
                                        if (_DisabledChecks)
                                        {
                                            _FirstTimeDateOk = false;
                                        }
                                    }
                                    try
                                    {
                                        Int32 tmpVal = _crypting.DecodeInt(Common.GetByteArrayFromString(myCryptedTrialDaysLeft[myTrialDaysLeft]));
                                        _Int32List.Add(tmpVal);
                                    }
                                    catch
                                    {
                                        _FirstTimeDateOk = false;
                                        this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                    }
                                }
                                else
                                {
                                    if (_DisabledChecks)
                                    {
                                        _FirstTimeDateOk = false;
                                    }
                                }
                            }
                            if (!_FirstTimeDateOk)
                            {
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                            }
                            if (_Int32List.Count > 0)
                            {
                                _TrialDaysLeft = _Int32List[0];
                                if (!_FirstTimeDateOk)
                                {
                                    for (int i = 1; i < _Int32List.Count; i++)
                                    {
                                        if (_TrialDaysLeft > _Int32List[i])
                                        {
                                            _TrialDaysLeft = _Int32List[i];
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No readable days-left copy leaves no trial, and the result
                                // becomes UnexpectedDataUnfixed. The final step then makes the
                                // license Expired unless it is Registered.
                                _TrialDaysLeft = 0;
                                this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataUnfixed);
                            }
                            // Registered licenses are not charged days.
                            if (_LicenseType != E_SoftwareLicenseType.Registered)
                            {
                                // Whole calendar days between the last check and today. Example:
                                // last check two days ago at 23:00 and now 08:00 gives 2.
                                TimeSpan _Diff = DateTime.Now.Date - _TrialLastCheckDate.Date;
                                Int32 _DaysToBeSubtracted = _Diff.Days;
                                // A last check in the future means the clock went back, so three
                                // days are charged and the result is flagged.
                                if (_DaysToBeSubtracted < 0)
                                {
                                    _DaysToBeSubtracted = 3;
                                    this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                }
                                // Gaps of more than 10 days are charged only three days, and this
                                // is not flagged. Example: 14 days since the last check charges 3.
                                if (_DaysToBeSubtracted > 10)
                                {
                                    _DaysToBeSubtracted = 3;
                                }
                                // A first-use date in the future moves it to now, charges three
                                // days and flags the result.
                                if (System.DateTime.Now < _FirstTimeDate)
                                {
                                    _FirstTimeDate = DateTime.Now;
                                    _DaysToBeSubtracted = 3;
                                    this.SetMaxValCheckLicenseResult(E_CheckLicenseResult.UnexpectedDataFixed);
                                }
                                // Example: 50 days left and a last check 4 days ago leave 46.
                                // Running CheckLicense again the same day charges 0, because the
                                // save after the first run stored today as the last check.
                                _TrialDaysLeft -= _DaysToBeSubtracted;
                            }

                            // Rebuilds the used-code list with the INI entries first, in their
                            // numbered order.
                            _AlreadyUsed.Clear();
                            Int32 counter = 0;
                            String tmpCryptedUsedCode;
                            do
                            {
                                counter++;
                                // Reads Used 1, 2, 3 and so on until the first empty or missing
                                // entry; any later entries are not read.
                                tmpCryptedUsedCode = SelbeBex.Statics.INIFile.ReadINIValue(LicenseFileCompletePath, "Used", counter.ToString());
                                if (tmpCryptedUsedCode != "" && tmpCryptedUsedCode != null)
                                {
                                    _AlreadyUsed.Add(tmpCryptedUsedCode);
                                }
                            }
                            while (tmpCryptedUsedCode != "" && tmpCryptedUsedCode != null);

                            // Adds current-user Used_n values not already in the list. A missing
                            // key makes GetValue return null, which ends the loop.
                            counter = 0;
                            try
                            {
                                do
                                {
                                    counter++;
                                    // IndexOf keeps each code string only once, even though it is
                                    // usually stored in all three places.
                                    tmpCryptedUsedCode = (String)Microsoft.Win32.Registry.GetValue(RegistryCurrentUserFullPath, "Used_" + counter.ToString(), "");
                                    if (tmpCryptedUsedCode != "" && tmpCryptedUsedCode != null && _AlreadyUsed.IndexOf(tmpCryptedUsedCode) < 0)
                                    {
                                        _AlreadyUsed.Add(tmpCryptedUsedCode);
                                    }
                                }
                                while (tmpCryptedUsedCode != "" && tmpCryptedUsedCode != null);

                            }
                            catch { }

                            // Local-machine values are merged the same way; read failures are
                            // ignored.
                            counter = 0;
                            try
                            {
                                do
                                {
                                    counter++;
                                    tmpCryptedUsedCode = (String)Microsoft.Win32.Registry.GetValue(RegistryLocalMachineFullPath, "Used_" + counter.ToString(), "");
                                    if (tmpCryptedUsedCode != "" && tmpCryptedUsedCode != null && _AlreadyUsed.IndexOf(tmpCryptedUsedCode) < 0)
                                    {
                                        _AlreadyUsed.Add(tmpCryptedUsedCode);
                                    }
                                }
                                while (tmpCryptedUsedCode != "" && tmpCryptedUsedCode != null);

                            }
                            catch { }


                        }
                    }
                    // The final step for every path that did not throw. A non-registered license
                    // is Trial while days remain and otherwise Expired with the days clamped to 0;
                    // for example, 2 left minus 3 charged becomes 0 and Expired.
                    if (_LicenseType != E_SoftwareLicenseType.Registered)
                    {
                        if (_TrialDaysLeft > 0)
                        {
                            _LicenseType = E_SoftwareLicenseType.Trial;
                        }
                        else
                        {
                            _TrialDaysLeft = 0;
                            _LicenseType = E_SoftwareLicenseType.Expired;
                        }
                    }
                    // Stamped at the end so that CheckLicense's following save records this load
                    // as the last check.
                    _TrialLastCheckDate = DateTime.Now;
                }
                catch
                {
                    // Any failure not handled above makes the license Expired with an unfixed
                    // result, even if a Registered state had been reached.
                    this._CheckLicenseResult = E_CheckLicenseResult.UnexpectedDataUnfixed;
                    _LicenseType = E_SoftwareLicenseType.Expired;
                }
            }
            else
            {
                throw new TypeLoadException();
            }
        }

        /// <summary>
        /// Sets the specified check license result value if is grater than the CheckLicenseResult property
        /// </summary>
        /// <param name="pValue">Value to be checked with the class member</param>
        private void SetMaxValCheckLicenseResult(E_CheckLicenseResult pValue)
        {
            try
            {
                if (this.IsActive)
                {
                    // Compares the enum's integer values, so during a load the result can only
                    // move toward the larger value; a later call with a smaller value is ignored.
                    if ((int)pValue > (int)this._CheckLicenseResult)
                    {
                        this._CheckLicenseResult = pValue;
                    }
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Formats the request code in groups of four characters separated by dashes
        /// </summary>
        /// <param name="pRequestCode">Request code to be formatted</param>
        private String FormatRequestCode(String pRequestCode)
        {
            String _result = "";
            try
            {
                // Input that already contains any dash is returned unchanged, so formatting twice
                // has no further effect.
                if (!pRequestCode.Contains("-"))
                {
                    int _lastDashIndex = 0;
                    for (int i = 0; i < pRequestCode.Length; i++)
                    {
                        // A dash goes before every fourth character after the previous dash.
                        // Example: "ABCDEFGHIJ" becomes "ABCD-EFGH-IJ", and an empty string stays
                        // empty.
                        if (i == _lastDashIndex + 4)
                        {
                            _result += "-";
                            _lastDashIndex = i;
                        }
                        _result += pRequestCode[i].ToString();
                    }
                }
                else
                {
                    _result = pRequestCode;
                }
            }
            catch (System.Exception)
            {
                // A null input makes Contains throw, and the method then returns that null.
                _result = pRequestCode;
            }
            return _result;
        }
        /// <summary>
        /// Reset the current license to First Time Trial new state
        /// </summary>
        public void ResetLicense()
        {
            try
            {
                if (this.IsActive)
                {
                    try
                    {
                        // Each removal is tried on its own, so a missing file or key does not stop
                        // the rest. DeleteSubKey throws for a missing subkey, and that is ignored.
                        System.IO.File.Delete(LicenseFileCompletePath);
                    }
                    catch { }
                    try
                    {
                        // Removes the local-machine subkey with all of its values, including the
                        // used codes.
                        Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(RegistryLocalMachineSubKey);
                    }
                    catch { }
                    try
                    {
                        Microsoft.Win32.Registry.CurrentUser.DeleteSubKey(RegistryCurrentUserSubKey);
                    }
                    catch { }
                    try
                    {
                        // Clearing the marker makes the next load treat the now-empty stores as a
                        // first run rather than as removed data.
                        Microsoft.Win32.Registry.SetValue(RegistryFirstTimeFullPath, LicenseFileName, "");
                    }
                    catch { }

                    // Only the in-memory state is reset here; _LicenseType, the flags and the used
                    // list keep their values. Nothing is written until the next save, such as the
                    // one in CheckLicense.
                    _CheckLicenseResult = E_CheckLicenseResult.FirstTime;
                    _TrialDaysLeft = this._FirstTimeTrialDays;
                    _FirstTimeDate = DateTime.Now;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Check if the license is correct do the trial check
        /// </summary>
        public E_CheckLicenseResult CheckLicense()
        {
            E_CheckLicenseResult _tmpResult = E_CheckLicenseResult.NotChecked;
            try
            {
                if (this.IsActive)
                {
                    // The load comes first so the save below writes back the reconciled values,
                    // with the charged days and today as the last check date.
                    this.LoadAndManageLicenseInformation();
                    // Writes only the trial values and passes -1 because no new flags are
                    // involved. This also creates the license file and registry copies on a first
                    // run.
                    this.SaveLicenseInformation(false, true, -1);
                    _tmpResult = this._CheckLicenseResult;
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return _tmpResult;
        }
        /// <summary>
        /// Register the product with an activation code
        /// </summary>
        /// <param name="pActivationCode">Activation code</param>
        /// <returns>True if register ok, else return false</returns>
        public Boolean Register(ActivationCode pActivationCode)
        {
            Boolean _tmpResult = false;
            try
            {
                if (this.IsActive)
                {
                    // A code is accepted only if it validates against this request code and has
                    // not been consumed before. Otherwise the method returns false without
                    // changing or saving anything.
                    if (pActivationCode.IsValid(this._ReqCode) && this._AlreadyUsed.IndexOf(pActivationCode.ToString()) < 0)
                    {
                        Boolean _TrialAdded = false;
                        // Flags and type from every accepted code accumulate in _ActCode, which is
                        // what gets saved as the license Code.
                        _ActCode = _ActCode + pActivationCode;
                        switch (pActivationCode.LicenseType)
                        {
                            // A ForEver code registers the license without changing the trial
                            // counters and without being added to the used list.
                            case E_LicenseType.ForEver:
                                LicenseType = E_SoftwareLicenseType.Registered;
                                _tmpResult = true;
                                break;
                            case E_LicenseType.Period:
                                _TrialAdded = true;
                                // A Period code replaces, rather than extends, the days left with
                                // its own LicenseDays, and restarts the day count from now. A code
                                // with 0 days makes the license Expired and the method returns
                                // false.
                                TrialDaysLeft = pActivationCode.LicenseDays;
                                TrialLastCheckDate = DateTime.Now;
                                if (TrialDaysLeft > 0)
                                {
                                    LicenseType = E_SoftwareLicenseType.Trial;
                                    _tmpResult = true;
                                }
                                else
                                {
                                    LicenseType = E_SoftwareLicenseType.Expired;
                                    _tmpResult = false;
                                }
                                // In this branch LicenseType has just been set to Trial or
                                // Expired, so the merged code is marked Period. A Period code
                                // applied to a registered license therefore turns it into a trial
                                // of the code's length.
                                if (LicenseType != E_SoftwareLicenseType.Registered)
                                {
                                    _ActCode.LicenseType = E_LicenseType.Period;
                                }
                                // Only Period codes are recorded as used, so the same Period code
                                // cannot be applied twice.
                                _AlreadyUsed.Add(pActivationCode.ToString());
                                break;
                            // A JustFlags code only contributes its flags through the merge above
                            // and the flags passed to the save.
                            case E_LicenseType.JustFlags:
                                _tmpResult = true;
                                break;
                        }
                        // A successful registration clears any earlier warning result.
                        _CheckLicenseResult = E_CheckLicenseResult.Normal;
                        // Registration data is always saved. Trial values are saved only for
                        // Period codes, and the incoming code's flags are passed so they replace
                        // the stored flags when they differ.
                        SaveLicenseInformation(true, _TrialAdded, pActivationCode.Flags);
                    }
                }
                else
                {
                    throw new TypeLoadException();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return _tmpResult;
        }
        /// <summary>
        /// Register the product with an activation code
        /// </summary>
        /// <param name="pActivationCode">Activation code array</param>
        /// <returns>True if register ok, else return false</returns>
        public Boolean Register(Byte[] pActivationCode)
        {
            try
            {
                // The local variable hides the field of the same name; the field is only changed
                // inside the other Register overload. The new code is bound to this instance's
                // activation key.
                ActivationCode _ActCode = new ActivationCode(this.ActivationKey);
                _ActCode.CryptedCode = pActivationCode;
                // The bytes are taken as they are; dashes have to be removed beforehand, as
                // CheckOnlineLicenseStatus does.
                return this.Register(_ActCode);
            }
            catch (System.Exception e)
            {
                throw e;
            }

        }

        internal virtual void SetFlag(int pIndex, Boolean pValue)
        {
            if (this.IsActive)
            {
                try
                {
                    // Changes the flag in memory only. It reaches the license file the next time
                    // SaveLicenseInformation runs with registration data, which happens in
                    // Register but not in CheckLicense.
                    this._ActCode.SetFlag(pIndex, pValue);
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
            else
            {
                throw new TypeLoadException();
            }
        }

        public virtual Boolean GetFlag(int pIndex)
        {
            Boolean _result;
            if (this.IsActive)
            {
                try
                {
                    // Reads the accumulated activation code, so after a load it reflects the
                    // stored Code, lowered to the file's flags when the two disagreed.
                    _result = this._ActCode.GetFlag(pIndex);
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
            else
            {
                throw new TypeLoadException();
            }
            return _result;
        }


        public async Task<Boolean> AMSLicenseLogin(string pUserName, string pPassword)
        {
            Boolean myReturn = false;
            try
            {
                // Authenticates as a desktop client.
                myReturn = await _AMSLicenseHandler.Authenticate(pUserName, pPassword, (int)hAMSLicenseBackEndHandler.enAuthType.atDESKTOP);
                // Copied after every attempt, whether or not the login succeeded, so it holds
                // whatever user the handler reports.
                _AMSLoggedUser = _AMSLicenseHandler.CurrentUser;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return myReturn;
        }
        public async Task<Boolean> SendOnlineRequest(String pRequestNotes, Int32 pRequestType, String pEMailAddress, String pRequestAdditions)
        {
            Boolean _ret = false;
            try
            {
                // Builds or refreshes _PendingRequest from this request code and the caller's
                // data. When that fails, nothing is sent.
                if (Create_Update_PendingRequest(pRequestNotes, pRequestType, pEMailAddress, pRequestAdditions))
                {
                    if (_AMSLicenseHandler.IsLogedIn)
                    {
                        // The request is saved to disk in either case; a rejected send marks it
                        // Failed first, so its state survives a restart.
                        if (await _AMSLicenseHandler.CreateRequest(_PendingRequest))
                        {
                            SavePendingRequest(_PendingRequest);
                        }
                        else
                        {
                            _PendingRequest.RequestStatus = (Int32)E_RequestStatus.Failed;
                            SavePendingRequest(_PendingRequest);
                        }
                    }
                    else
                    {
                        // Without a session the login dialog is shown. On OK the method calls
                        // itself with the same arguments, which rebuilds the request with the new
                        // login's user id and keeps the same Id because the request code still
                        // matches.
                        if (this.AskForLogin())
                        {
                            await SendOnlineRequest(pRequestNotes, pRequestType, pEMailAddress, pRequestAdditions);
                        }
                        
                    }

                }
                // Returns true whenever no exception escapes, including when building the request
                // failed or the login was cancelled. The outcome of the send is recorded in the
                // saved request's status instead.
                _ret = true;

            }
            catch (System.Exception e)
            {
                _ret = false;
                throw e;
            }
            return _ret;
        }
        public virtual Boolean SavePendingRequest(PendingRequest pPendingRequest)
        {
            Boolean _result = false;
            try
            {
                // OnInitialize set the save path to DataPath, so the file normally lands in the
                // license folder. The fixed file name means each save replaces the previous
                // pending request.
                if (_AMSLicenseHandler.XmlSavePath != "")
                {
                    pPendingRequest.SaveToFile(_AMSLicenseHandler.XmlSavePath, "PendingRequest.xml");
                }
                else
                {
                    // An empty save path falls back to the process's current directory.
                    pPendingRequest.SaveToFile(Environment.CurrentDirectory, "PendingRequest.xml");
                }
                _result = true;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return _result;
        }

        public virtual Boolean Create_Update_PendingRequest(String pRequestNotes, Int32 pRequestType, String pEMailAddress, string pRequestAdditions)
        {
            Boolean _result = false;
            try
            {
                // Reuses the existing request when there is one, so its Id carries over between
                // calls for the same request code.
                if (this._PendingRequest == null)
                {
                    this._PendingRequest = new PendingRequest();
                }
                if (this._PendingRequest != null)
                {
                    // The saved pending request belongs to another request code. A new request
                    // with a fresh id is started, and the old id and code are kept in the notes as
                    // "id;code" until the caller's notes are stored below.
                    if (this._PendingRequest.RequestCode != "" && !this._PendingRequest.RequestCode.Equals(FormatRequestCode(Common.GetStringFromByteArray(_ReqCode.CryptedCode))))
                    {
                        String Id = this._PendingRequest.Id;
                        String reqCode = this._PendingRequest.RequestCode;
                        this._PendingRequest = new PendingRequest();
                        this._PendingRequest.Id = System.Guid.NewGuid().ToString();
                        this._PendingRequest.RequestNotes = String.Format("{0};{1}", Id, reqCode);
                    }
                    // A request without an id, such as the blank one made by OnInitialize, gets a
                    // new GUID.
                    if (this._PendingRequest.Id == null || this._PendingRequest.Id == "")
                    {
                        this._PendingRequest.Id = Guid.NewGuid().ToString();
                    }

                    // The software id comes from the request code when either the handler or the
                    // request has none, with -1 or 0 taken as unset.
                    if ((_AMSLicenseHandler.swId == -1) || _PendingRequest.SwId == -1 || _PendingRequest.SwId == 0)
                    {
                        _AMSLicenseHandler.swId = (Int32)this._ReqCode.ManagedSoftwareID;
                        _PendingRequest.SwId = _AMSLicenseHandler.swId;
                    }

                    // Stored in the same grouped form that the check above compares against, so
                    // the next call with the same request code keeps this request.
                    this._PendingRequest.RequestCode = FormatRequestCode(Common.GetStringFromByteArray(_ReqCode.CryptedCode));
                    this._PendingRequest.RequestType = pRequestType;
                    this._PendingRequest.NotificationEMailAddress = pEMailAddress;
                    this._PendingRequest.RequestAdditions = pRequestAdditions;
                    // Any exception, for example while reading the handler's login result, makes
                    // the method return false instead of throwing.
                    this._PendingRequest.UserId = this._AMSLicenseHandler.LoginResult.loginId;
                    this._PendingRequest.RequestNotes = pRequestNotes;
                    this._PendingRequest.NotificationEMailAddress = pEMailAddress;

                }
                _result = true;
            }
            catch (System.Exception)
            {
                _result = false;
            }
            return _result;
        }
        public Boolean AskForLogin()
        {
            Boolean _result = false;
            try
            {
                formAmsLicenseLogin myFormLogin = new formAmsLicenseLogin(_AMSLicenseHandler);
                // Modal dialog; only an OK result counts as a login.
                if (myFormLogin.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _result = true;
                }
                else
                {
                    _result = false;
                }

            }
            catch (System.Exception e)
            {
                _result = false;
                throw e;
            }
            return _result;
        }
        public async Task<PendingRequestStatusResult> CheckOnlineLicenseStatus()
        {
            PendingRequestStatusResult _result = new PendingRequestStatusResult();
            try
            {
                // The server is asked by the grouped request code and the pending request's Id, so
                // the Id saved with the request has to be the one sent.
                _result = await _AMSLicenseHandler.CheckRequestStatus(FormatRequestCode(Common.GetStringFromByteArray(_ReqCode.CryptedCode)), _PendingRequest.Id);

                if (_result != null)
                {
                    if (_result.requestStatus == (Int32)E_RequestStatus.Accepted || _result.requestStatus == (Int32)E_RequestStatus.Accepted_AutoGenerate)
                    {
                        // the licence is ready so grab it now and register it
                        if (_result != null && _result.activationCode != "")
                        {
                            // Skips registering only when the license is Registered and still has
                            // trial days left. Repeated polls cannot reapply a Period code because
                            // Register refuses used ones.
                            if (this._LicenseType != E_SoftwareLicenseType.Registered || this._TrialDaysLeft == 0)
                            {
                                ActivationCode _Act = new ActivationCode(this.ActivationKey);
                                // The server code is grouped with dashes, which are stripped
                                // before the text is turned back into bytes.
                                _Act.CryptedCode = Common.GetByteArrayFromString(_result.activationCode.Replace("-", ""));
                                // The result of Register is not used; the caller gets the server's
                                // status object either way.
                                this.Register(_Act);
                            }
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                throw e;
            }
            return _result;
        }

        public override Boolean ActivateClass(byte[] pActivationKeys)
        {
            Boolean _Result = false;
            // The base activation must succeed before the request and activation code objects
            // receive the same keys.
            _Result = base.ActivateClass(pActivationKeys);

            if (_Result)
            {
                // The method's result reflects the request code's activation; the activation code
                // object is activated too, but its result is not checked.
                _Result = this._ReqCode.ActivateClass(pActivationKeys);
                this._ActCode.ActivateClass(pActivationKeys);
            }
            return _Result;
        }

        public override Boolean DeactivateClass()
        {
            Boolean _Result = false;
            // Mirrors ActivateClass: the base is deactivated first, then the request code, whose
            // result is returned, and then the activation code.
            _Result = base.DeactivateClass();

            if (_Result)
            {
                _Result = this._ReqCode.DeactivateClass();
                this._ActCode.DeactivateClass();
            }
            return _Result;
        }

    }
}
