using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.OleDb;

namespace SelbeBex.Statics 
{
	/// <summary>
	/// Class GalraTo, containing HERO directory path generators
	/// </summary>
	public static class GalraTo 
	{
        /// <summary>
        /// Gets the HERO Data Path.
        /// </summary>
        /// <value>The HERO Data Path.</value>
        public static string HERODataPath
        {
            get
            {
                try
                {
                    string result = "";
                    string rDefaultHERODataPath = "C:\\HERO_SW\\Data";
                    string rsPath = "Software\\HERO_SW\\Path";
                    // Registry.GetValue returns null when the key itself is absent and the default
                    // only when the value is absent, so both cases need the check below.
                    result = (string)Registry.GetValue(Registry.LocalMachine + "\\" + rsPath, "PData", rDefaultHERODataPath);
                    // An empty registry string would otherwise turn every derived path into a
                    // root-relative one such as "\Driver\ARCHI".
                    if (result == null || result == "")
                    {
                        result = rDefaultHERODataPath;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    // Rethrowing with "throw ex" resets the stack trace to this getter.
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Gets the TintWise exe path.
        /// </summary>
        /// <value>The TintWise exe path.</value>
        public static string TintWiseExePath
        {
            get
            {
                try
                {
                    string result = "";
                    string rDefaultExe = "C:\\HERO_SW\\Bin\\Main\\Hero_Main.exe";
                    string rsPath = "Software\\HERO_SW\\Path";
                    // Same lookup pattern as HERODataPath, but under the "TintWise" value name.
                    result = (string)Registry.GetValue(Registry.LocalMachine + "\\" + rsPath, "TintWise", rDefaultExe);
                    if (result == null || result == "")
                    {
                        result = rDefaultExe;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the name of the TintWise process.
        /// </summary>
        /// <value>The name of the TintWise process.</value>
        public static string TintWiseProcessName
        {
            get
            {
                try
                {
                    // A process name carries no ".exe" extension; it must stay in step with the
                    // file name in TintWiseExePath for Process.GetProcessesByName to find it.
                    return "HERO_Main";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise Instance assembly path.
        /// </summary>
        /// <value>The TintWise Instance assembly path.</value>
        public static string TintWiseInstanceExePath
        {
            get
            {
                try
                {
                    string result = "";
                    string rDefaultExe = "C:\\HERO_SW\\Bin\\Main\\Hero_TintWise.exe";
                    string rsPath = "Software\\HERO_SW\\Path";
                    // Same lookup pattern as HERODataPath, but under the "TintWiseInstance" value
                    // name.
                    result = (string)Registry.GetValue(Registry.LocalMachine + "\\" + rsPath, "TintWiseInstance", rDefaultExe);
                    if (result == null || result == "")
                    {
                        result = rDefaultExe;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the name of the TintWise Instance process.
        /// </summary>
        /// <value>The name of the TintWise Instance process.</value>
        public static string TintWiseInstanceProcessName
        {
            get
            {
                try
                {
                    // Must stay in step with the exe file name in TintWiseInstanceExePath.
                    return "HERO_TintWise";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the temporary directory path of the TintWise instance.
        /// </summary>
        /// <value>The TintWise Instance temporary directory path.</value>
        public static string TintWiseInstanceTempPath
        {
            get
            {
                try
                {
                    // Every instance control file (busy, login, license, exit) lives in this
                    // folder, so they all follow any change to the PData registry value.
                    return(Path.Combine(HERODataPath,"TWITmp"));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the  TintWise Instance busy file name with the inputed instance id (index).
        /// </summary>
        /// <param name="pInstance">Instance id(index)</param>
        /// <returns>The file name of the .bsy file of the instance with id specified in the string</returns>
        public static string TintWiseInstanceBusyFileName(int pInstance)
        {
            try
            {
                // The name is just the decimal index plus ".bsy", for example 3 gives "3.bsy". A
                // negative index gives "-1.bsy".
                return (pInstance.ToString() + ".bsy");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the  zero index (i.e. the base) Instance busy file name.
        /// </summary>
        /// <returns>The zero index Instance busy file name</returns>
        public static string TintWiseInstanceBusyFileName()
        {
            try
            {
                // Index 0 is the base instance, so this returns "0.bsy".
                return (TintWiseInstanceBusyFileName(0));

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the complete path of the specified Instance busy file (.bsy).
        /// </summary>
        /// <param name="pInstance">The instance id (index).</param>
        /// <returns>The complete path of the specified Instance busy file</returns>
        public static string TintWiseInstanceBusyFileFullPath(int pInstance)
        {
            try
            {
                // For example, with the default data path, index 2 resolves to
                // C:\HERO_SW\Data\TWITmp\2.bsy.
                return Path.Combine(TintWiseInstanceTempPath, TintWiseInstanceBusyFileName(pInstance));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the complete path of the zero index Instance busy file (i.e. the base index).
        /// </summary>
        /// <returns>The complete path of the zero index Instance busy file</returns>
        public static string TintWiseInstanceBusyFileFullPath()
        {
            try
            {
                return (TintWiseInstanceBusyFileFullPath(0));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the  TintWise Instance login file name.
        /// </summary>
        /// <value>The TintWise Instance login file name.</value>
        public static string TintWiseInstanceLoginFileName
        {
            get
            {
                try
                {
                    return ("login.dat");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise Instance license file name.
        /// </summary>
        /// <value>The TintWise Instance license file name.</value>
        public static string TintWiseInstanceLicenseFileName
        {
            get
            {
                try
                {
                    return("license.dat");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise Instance DataFile extension.
        /// </summary>
        /// <value>The TintWise Instance DataFile Extension.</value>
        public static string TintWiseInstanceDatFileExtension
        {
            get
            {
                try
                {
                    return(".dat");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise Instance login file full path.
        /// <remarks>
        /// The TintWise instance login file remains in the path. Even the login file is maintained exit the path, the program may sometimes manage it as a
        /// non existing file due to the fact that the manager process is killed before operating on the file (Exit -> deduct choosed value -> login next instance)
        /// </remarks>
        /// </summary>
        /// <value>The TintWise Instance login file full path.</value>
        public static string TintWiseInstanceLoginFileFullPath
        {
            get
            {
                try
                {
                    // Readers should treat a missing file as normal, because the file can be
                    // briefly absent while instances hand over.
                    return(Path.Combine(TintWiseInstanceTempPath, TintWiseInstanceLoginFileName));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the TintWise Instance license file full path.
        /// </summary>
        /// <value>The TintWise Instance license file full path.</value>
        public static string TintWiseInstanceLicenseFileFullPath
        {
            get
            {
                try
                {
                    return (Path.Combine(TintWiseInstanceTempPath, TintWiseInstanceLicenseFileName));
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the current Login Index.
        /// </summary>
        /// <returns>The current Login Index</returns>
        public static int GetCurrentLoginIndex()
        {
            // 65535 is the "no login" sentinel, returned when the file is missing, empty,
            // unreadable or holds a non-integer.
            int result = (int)ushort.MaxValue;            
            try
            {
                string filePath = TintWiseInstanceLoginFileFullPath;
                // Existence is checked before opening so the normal no-login case does not go
                // through an exception.
                if (File.Exists(filePath))
                {
                    StreamReader sr = new StreamReader(filePath);
                    if (!sr.EndOfStream)
                    {
                        // Only the first line is read; any further lines are ignored.
                        string line = sr.ReadLine();
                        try
                        {
                            // Surrounding whitespace is tolerated, but a value that does not parse
                            // leaves the sentinel in place.
                            result = int.Parse(line.Trim());
                        }
                        catch { }
                    }
                    // Close is skipped if ReadLine throws, leaving the handle to the finalizer.
                    sr.Close();
                }
            }
            catch
            {
                result = (int)ushort.MaxValue;
            }
            return result;
        }

        /// <summary>
        /// Gets the TintWise Instance Exit file name.
        /// </summary>
        /// <value>The TintWise Instance Exit file name.</value>
        public static string TintWiseInstanceExitFileName
        {
            get
            {
                try
                {
                    return ("Exit.cmd");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise Instance Exit file full path.
        /// </summary>
        /// <value>The TintWise Instance Exit file full path.</value>
        public static string TintWiseInstanceExitFileFullPath
        {
            get
            {
                try
                {
                    // For example, C:\HERO_SW\Data\TWITmp\Exit.cmd when the default data path is
                    // in use.
                    return Path.Combine(TintWiseInstanceTempPath, TintWiseInstanceExitFileName);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the Hero Bin path.
        /// </summary>
        /// <value>The Hero Bin path.</value>
        public static string HEROBinPath
        {
            get
            {
                try
                {
                    string result = "";
                    string rDefaultHERODataPath = "C:\\HERO_SW\\Bin";
                    string rsPath = "Software\\HERO_SW\\Path";
                    // Read from the "PFile" value, with the same null and empty fallback as
                    // HERODataPath.
                    result = (string)Registry.GetValue(Registry.LocalMachine + "\\" + rsPath, "PFile", rDefaultHERODataPath);
                    if (result == null || result == "")
                    {
                        result = rDefaultHERODataPath;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the ARCHI driver path.
        /// </summary>
        /// <value>The ARCHI driver path.</value>
        public static string TintWiseARCHIDriverPath
        {
            get
            {
                try
                {
                    // Built by concatenation instead of Path.Combine, so a trailing backslash in
                    // the registry value produces a doubled separator.
                    return HERODataPath + @"\Driver\ARCHI";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the ARCHI driver INI configuration path.
        /// </summary>
        /// <value>The ARCHI driver INI configuration path.</value>
        public static string TintWiseARCHIDriverINIConfigurationPath
        {
            get
            {
                try
                {
                    // Depends on TintWiseARCHIDriverSettingsPath, so the file resolves under
                    // Data\Driver\ARCHI\Settings.
                    return TintWiseARCHIDriverSettingsPath + @"\NIT_MLArchimede.INI";
                    
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

        }
        
        /// <summary>
        /// Gets the TintWise driver calibration path.
        /// </summary>
        /// <value>The TintWise driver calibration path.</value>
        public static string TintWiseARCHIDriverCalibrationPath
        {
            get
            {
                try
                {
                    return HERODataPath + @"\Driver\ARCHI\CAL";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise driver local path.
        /// </summary>
        /// <value>The TintWise driver local path.</value>
        public static string TintWiseARCHIDriverLocalPath
        {
            get
            {
                try
                {
                    return HERODataPath + @"\Driver\ARCHI\Local";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise driver settings path.
        /// </summary>
        /// <value>The TintWise driver settings path.</value>
        public static string TintWiseARCHIDriverSettingsPath
        {
            get
            {
                try
                {
                    return HERODataPath + @"\Driver\ARCHI\Settings";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise INI configuration path.
        /// </summary>
        /// <value>The TintWise INI configuration path.</value>
        public static string TintWiseINIConfigurationPath
        {
            get
            {
                try
                {
                    return GalraTo.HERODataPath + @"\MAIN\AppData\NIT_Config.ini";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the TintWise current language from ini config file.
        /// </summary>
        /// <value>The TintWise current language from ini config file.</value>
        public static string TintWiseINIConfigurationLanguage
        {
            get
            {
                try
                {
                    string result = "";
                    try
                    {
                        // The registry only supplies the fallback; the INI "Settings/Language"
                        // entry takes precedence over it.
                        result = (string)Registry.GetValue(Registry.LocalMachine + "\\" + "Software\\HERO_SW\\Installation\\MAIN", "Language", "English");
                        // A missing key gives null; the catch covers access errors, and both end
                        // up at "English".
                        if (result == null)
                        {
                            result = "";
                        }
                    }
                    catch
                    { }
                    if (result == "")
                    {
                        result = "English";
                    }
                    // Because ReadINIValue returns "" on failure, an INI that exists with an empty
                    // Language entry yields "" here rather than the fallback.
                    result = INIFile.ReadINIValue(TintWiseINIConfigurationPath, "Settings", "Language", result);
                    return result;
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
                    // The returned success flag is discarded, so a failed write is silent.
                    INIFile.WriteINIValue(TintWiseINIConfigurationPath, "Settings", "Language", value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the TintWise INI machine type is available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the TintWise INI machine type is available; otherwise, <c>false</c>.
        /// </value>
        public static bool IsTintWiseINIMachineTypeAvailable
        {
            get
            {
                bool result = false;
                try
                {
                    // "-1" acts as the "not set" marker: a missing key, or any value that does not
                    // parse, makes this false.
                    result = int.Parse(INIFile.ReadINIValue(TintWiseINIConfigurationPath, "Settings", "eMachineType", "-1")) >= 0;
                }
                catch { }
                return result;
            }
        }

        /// <summary>
        /// Gets or sets the TintWise INI machine type.
        /// </summary>
        /// <value>The TintWise INI machine type.</value>
        public static int TintWiseINIMachineType
        {
            get
            {
                try
                {
                    // Unlike IsTintWiseINIMachineTypeAvailable, a non-numeric value here throws
                    // FormatException out to the caller.
                    return (int.Parse(INIFile.ReadINIValue(TintWiseINIConfigurationPath, "Settings", "eMachineType", "0")));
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
                    INIFile.WriteINIValue(TintWiseINIConfigurationPath, "Settings", "eMachineType", value.ToString());
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether [TintWise INI is eureka].
        /// </summary>
        /// <value><c>true</c> if [TintWise INI is eureka]; otherwise, <c>false</c>.</value>
        public static bool TintWiseINIIsEureka
        {
            get
            {
                try
                {
                    // Any nonzero integer counts as true; a non-numeric value throws.
                    return (int.Parse(INIFile.ReadINIValue(TintWiseARCHIDriverINIConfigurationPath, "Parameters" , "IsEureka", "0")) != 0);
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
                    // Always written as "1" or "0" so the getter's integer parse succeeds.
                    string rsIsEureka = "";
                    if (value)
                    {
                        rsIsEureka = "1";
                    }
                    else
                    {
                        rsIsEureka = "0";
                    }
                    INIFile.WriteINIValue(TintWiseARCHIDriverINIConfigurationPath, "Parameters", "IsEureka", rsIsEureka);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets or sets the TintWise current language config form name.
        /// </summary>
        /// <value>The TintWise current language config form name.</value>
        public static string TintWiseINIConfigurationFormName
        {
            get
            {
                try
                {
                    return INIFile.ReadINIValue(TintWiseINIConfigurationPath ,"Settings" , "FormName", "TintWise");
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
                    INIFile.WriteINIValue(TintWiseINIConfigurationPath, "Settings", "FormName", value);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the TintWise standard database path.
        /// </summary>
        /// <value>The TintWise standard database path.</value>
        public static string TintWiseDBPath
        {
            get
            {
                try
                {
                    return (GalraTo.HERODataPath + @"\DB");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the name of the TintWise current standard database.
        /// </summary>
        /// <value>The name of the TintWise current standard database.</value>
        public static string TintWiseCurrentStandardDBName
        {
            get
            {
                try
                {
                    return (GalraTo.TintWiseCurrentStandardDBInfo.CurrentDBName);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the information of the current standard database.
        /// </summary>
        /// <value>The TintWise current standard database information.</value>
        public static StandardDBInfo TintWiseCurrentStandardDBInfo
        {
            get
            {
                try
                {
                    StandardDBInfo result = new StandardDBInfo();
                    // HDB.ini only gates the lookup: the selection itself comes from NIT_AVDB.ini,
                    // and only when Count is greater than 0.
                    string ini_db_file = TintWiseDBPath + @"\HDB.ini";
                    int path_count = 0;
                    try
                    {
                        // A missing or non-numeric Count stays 0, which leaves an empty
                        // StandardDBInfo.
                        path_count = int.Parse(INIFile.ReadINIValue(ini_db_file, "Path", "Count", "0"));
                    }
                    catch
                    { }
                    if (path_count > 0)
                    {
                        ini_db_file = TintWiseDBPath + @"\NIT_AVDB.ini";
                        // Sections are numbered from 1, for example SelectedIndex 2 reads section
                        // "DB2". Values of 0 or below select nothing.
                        int db_selected_index = 1;
                        try
                        {
                            db_selected_index = int.Parse(INIFile.ReadINIValue(ini_db_file, "General", "SelectedIndex", "1"));
                        }
                        catch
                        { }
                        if (db_selected_index > 0)
                        {
                            string db_name = INIFile.ReadINIValue(ini_db_file, "DB" + db_selected_index.ToString(), "DBName", "");
                            // A database counts as current only if its main.mdb exists. Otherwise
                            // every field stays at its default and CurrentDBName is not set.
                            if (db_name != "" && File.Exists(TintWiseDBPath + @"\" + db_name + @"\main.mdb"))
                            {
                                result.CurrentDBName = db_name;
                                result.CurrentCustomDBName = INIFile.ReadINIValue(ini_db_file, "DB" + db_selected_index.ToString(), "CustomDBName", "");
                                // The custom folder mirrors the standard name, as in
                                // Data\MAIN\Custom\<DBName>.
                                result.CurrentCustomDBPath = Path.Combine(TintWiseCustomDBPath, result.CurrentDBName);
                                result.CurrentDBDescription = INIFile.ReadINIValue(ini_db_file, "DB" + db_selected_index.ToString(), "CompleteDescription", "");
                                result.GeneralDBPath = GalraTo.TintWiseDBPath;
                                result.CurrentDBPath = Path.Combine(result.GeneralDBPath, result.CurrentDBName);
                            }
                        }
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the current TintWise standard database complete path.
        /// </summary>
        /// <value>The current TintWise standard database complete path.</value>
        public static string TintWiseCurrentStandardDBPath
        {
            get
            {
                try
                {
                    string result = "";
                    string db_name = TintWiseCurrentStandardDBName;
                    // Returns "" rather than the bare DB folder when no database is selected.
                    if (db_name != "")
                    {
                        result = TintWiseDBPath + @"\" + db_name;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise custom database path.
        /// </summary>
        /// <value>The TintWise custom database path.</value>
        public static string TintWiseCustomDBPath
        {
            get
            {
                try
                {
                    return( GalraTo.HERODataPath + @"\MAIN\Custom");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the TintWise current custom database complete path depending on current standard database name selected.
        /// </summary>
        /// <value>The current TintWise custom database complete path.</value>
        public static string TintWiseCurrentCustomDBPath
        {
            get
            {
                try
                {
                    string result = "";
                    string db_name = TintWiseCurrentStandardDBName;
                    // With no selection this falls back to the bare Custom folder, so callers
                    // still get a usable directory.
                    if (db_name != "")
                    {
                        result = TintWiseCustomDBPath + @"\" + db_name;
                    }
                    else
                    {
                        result = TintWiseCustomDBPath;
                    }
                    return result;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the CTX data path.
        /// </summary>
        /// <value>The CTX data path.</value>
        public static string CTXDataPath
        {
            get
            {
                try
                {
                    return (GalraTo.HERODataPath + "\\CTX");
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }
        }

        /// <summary>
        /// Gets the CTX settings data path.
        /// </summary>
        /// <value>The CTX settings data path.</value>
        public static string CTXSettingsDataPath
        {
            get
            {
                try
                {
                    return (GalraTo.CTXDataPath + "\\Settings");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the CTX XML Settings file name.
        /// </summary>
        /// <value>The CTX XML Settings file name.</value>
        public static string CTXXmlSettingsFileName
        {
            get
            {
                try
                {
                    return ("CTXSettings.xml");

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the CTX Xml Agitation Program list file name.
        /// </summary>
        /// <value>The CTX Xml Agitation Program list file name.</value>
        public static string CTXXmlAgitationProgramListFileName
        {
            get
            {
                try
                {
                    return ("CTXAgPrgs.xml");

                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Gets the CTX queue data path.
        /// </summary>
        /// <value>The CTX queue data path.</value>
        public static string CTXQueueDataPath
        {
            get
            {
                try
                {
                    return (GalraTo.CTXDataPath + "\\Queue");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        
        /// <summary>
        /// Gets the TintWise unit id and unit settings.
        /// </summary>
        /// <returns>The TintWise unit id and unit settings</returns>
        /// <remarks>
        /// This function just gets the units id stored in the INI file that will be further used to get the HERO Unit
        /// of each one of those through <code>HERO_UnitText.Unit List</code>. This function does not have any reference to DB tables or something 
        /// related with them (like units they used, e.g. byWeight).
        /// </remarks>
        public static GetTintWiseUnitIdSettingsResult GetTintWiseUnitID()
        {
            try
            {
                GetTintWiseUnitIdSettingsResult result = new GetTintWiseUnitIdSettingsResult();
                string sINIFile = TintWiseINIConfigurationPath;
                // When the INI is missing every ID stays at the type's default, which can then
                // match a unit whose ID is 0.
                if (File.Exists(sINIFile))
                {
                    // Any non-numeric entry throws FormatException, aborting the whole read.
                    result.ComponentsID = int.Parse(INIFile.ReadINIValue(sINIFile, "Units", "Components", "0"));
                    result.BasesID = int.Parse(INIFile.ReadINIValue(sINIFile, "Units", "Bases", "0"));
                    result.CanisterLevelID = int.Parse(INIFile.ReadINIValue(sINIFile, "Units", "Levels", "0"));
                    result.CanisterFillUpID = int.Parse(INIFile.ReadINIValue(sINIFile, "Units", "Fill", "0"));
                    result.CanisterCapacityID = int.Parse(INIFile.ReadINIValue(sINIFile, "Units", "Capacity", "0"));
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the TintWise unit settings of each unit.
        /// </summary>
        /// <returns>The TintWise unit settings</returns>
        /// <remarks>
        /// This function gets the HERO Unit information of each component of the list of TintWise units, from the unit ID stored in the INI file and the returned
        /// HERO units List (<code>HERO_UnitText.Unit.List</code>). This function requires the unit list function.
        /// </remarks>
        public static GetTintWiseUnitSettingsResult GetTintWiseUnitSettings()
        {
            try
            {
                GetTintWiseUnitSettingsResult result = new GetTintWiseUnitSettingsResult();
                GetTintWiseUnitIdSettingsResult idResult = GetTintWiseUnitID();
                List<HERO_UnitText.Unit> unitlist = GetTintWiseUnitList();
                // Each ID is checked independently, so one unit can fill several slots. With
                // duplicate IDs in the list, the last match wins.
                for (int i = 0; i < unitlist.Count; i++)
                {
                    if (unitlist[i].ID == idResult.ComponentsID)
                    {
                        result.ComponentsUnit = unitlist[i];
                    }
                    if (unitlist[i].ID == idResult.BasesID)
                    {
                        result.BasesUnit = unitlist[i];
                    }
                    if (unitlist[i].ID == idResult.CanisterLevelID)
                    {
                        result.CanisterLevelUnit = unitlist[i];
                    }
                    if (unitlist[i].ID == idResult.CanisterFillUpID)
                    {
                        result.CanisterFillUpUnit = unitlist[i];
                    }
                    if (unitlist[i].ID == idResult.CanisterCapacityID)
                    {
                        result.CanisterCapacityUnit = unitlist[i];
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the TintWise current database unit list.
        /// </summary>
        /// <returns>The TintWise current database unit list</returns>
        /// <remarks>
        /// This function preservates the preocedence of <code>GalraTo.TintWiseCurrentCustomDBPath</code> over custom database path, for the choosed standard database.
        /// <para>
        /// If the database file does not exist this function returns an empty list (new <code>List&lt;HERO_UnitText.Unit&gt;</code>)
        /// </para>
        /// </remarks>
        public static List<HERO_UnitText.Unit> GetTintWiseUnitList()
        {
            try
            {
                List<HERO_UnitText.Unit> unitlist = new List<HERO_UnitText.Unit>();
                // Units are read only from the custom database for the selected standard DB, not
                // from the standard main.mdb.
                string sCustomDBPath = Path.Combine(GalraTo.TintWiseCurrentCustomDBPath, "CustomData.mdb");
                if (File.Exists(sCustomDBPath))
                {
                    // The Jet 4.0 provider exists only for 32-bit processes, so this call fails in
                    // a 64-bit process.
                    OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sCustomDBPath + ";Persist Security Info=False");
                    conn.Open();
                    try
                    {
                        // Ordering by ID makes the list order stable, which
                        // GetTintWiseUnitSettings relies on for its last-match rule.
                        OleDbCommand cmd = new OleDbCommand("Select * from Units order by ID", conn);
                        OleDbDataReader rd = cmd.ExecuteReader();
                        while (rd.Read())
                        {
                            try
                            {
                                // The casts require exact column types (Long ID, Double Factor,
                                // Integer Decimals, Yes/No byWeight). A row with a DBNull or a
                                // mismatched type is skipped silently by the catch below. Decimals
                                // is passed for both digit parameters.
                                HERO_UnitText.Unit unit = new HERO_UnitText.Unit((long)((int)rd["ID"]), (string)rd["Code"], (string)rd["Description"], (double)rd["Factor"], (int)rd["Decimals"], (int)rd["Decimals"], (bool)rd["byWeight"], true);
                                // Fraction is stored as Single and truncated toward zero, for
                                // example 2.9 becomes 2.
                                unit.FirstFraction = (int)((float)rd["Fraction"]);
                                if ((bool)rd["ShowFractional"])
                                {
                                    unit.UnitShowType = HERO_UnitText.E_UnitShowType.unit_fraction;
                                    unit.EntireSymbol = (string)rd["Fraction_Symbol"];
                                }
                                else
                                {
                                    unit.UnitShowType = HERO_UnitText.E_UnitShowType.unit_integer;
                                    // Clamps the digit range so it covers at least 1 to 3 digits.
                                    unit.MinDigitsShown = Math.Min(unit.MinDigitsShown, 1);
                                    unit.MaxDigitsShown = Math.Max(unit.MaxDigitsShown, 3);
                                }
                                unitlist.Add(unit);
                            }
                            catch
                            { }
                        }
                        // The reader and connection are not disposed if an exception escapes
                        // before these Close calls.
                        rd.Close();
                    }
                    catch
                    { }
                    conn.Close();
                }
                return unitlist;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
