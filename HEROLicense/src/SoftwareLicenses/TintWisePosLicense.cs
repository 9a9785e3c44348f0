/*
 * Specialises the base software license for a TintWise POS installation by storing dispenser data
 * in base-class fields: the index in LicenseID[0], the model in SoftwareSubID, and a signed 4-byte
 * serial (Matricola) in FreeInfo, whose first byte is copied into LicenseID[1]. Serials -2 and -3
 * stand for technician and demo usage. Initialisation loads an encrypted trial-day count from
 * FTTD.lic and any pending request XML named after ManagedSoftwareID, so the constructors taking a
 * key activate first to set that ID. After a license check, changing the index or serial re-runs
 * it. Static helpers list dispenser descriptions and keep a shared enum-to-combo-index map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.ComponentModel;

using SelbeBex.Statics;

using hAMSLicense;
using hAMSLicenseDataModel;

namespace HERO_License.SoftwareLicenses
{
    /// <summary>
    /// Custom License class for TintWise Software License Management
    /// </summary>
    public class TintWisePosLicense: BaseSoftwareLicense
    {
        #region Class Initialization

        /// <summary>
        /// Initialises without calling ActivateClass, so ManagedSoftwareID keeps whatever value the
        /// base class gives it, and the pending-request file name is built from that value.
        /// </summary>
        public TintWisePosLicense()
        {
            try
            {
                OnInitialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public TintWisePosLicense(byte pDispenserIndex)
        {
            try
            {
                OnInitialize();

                //
                // Dispenser index must be valued after init otherwise will be written over
                //
                DispenserIndex = pDispenserIndex;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public TintWisePosLicense(byte[] pActivationKey)
        {
            try
            {
                // Runs before OnInitialize because OnInitialize builds the pending-request file
                // name from ManagedSoftwareID, which this call sets to TintWise_POS when the base
                // accepts the key. A rejected key only yields false here, so construction still
                // goes on with the ID unchanged.
                ActivateClass(pActivationKey);

                OnInitialize();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public TintWisePosLicense(byte[] pActivationKey, byte pDispenserIndex)
        {
            try
            {
                // Same activate-then-initialise order as the single-key constructor, with the
                // index assigned last.
                ActivateClass(pActivationKey);

                OnInitialize();

                //
                // Dispenser index must be valued after init otherwise will be written over
                //
                DispenserIndex = pDispenserIndex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets the trial-day, free-info and pending-request state on top of the base
        /// initialisation. Any exception inside is caught and dropped, so a failure quietly skips
        /// the remaining steps: if decoding FTTD.lic throws, for example, _FirstTimeTrialDays stays
        /// at 120 and _PendingRequest is not replaced.
        /// </summary>
        protected override void OnInitialize() {
            try
            {
                base.OnInitialize();

                //
                // Setting FTTD if saved
                //
                _FirstTimeTrialDays = 120;
                // Four bytes is the width Matricola reads and writes as an Int32 in FreeInfo; the
                // Matricola getter sets the same length before each read.
                FreeInfoLenght = 4;
                if (File.Exists(_FTTDFilePath))
                {
                    // Reads section FTTD, key FTTD of the INI file, turns the text into bytes with
                    // Common.GetByteArrayFromString and decodes them to an int with a Crypting
                    // built on Common.ActivationKey; that int replaces the 120-day default.
                    byte[] FTTDBytes = Common.GetByteArrayFromString(INIFile.ReadINIValue(_FTTDFilePath, "FTTD", "FTTD", "120"));
                    Crypting cry = new Crypting(Common.ActivationKey);
                    int FTTDIntVal = cry.DecodeInt(FTTDBytes);
                    _FirstTimeTrialDays = FTTDIntVal;
                }

                // The enum name of the managed software ID prefixes the file, so with TintWise_POS
                // the file is TintWise_POS_PendingRequest.xml under
                // _AMSLicenseHandler.XmlSavePath, the same name SavePendingRequest writes.
                string PRName = ManagedSoftwareID.ToString();

                PendingRequestFilePath = DataPath;
                if (File.Exists(Path.Combine(_AMSLicenseHandler.XmlSavePath, string.Format("{0}_PendingRequest.xml", PRName))))
                {
                    _PendingRequest = new PendingRequest();
                    _PendingRequest.LoadFromFile(Path.Combine(_AMSLicenseHandler.XmlSavePath, string.Format("{0}_PendingRequest.xml", PRName)));
                }
                else
                {
                    // With no saved file a new default request is created, so _PendingRequest is
                    // non-null once this block has run.
                    _PendingRequest = new PendingRequest();
                }
                
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Leaves key checking to the base class and sets ManagedSoftwareID to TintWise_POS only
        /// when it succeeds; UDCPLicense calls this and then replaces the ID with its own.
        /// </summary>
        public override bool ActivateClass(byte[] pActivationKeys)
        {
            try
            {
                bool RetVal = false;

                if (base.ActivateClass(pActivationKeys))
                {
                    ManagedSoftwareID = E_SoftwareID.TintWise_POS;

                    RetVal = true;
                }

                return RetVal;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// Exposes E_TintWisePosLicenseFlags as the flags enum for this license, the same enum
        /// whose values GetFlag and SetFlag cast to int flag indexes.
        /// </summary>
        public override Type TypeOfFlagsEnum
        {
            get
            {
                try
                {
                    return typeof(E_TintWisePosLicenseFlags);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Lets the base class create or update the request, then adds the dispenser model and
        /// serial only if that succeeded. Any exception, from the base call or from reading
        /// Matricola, is swallowed and reported as false.
        /// </summary>
        public override bool Create_Update_PendingRequest(string pRequestNotes, 
                                                int pRequestType, string pEMailAddress, 
                                                string pRequestAdditions)
        {
            bool RetVal = false;

            try
            {
                RetVal = base.Create_Update_PendingRequest(pRequestNotes, pRequestType, pEMailAddress, pRequestAdditions);

                if (RetVal)
                {
                    // The model ID is the numeric SubID, e.g. A250 gives 4; the serial is
                    // Matricola in decimal, so a demo license stores "-3".
                    _PendingRequest.DispenserModelId = (int)DispenserType;

                    _PendingRequest.DispenserSerialNumber = Matricola.ToString();
                }
            }
            catch (Exception ex)
            {
                RetVal = false;
            }

            return RetVal;
        }

        /// <summary>
        /// Writes the request passed in, which need not be _PendingRequest, to
        /// &lt;ManagedSoftwareID&gt;_PendingRequest.xml. Unlike Create_Update_PendingRequest,
        /// failures are rethrown instead of returned as false, so a returned value is always true.
        /// </summary>
        public override bool SavePendingRequest(PendingRequest pPendingRequest)
        {
            bool RetVal = false;

            try
            {
                string PRName = ManagedSoftwareID.ToString();

                if (_AMSLicenseHandler.XmlSavePath != "")
                {
                    pPendingRequest.SaveToFile(_AMSLicenseHandler.XmlSavePath, string.Format("{0}_PendingRequest.xml", PRName));
                }
                else
                {
                    // An empty XmlSavePath falls back to the process's current directory.
                    pPendingRequest.SaveToFile(Environment.CurrentDirectory, string.Format("{0}_PendingRequest.xml", PRName));
                }

                RetVal = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return RetVal;
        }
        
        #endregion

        #region Class Properties

        /// <summary>
        /// License Usage mode, value saved in Matricola assigned depending on Dispenser Matricola >= 0
        /// </summary>
        public E_TintWiseLicenseUsageType LicenseUsageType
        {
            // Decodes the usage mode from Matricola: -3 gives Demo, -2 Technician, any value from
            // 0 up Dispenser, and -1 or anything below -3 Unknown. For example, Matricola 1500
            // reads as Dispenser. A failure while reading Matricola also yields Unknown instead of
            // throwing.
            get
            {
                E_TintWiseLicenseUsageType retval = E_TintWiseLicenseUsageType.Unknown;

                try
                {
                    int NativeMatricola = Matricola;
                    if (NativeMatricola == -3)
                    {
                        retval = E_TintWiseLicenseUsageType.Demo;
                    }
                    else if (NativeMatricola == -2)
                    {
                        retval = E_TintWiseLicenseUsageType.Technician;
                    }
                    else
                    {
                        if (NativeMatricola >= 0)
                        {
                            retval = E_TintWiseLicenseUsageType.Dispenser;
                        }
                        else
                        {
                            retval = E_TintWiseLicenseUsageType.Unknown;
                        }
                    }
                }
                catch
                {
                    retval = E_TintWiseLicenseUsageType.Unknown;
                }
                

                return retval;
            }

            set
            {
                try
                {
                    // Demo (3) and Technician (2) are stored as their negated values, -3 and -2,
                    // which is what the getter decodes. Unknown matches no case and leaves
                    // Matricola as it is, and exceptions are dropped without reaching the caller.
                    switch (value)
                    {
                        case E_TintWiseLicenseUsageType.Demo:
                        case E_TintWiseLicenseUsageType.Technician:
                            Matricola = -(int)value;
                            break;

                        // A non-negative serial is kept as the dispenser's serial; only a negative
                        // mode marker is reset, e.g. -2 becomes 0 while 1500 stays 1500.
                        case E_TintWiseLicenseUsageType.Dispenser:
                            if (Matricola < 0)
                            {
                                Matricola = 0;
                            }
                            break;

                    }
                }
                catch
                {
                    
                }
            }
        }

        /// <summary>
        /// Dispenser index, acts on licenseid[0] field, If index is valued after license check always check license again
        /// </summary>
        public byte DispenserIndex {
            get {
                return LicenseID[0];
            }
            set {
                // Writes the first LicenseID byte; the Matricola setter writes LicenseID[1], so
                // the two values never share a byte.
                LicenseID[0] = value;

                // A license already checked is checked again for the new index, with
                // FirstTimeTrialDays first overwritten by the current TrialDaysLeft; while the
                // result is still NotChecked the index is only stored.
                if (_CheckLicenseResult != E_CheckLicenseResult.NotChecked)
                {
                    FirstTimeTrialDays = TrialDaysLeft;

                    CheckLicense();
                }
            }
        }

        /// <summary>
        /// Dispenser type enum, act on SubID field
        /// </summary>
        public E_TintWisePosSubID DispenserType
        {
            get {
                try
                {
                    // Looks for the enum member whose value, taken as a byte, equals
                    // SoftwareSubID. Values run from 0 to 53, so each fits a byte and at most one
                    // matches; a SubID with no member, such as 60, and a SubID of 0 both give
                    // Unknown.
                    E_TintWisePosSubID retval = E_TintWisePosSubID.Unknown;
                    int[] valsarr = ((int[])Enum.GetValues(typeof(E_TintWisePosSubID)));

                    if (valsarr != null)
                    {
                        for (int i = 0; i < valsarr.Length && retval == E_TintWisePosSubID.Unknown; i++)
                        {
                            if ((Byte)valsarr[i] == SoftwareSubID)
                            {
                                retval = (E_TintWisePosSubID)valsarr[i];
                            }
                        }
                    }

                    return retval;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set {
                try
                {
                    // Stores the member's number as the SubID byte, e.g. XF100 becomes 24.
                    SoftwareSubID = (byte)value;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Dispenser name connected with DispenserType
        /// </summary>
        public string DispenserTypeDescription
        {
            get
            {
                try
                {
                    return GetDispenserTypeDescription(DispenserType);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                try
                {
                    bool DoBreak = false;

                    int[] valsarr = ((int[])Enum.GetValues(typeof(E_TintWisePosSubID)));

                    // Picks the first member whose description equals the text, ignoring case
                    // under the current culture, and assigns it through DispenserType. Undescribed
                    // members match their name, e.g. "newton200"; text matching none, such as
                    // "A999", leaves the type unchanged, and a null value throws when Equals is
                    // called on it.
                    for (int i = 0; i < valsarr.Length && !DoBreak; i++)
                    {
                        if (value.Equals(GetDispenserTypeDescription((E_TintWisePosSubID)valsarr[i]), StringComparison.CurrentCultureIgnoreCase))
                        {
                            DoBreak = true;
                            DispenserType = (E_TintWisePosSubID)valsarr[i];
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public int Matricola {
            get
            {
                try
                {
                    // Fixes FreeInfo at four bytes before reading, then reads them as an Int32 in
                    // the machine's byte order.
                    FreeInfoLenght = 4;
                    return BitConverter.ToInt32(this.FreeInfo, 0);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            set
            {
                try
                {
                    // Stores the four Int32 bytes in machine order and copies the first into
                    // LicenseID[1]. On a little-endian machine 300 (0x012C) stores 2C 01 00 00, so
                    // LicenseID[1] becomes 0x2C, and -3 gives 0xFD.
                    FreeInfo = BitConverter.GetBytes(value);

                    LicenseID[1] = FreeInfo[0];

                    // As with DispenserIndex, an already checked license is checked again after
                    // the serial changes, and this also happens when LicenseUsageType is set.
                    if (_CheckLicenseResult != E_CheckLicenseResult.NotChecked)
                    {
                        FirstTimeTrialDays = TrialDaysLeft;

                        CheckLicense();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Specific flags exposure
        /// </summary>
        /// <param name="pFlag">The specific flag to check</param>
        /// <returns></returns>
        public bool GetFlag(E_TintWisePosLicenseFlags pFlag)
        {
            try
            {
                // Casts the flag to its int index; Update and UpdateDownload are aliases, so they
                // read the same entries as AutomaticSoftwareUpdate and AutomaticDatabaseUpdate.
                return base.GetFlag((int)pFlag);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Specific flags exposure
        /// </summary>
        /// <param name="pFlag">The specific flag to set</param>
        /// <param name="pValue">The value to put into the flag</param>
        /// <returns></returns>
        internal void SetFlag(E_TintWisePosLicenseFlags pFlag, bool pValue)
        {
            try
            {
                // Internal, so flags can be changed only from inside this assembly; it uses the
                // same int index as GetFlag.
                base.SetFlag((int)pFlag, pValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Built once during static initialisation with each enum value at a ComboIndex equal to
        /// its number; GetDispenserTypeDescriptions in ByDescription mode rewrites those indexes in
        /// place.
        /// </summary>
        private static EnumIndexAssociations _DispenserTypesEnumAssociations = new EnumIndexAssociations();

        /// <summary>
        /// Resolves to &lt;HERODataPath&gt;/Licenses/FTTD.lic; OnInitialize reads it only when the
        /// file exists.
        /// </summary>
        private static string _FTTDFilePath = Path.Combine(Path.Combine(GalraTo.HERODataPath, "Licenses"), "FTTD.lic");

        /// <summary>
        /// Static method for retrieving dispenser type description
        /// </summary>
        /// <param name="pDispenserType">The enumerator element to decode</param>
        /// <returns></returns>
        public static string GetDispenserTypeDescription(E_TintWisePosSubID pDispenserType)
        {
            try
            {
                // Reads the Description attribute of the enum field, falling back to the member
                // name: A250 gives "A250 / Simultaneous Archimede" and Gammax2 gives "Gammax2". A
                // number with no member has no field, so GetField returns null and the call
                // throws.
                DescriptionAttribute[] attributes = (DescriptionAttribute[])pDispenserType.GetType().GetField(pDispenserType.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

                return attributes.Length > 0 ? attributes[0].Description : pDispenserType.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Static method for retrieving dispenser type values (in the same order defined in enumerator)
        /// </summary>
        /// <returns></returns>
        public static int[] GetDispenserTypeValues()
        {
            try
            {
                // Enum.GetNames orders names by value, which here matches declaration order
                // because values rise from 0 to 53; each name is then parsed back to its int.
                string[] names = Enum.GetNames(typeof(E_TintWisePosSubID));

                int[] ret_val = new int[names.Length];

                for (int i = 0; i < names.Length; i++)
                {
                    ret_val[i] = (int)Enum.Parse(typeof(E_TintWisePosSubID), names[i]);
                }

                return ret_val;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Static method for retrieving a single dispenser type value
        /// </summary>
        /// <returns></returns>
        public static int GetDispenserTypeValue(E_TintWisePosSubID pDispenserType)
        {
            try
            {
                // Goes through the member name; an undefined value's ToString is its digits, which
                // Enum.Parse accepts, so 70 comes back as 70.
                return (int)Enum.Parse(typeof(E_TintWisePosSubID), pDispenserType.ToString());
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Static method for retrieving dispenser type descriptions (in the same order defined in enumerator)
        /// </summary>
        /// <returns></returns>
        public static string[] GetDispenserTypeDescriptions()
        {
            return GetDispenserTypeDescriptions(E_DispeserValuesSortMode.ByEnum);
        }

        public static string[] GetDispenserTypeDescriptions(E_DispeserValuesSortMode pMode)
        {
            try
            {
                int[] ints = GetDispenserTypeValues();

                string[] ret_val = new string[ints.Length];

                for (int i = 0; i < ints.Length; i++)
                {
                    ret_val[i] = GetDispenserTypeDescription((E_TintWisePosSubID)ints[i]);
                }

                // ByEnum returns descriptions in value order. ByDescription sorts them and also
                // updates the shared DispenserTypesEnumAssociations so that each enum value's
                // ComboIndex is its sorted position.
                if (pMode != E_DispeserValuesSortMode.ByEnum)
                {
                    switch (pMode)
                    {
                        case E_DispeserValuesSortMode.ByDescription:
                            List<DispenserDescriptionElement> TmpArr = new List<DispenserDescriptionElement>();

                            for (int i = 0; i < ret_val.Length; i++)
                            {
                                // Pairs the description at position i with enum value i, which
                                // holds because values are contiguous from 0 and listed in value
                                // order.
                                TmpArr.Add(new DispenserDescriptionElement(ret_val.GetValue(i).ToString(), (E_TintWisePosSubID)i));
                            }

                            // String.CompareTo is culture-sensitive; "A100" sorts before "Other /
                            // Unknown", for example, so Unknown moves off index 0.
                            TmpArr.Sort(DispenserDescriptionElement.SortByDescription);

                            bool DoBreak = false;
                            for (int i = 0; i < TmpArr.Count; i++)
                            {
                                ret_val.SetValue(TmpArr[i].Description, i);
                                DoBreak = false;
                                // Records the sorted position on the association for this enum
                                // value; the indexes stay in the shared static list, and ByEnum
                                // mode does not restore them.
                                for (int j = 0; j < _DispenserTypesEnumAssociations.Count && !DoBreak; j++)
                                {
                                    if (_DispenserTypesEnumAssociations[j].EnumValue == TmpArr[i].EnumValue)
                                    {
                                        DoBreak = true;

                                        _DispenserTypesEnumAssociations[j].ComboIndex = i;
                                    }
                                }
                            }
                    break;
                        }
                
                }
                
                return ret_val;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a property of DispenserTypesEnumAssociations
        /// </summary>
        public static EnumIndexAssociations DispenserTypesEnumAssociations {
            get {
                // Returns the shared static list itself, so callers see, and can change, the
                // indexes the sorted listing sets.
                return _DispenserTypesEnumAssociations;
            }
        }

        #endregion
    }

    #region Useful base Types
    
    public enum E_BaloonInformation { None = 0, 
        License = 1,
        CloseForUpdate = 2 }

    /// <summary>
    /// Indexes of dispenser types
    /// </summary>
    public enum E_TintWisePosSubID {
        [Description("Other / Unknown")]
        Unknown=0,
        [Description("A100")]
        A100=1,
        [Description("A150")]
        A150=2,
        [Description("A200 / Sequential Archimede")]
        A200=3,
        [Description("A250 / Simultaneous Archimede")]
        A250=4,
        [Description("A400 / Sequential Eureka")]
        A400=5,
        [Description("A450 / Simultaneous Eureka")]
        A450=6,
        [Description("A850 / Newton")]
        A850=7,
        [Description("D23 / Manual Dispenser")]
        D23=8,        
        [Description("AS100 / A100 + Shaker")]
        AS100=9,
        [Description("A750 / Simultaneous Newton-Eureka")]
        A750=10,
        [Description("A201 / Sequential Archimede")]
        A201=11,
        [Description("A251 / Simultaneous Archimede")]
        A251=12,
        [Description("A500 / Sequential Eureka")]
        A500=13,
        [Description("A550 / Simultaneous Eureka")]
        A550=14,
        [Description("A800 / Sequential Newton")]
        A800=15,
        [Description("A950 / Simultaneous Eureka")]
        A950=16,
        [Description("A961 / Simultaneous Eureka")]
        A961=17,
        [Description("A970 / Simultaneous Eureka")]
        A970=18,
        [Description("A900 / Simultaneous Eureka")]
        A900=19,
        [Description("CTM")]
        CTM = 20,
        [Description("B200")]
        B200 = 21, 
        [Description("B300")]
        B300 = 22,
        [Description("NewtonTwin")]
        NewtonTwin = 23,
        [Description("XF100")]
        XF100 = 24,
        [Description("A110")]
        A110 = 25,
        /// <summary>
        /// These members carry no Description attribute, so their description is the member name;
        /// they take the values 26 to 53 in order.
        /// </summary>
        Gammax2, Gammax2Performance, GammaxPerformance, GammaxPerformance8, GammaxS, GammaxS8,
        Newton200, Newton300, Newton20X, PCP200, PCP30x, PCP31x, PCP320, PCP40x, PCP41x, PCP50x, ANGEL,
        Eureka300, Eureka300SS, Eureka500, Eureka600, Eureka600SS, EurekaH, EurekaV, SmartEureka300, SmartEureka500,
        None, undefinited,
    }

    /// <summary>
    /// Values are the flag indexes passed to the base GetFlag and SetFlag; Update and
    /// UpdateDownload share indexes 1 and 2.
    /// </summary>
    public enum E_TintWisePosLicenseFlags { OnlyDemo = 0, 
        AutomaticSoftwareUpdate = 1, 
        AutomaticDatabaseUpdate = 2,
        Update = AutomaticSoftwareUpdate, UpdateDownload = AutomaticDatabaseUpdate, NewPos = 3 }

    public enum E_TintWiseDispenserFamily { Archimede = 0, Eureka = 1, Unknown = 2 }

    /// <summary>
    /// The numbers matter: LicenseUsageType stores Technician (2) and Demo (3) as Matricola -2 and
    /// -3. The last three names alias Dispenser, Technician and Demo.
    /// </summary>
    public enum E_TintWiseLicenseUsageType { Unknown = 0, Dispenser, Technician, Demo,
        SingleDispenser = Dispenser, Universal = Technician, ForCalibrationVehicle = Demo }

    public enum E_TintWiseLabLicenseFlags { FinishedColorManagement = 0, 
                                            BarCodeManagement = 1, DatabasePublisher = 2 }

    public enum E_DispeserValuesSortMode { ByEnum, ByDescription }

    /// <summary>
    /// One row of the association list, holding an enum value and its ComboIndex, with -1 meaning
    /// no index has been set.
    /// </summary>
    public class EnumIndexElement
    {
        public EnumIndexElement()
        {
            EnumValue = E_TintWisePosSubID.Unknown;
            ComboIndex = -1;
        }

        public EnumIndexElement(int pIndex)
        {
            EnumValue = E_TintWisePosSubID.Unknown;
            ComboIndex = pIndex;
        }

        public EnumIndexElement(E_TintWisePosSubID pID)
        {
            EnumValue = pID;
            ComboIndex = -1;
        }

        public EnumIndexElement(E_TintWisePosSubID pID, int pIndex)
        {
            EnumValue = pID;
            ComboIndex = pIndex;
        }

        public E_TintWisePosSubID EnumValue { get; set; }
        public int ComboIndex { get; set; }
    }

    public class EnumIndexAssociations : List<EnumIndexElement>
    {
        public EnumIndexAssociations()
        {
            Initialise();
        }

        private void Initialise()
        {
            try
            {
                // Adds one element per enum value, value i at ComboIndex i; casting the counter to
                // the enum gives the right member only because values run contiguously from 0.
                int[] ints = TintWisePosLicense.GetDispenserTypeValues();

                string[] ret_val = new string[ints.Length];

                for (int i = 0; i < ints.Length; i++)
                {
                    ret_val[i] = TintWisePosLicense.GetDispenserTypeDescription((E_TintWisePosSubID)ints[i]);
                }

                for (int i = 0; i < ret_val.Length; i++)
                {
                    Add(new EnumIndexElement((E_TintWisePosSubID)i, i));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the ComboIndex of the first element holding the value, or -1 when none does; an
        /// element whose ComboIndex is -1 does not end the scan.
        /// </summary>
        public int GetIndexFromEnumValue(E_TintWisePosSubID pValue)
        {
            int ret_val = -1;
            
            try
            {
                for (int i = 0; i < Count && ret_val < 0; i++)
                {
                    if(this[i].EnumValue == pValue)
                    {
                        ret_val = this[i].ComboIndex;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret_val;
        }

        /// <summary>
        /// Returns the enum value of the first element at the given index, or Unknown when none
        /// matches, so a missing index and a real Unknown row give the same result.
        /// </summary>
        public E_TintWisePosSubID GetEnumValueFromIndex(int pIndex)
        {
            E_TintWisePosSubID ret_val = E_TintWisePosSubID.Unknown;

            try
            {
                bool DoBreak = false;
                for (int i = 0; i < Count && !DoBreak; i++)
                {
                    if (this[i].ComboIndex == pIndex)
                    {
                        ret_val = this[i].EnumValue;
                        DoBreak = true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret_val;
        }
    }

    public class DispenserDescriptionElement
    {
        public DispenserDescriptionElement(string pDescription, E_TintWisePosSubID pEnumValue)
        {
            Description = pDescription;
            EnumValue = pEnumValue;
        }

        public string Description { get; set; }
        public E_TintWisePosSubID EnumValue { get; set; }

        /// <summary>
        /// Comparison for List.Sort: two nulls are equal, a null first argument sorts first, and
        /// otherwise descriptions are compared with the culture-sensitive String.CompareTo.
        /// </summary>
        public static int SortByDescription(DispenserDescriptionElement pElement1, DispenserDescriptionElement pElement2)
        {
            int ret_val = 0;

            try
            {
                if (pElement1 == null)
                {
                    if (pElement2 == null)
                    {
                        ret_val = 0;
                    }
                    else
                    {
                        ret_val = -1;
                    }
                }
                else
                {
                    if (pElement2 == null)
                    {
                        ret_val = -1;
                    }
                    else
                    {
                        ret_val = pElement1.Description.CompareTo(pElement2.Description);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return ret_val;
        }
    }

    #region Not utilised built-in enum types

    public enum E_InfinitySubID {
        [Description("Other / Unknown")]
        Unknown = 0,
        [Description("Infiniti Accura1 Pump")]
        Accura1 = 1,
        [Description("Infiniti Accura2 Pump")]
        Accura2 = 2,
    }

    #endregion
    #endregion
}
