/*
 * Runs a client-side update cycle. It downloads an INI info file and reads the offered version,
 * download settings, password and notes from it. If the version is newer, it downloads the update
 * into a temporary folder, optionally unzips it, runs the setup, and can upload a read receipt.
 * Progress lives in one status field that moves only through ChangeStatus, which raises
 * UpdateStatusChanged. Most steps check that status, so the call order is CheckInfoFile, then
 * StartDownloadUpdate, then ExecuteUpgrade once the download completion handler has set
 * UpdateSetupReady. Failures are caught and turned into a false return and the Unknown status
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using System.Xml.Serialization;
using SelbeBex.Statics;

using SelbeBex;

namespace HERO_UpgradeUtilities
{
    public class UpgradeDownloader : UpgradeBaseClass
    {
        #region Fields

        /// <summary>
        /// Version installed on this side; CheckInfoFile compares it with the version read from the
        /// info file to choose UpToDate or UpdateAvailable.
        /// </summary>
        private FileVersion _CurrentFileVersion = new FileVersion();

        /// <summary>
        /// State of the update cycle; the public steps read it to decide whether they may run.
        /// </summary>
        private E_DownloadUpdateStatus _UpdateStatus = E_DownloadUpdateStatus.Unknown;
        /// <summary>
        /// Used only by UploadReadReceipt to send the receipt file.
        /// </summary>
        private WebFileManager _ReadReceiptWFM = new WebFileManager();
        #endregion
        #region Methods
        /// <summary>
        /// Stores the previous status before overwriting it, so handlers get both the old and the
        /// new value in one event argument.
        /// </summary>
        private void ChangeStatus(E_DownloadUpdateStatus pNewStatus)
        {
            try
            {
                DownloadUpdateStatusChangedEventArgs VW_Arg = new DownloadUpdateStatusChangedEventArgs();
                VW_Arg.PreviousStatus = _UpdateStatus;
                VW_Arg.CurrentStatus = pNewStatus;
                _UpdateStatus = pNewStatus;
                // OnUpdateStatusChanged swallows handler exceptions, so a failing subscriber
                // cannot abort the step that changed the status.
                OnUpdateStatusChanged(VW_Arg);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Resolves a file name against the temp folder and reports whether the result stays under
        /// it. A null or empty name counts as inside. Example: with temp "C:\Tmp" and name
        /// "..\x.exe", the full path is "C:\x.exe", which does not start with "C:\Tmp\", so the
        /// result is false.
        /// </summary>
        private bool IsInsideTempPath(string pFileName)
        {
            if (string.IsNullOrEmpty(pFileName))
            {
                return true;
            }
            string VW_TempPath = _TempPath ?? "";
            // The trailing separator makes the prefix test match whole folder names, so
            // "C:\Tmp2\a" is not treated as inside "C:\Tmp". An empty temp path resolves to the
            // current directory.
            string VW_BasePath = Path.GetFullPath(VW_TempPath == "" ? "." : VW_TempPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string VW_FullPath = Path.GetFullPath(Path.Combine(VW_TempPath, pFileName));
            return VW_FullPath.StartsWith(VW_BasePath, StringComparison.OrdinalIgnoreCase);
        }
        #region Public
        #region Reading
        public UpgradeDownloader()
        {
        }

        public E_DownloadUpdateStatus UpdateStatus
        {
            get { return _UpdateStatus; }
            // Unlike ChangeStatus, this setter raises no UpdateStatusChanged event.
            set
            {
                _UpdateStatus = value;

            }
        }

        public FileVersion CurrentFileVersion
        {
            get { return _CurrentFileVersion; }
            set { _CurrentFileVersion = value; }
        }

        public WebFileManager ReadReceiptWFM
        {
            get { return _ReadReceiptWFM; }
            set
            {
                // The reference check means assigning the instance already held does nothing.
                if (!object.ReferenceEquals(_ReadReceiptWFM, value))
                {
                    _ReadReceiptWFM = value;
                }
            }
        }

        #endregion


        #region Action
        /// <summary>
        /// Synchronously fetches the info file into the temp folder and sets InfoFileReady. On any
        /// exception it returns false with the status Unknown. With a direct link the full URI is
        /// used and the local name is built from the temp path; otherwise the web manager resolves
        /// the file name itself.
        /// </summary>
        public bool DownloadInfoFile()
        {
            bool VW_Result = false;
            try
            {
                ChangeStatus(E_DownloadUpdateStatus.GettingInfo);
                CreateTempPath();
                if (!_InfoUseDirectLink)
                {
                    _InfoWFM.DownloadFile(_InfoFileName, _TempPath);
                }
                else
                {
                    _InfoWFM.DownloadFile(new Uri(_InfoDirectLink), Path.Combine(_TempPath, _InfoFileName));
                }
                ChangeStatus(E_DownloadUpdateStatus.InfoFileReady);
                VW_Result = true;

            }
            catch
            {
                VW_Result = false;
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
            }
            return VW_Result;

        }
        /// <summary>
        /// Parses the info file's section into the update settings, handles the password prompt and
        /// sets UpToDate or UpdateAvailable. It downloads the info file first unless the status is
        /// already InfoFileReady. A malformed number makes int.Parse throw, which ends in Unknown
        /// and false.
        /// </summary>
        public bool CheckInfoFile()
        {
            bool VW_Result = false;
            try
            {
                VW_Result = true;
                string VW_CheckPassword = "";

                if (_UpdateStatus != E_DownloadUpdateStatus.InfoFileReady)
                {
                    VW_Result = DownloadInfoFile();
                }

                if (VW_Result)
                {
                    string VW_InfoFilePath = Path.Combine(_TempPath, _InfoFileName);
                    // Missing numeric keys default to "0", so an empty section gives version 0.0.0
                    // and all flags false.
                    _UpdateFileVersion = new FileVersion();
                    _UpdateFileVersion.MajorPart = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "Major", "0"));
                    _UpdateFileVersion.MinorPart = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "Minor", "0"));
                    _UpdateFileVersion.PrivatePart = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "Private", "0"));
                    _IsCrypted = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "IsCrypted", "0")) != 0;
                    _UpdateWFM.WebAddress = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "WebAddress", "");
                    _UpdateWFM.UserName = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "UserName", "");
                    _UpdateWFM.Password = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "Password", "");
                    _UpdateFileName = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "FileName", "");
                    _UpdateDirectLink = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "UpdateDirectLink", "");
                    _UpdateUseDirectLink = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "UpdateUseDirectLink", "0")) != 0;
                    _SetupFileName = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "SetupFileName", "");
                    _ReadReceiptRequired = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "ReadReceipt", "0")) != 0;
                    VW_CheckPassword = INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "UserPassword", "");

                    // Notes are stored as UpdateInformation_0 up to UpdateInformation_{count-1}. A
                    // count of 0 leaves the list empty.
                    int VW_UpdateInformationCount = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "UpdateInformationCount", "0"));
                    _UpdateInformation = new List<string>();
                    for (int VW_Loop = 0; VW_Loop < VW_UpdateInformationCount; VW_Loop++)
                    {
                        _UpdateInformation.Add(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "UpdateInformation_" + VW_Loop.ToString(), ""));
                    }

                    // When IsCrypted is set, the string settings and the notes are decrypted after
                    // reading. IsUpdateZipped and the numeric keys are always read as plain
                    // values.
                    if (_IsCrypted)
                    {
                        _UpdateWFM.WebAddress = StringCrypter.Decrypt(_UpdateWFM.WebAddress);
                        _UpdateWFM.UserName = StringCrypter.Decrypt(_UpdateWFM.UserName);
                        _UpdateWFM.Password = StringCrypter.Decrypt(_UpdateWFM.Password);
                        _UpdateFileName = StringCrypter.Decrypt(_UpdateFileName);
                        _UpdateDirectLink = StringCrypter.Decrypt(_UpdateDirectLink);
                        _SetupFileName = StringCrypter.Decrypt(_SetupFileName);
                        VW_CheckPassword = StringCrypter.Decrypt(VW_CheckPassword);
                        for (int VW_Loop = 0; VW_Loop < _UpdateInformation.Count; VW_Loop++)
                        {
                            _UpdateInformation[VW_Loop] = StringCrypter.Decrypt(_UpdateInformation[VW_Loop]);
                        }

                    }

                    _IsUpdateZipped = int.Parse(INIFile.ReadINIValue(VW_InfoFilePath, _SectionName, "IsUpdateZipped", "0")) != 0;

                    // A plain (not zipped) update is itself the setup program. Example: FileName
                    // "setup.exe" with no SetupFileName makes "setup.exe" both the download and
                    // the program run. A zipped update must name its setup file explicitly.
                    if (_SetupFileName == "" && !_IsUpdateZipped)
                    {
                        _SetupFileName = _UpdateFileName;
                    }

                    // Both names are later combined with the temp path to write, unzip and execute
                    // files, so a name that resolves outside that folder stops the check.
                    if (!IsInsideTempPath(_UpdateFileName) || !IsInsideTempPath(_SetupFileName))
                    {
                        throw new InvalidDataException("Update file name is outside the temporary folder.");
                    }

                    // A prompt is raised only when the info file sets a password and it differs
                    // from the stored one. If no handler sets Cancel, the file's password is
                    // adopted and persisted through Save.
                    if (!_UserPassword.Equals(VW_CheckPassword, StringComparison.Ordinal) && VW_CheckPassword != "")
                    {
                        DownloadUpdatePasswordRequiredEventArgs VW_Arg = new DownloadUpdatePasswordRequiredEventArgs();
                        VW_Arg.CheckPassword = VW_CheckPassword;
                        OnPasswordRequired(VW_Arg);
                        if (!VW_Arg.Cancel)
                        {
                            _UserPassword = VW_CheckPassword;
                            Save();

                        }
                    }
                    // Re-checked after the prompt, so a cancelled prompt leaves the passwords
                    // unequal and the method returns false with the status Unknown.
                    if (_UserPassword.Equals(VW_CheckPassword, StringComparison.Ordinal) || VW_CheckPassword == "")
                    {
                        if (_CurrentFileVersion >= _UpdateFileVersion)
                        {
                            ChangeStatus(E_DownloadUpdateStatus.UpToDate);
                        }
                        else
                        {
                            ChangeStatus(E_DownloadUpdateStatus.UpdateAvailable);
                        }
                    }
                    else
                    {
                        VW_Result = false;
                        ChangeStatus(E_DownloadUpdateStatus.Unknown);
                    }
                }
            }
            catch
            {
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
                VW_Result = false;

            }
            return VW_Result;

        }
        /// <summary>
        /// Starts the update download asynchronously, and only from UpdateAvailable. True means the
        /// download was started, not that it finished. Client_DownloadFileCompleted later moves the
        /// status on.
        /// </summary>
        public bool StartDownloadUpdate()
        {
            bool VW_Result = false;
            try
            {
                if (_UpdateStatus == E_DownloadUpdateStatus.UpdateAvailable)
                {
                    // The status is set before the download starts so the completion handler
                    // recognises this download when it arrives.
                    ChangeStatus(E_DownloadUpdateStatus.DownloadingUpdateFile);
                    // The folder is created before it is cleared, so clearing always has a
                    // directory to work on.
                    CreateTempPath();
                    ClearTempFolder(true);
                    ReadReceipt.DownloadUtcDatetime = DateTimeOffset.Now.ToLocalTime();
                    if (!_UpdateUseDirectLink)
                    {
                        _UpdateWFM.DownloadFileAsync(_UpdateFileName, _TempPath);
                    }
                    else
                    {
                        _UpdateWFM.DownloadFileAsync(new Uri(_UpdateDirectLink), Path.Combine(_TempPath, _UpdateFileName));
                    }
                    VW_Result = true;
                }
            }
            catch
            {
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
                VW_Result = false;
            }
            return VW_Result;
        }
        /// <summary>
        /// Only two states react. During a download the web client's async transfer is cancelled,
        /// and the completion handler then reverts to UpdateAvailable. A ready setup is dropped to
        /// Unknown. Exceptions are swallowed.
        /// </summary>
        public void Abort()
        {
            try
            {
                switch (_UpdateStatus)
                {
                    case E_DownloadUpdateStatus.Unknown:
                        break;
                    case E_DownloadUpdateStatus.GettingInfo:
                        break;
                    case E_DownloadUpdateStatus.InfoFileReady:
                        break;
                    case E_DownloadUpdateStatus.UpdateAvailable:
                        break;
                    case E_DownloadUpdateStatus.DownloadingUpdateFile:

                        _UpdateWFM.Client.CancelAsync();
                        break;
                    case E_DownloadUpdateStatus.DownloadUpdateFileComplete:
                        break;
                    case E_DownloadUpdateStatus.UpdateSetupReady:
                        ChangeStatus(E_DownloadUpdateStatus.Unknown);
                        break;
                    case E_DownloadUpdateStatus.InstallingUpdate:
                        break;
                    case E_DownloadUpdateStatus.UpToDate:
                        break;
                }
            }
            catch
            {
            }
        }
        public bool ExecuteUpgrade()
        {
            return ExecuteUpgrade("");
        }

        /// <summary>
        /// Runs the setup in process and blocks until it exits. Only exit code 0 counts as success
        /// and sets UpToDate. From any state other than UpdateSetupReady the setup does not run.
        /// </summary>
        public bool ExecuteUpgrade(string pUpdateCommandLine)
        {
            bool VW_Result = false;
            try
            {
                if (_UpdateStatus == E_DownloadUpdateStatus.UpdateSetupReady)
                {
                    ChangeStatus(E_DownloadUpdateStatus.InstallingUpdate);

                    Process VW_Process = new Process();
                    VW_Process.StartInfo = new ProcessStartInfo(Path.Combine(_TempPath, _SetupFileName));
                    VW_Process.StartInfo.UseShellExecute = false;
                    VW_Process.StartInfo.Arguments = pUpdateCommandLine;
                    VW_Result = VW_Process.Start();
                    if (VW_Result)
                    {
                        VW_Process.WaitForExit();
                        VW_Result = VW_Process.ExitCode == 0;
                        ReadReceipt.InstallationUtcDateTime = DateTimeOffset.Now.ToLocalTime();
                    }
                    if (VW_Result)
                    {
                        ChangeStatus(E_DownloadUpdateStatus.UpToDate);
                    }
                    else
                    {
                        ChangeStatus(E_DownloadUpdateStatus.Unknown);
                    }
                }

                // Runs whenever the status is UpToDate at this point, including when it was
                // already UpToDate before the call. If a receipt is required, the result is forced
                // to true and the status moves to UploadingReadReceipt for the caller to act on.
                if (_UpdateStatus == E_DownloadUpdateStatus.UpToDate && _ReadReceiptRequired)
                {
                    VW_Result = true;
                    ChangeStatus(E_DownloadUpdateStatus.UploadingReadReceipt);
                }
            }
            catch
            {
                VW_Result = false;
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
            }
            return VW_Result;
        }

        public bool ExecuteUpgrade(bool pCloseProcess)
        {
            return ExecuteUpgrade("", pCloseProcess);
        }

        public bool ExecuteUpgrade(string pUpdateCommandLine, bool pCloseProcess)
        {
            // The overload chain supplies the default waits: 1000 before starting and 5000 for the
            // closing time-out, passed to the launcher.
            return ExecuteUpgrade(pUpdateCommandLine, pCloseProcess, 1000, 5000);
        }
        public bool ExecuteUpgrade(bool pCloseProcess, int pStartWaitingTime, int pWaitingProcessClosedTimeOut)
        {
            return ExecuteUpgrade("", pCloseProcess, pStartWaitingTime, pWaitingProcessClosedTimeOut);
        }
        public bool ExecuteUpgrade(string pUpdateCommandLine, bool pCloseProcess, int pStartWaitingTime, int pWaitingProcessClosedTimeOut)
        {
            return ExecuteUpgrade(pUpdateCommandLine, "", pCloseProcess, pStartWaitingTime, pWaitingProcessClosedTimeOut);

        }

        /// <summary>
        /// With pCloseProcess, the setup is not run here. The launcher executable is copied into
        /// the temp folder and started with arguments describing this process. The status becomes
        /// ProcessClosingRequired so the caller can exit while the launcher waits, runs the setup
        /// and restarts the sender. Without pCloseProcess it falls back to the in-process
        /// ExecuteUpgrade.
        /// </summary>
        public bool ExecuteUpgrade(string pUpdateCommandLine, string pSenderCommandLine, bool pCloseProcess, int pStartWaitingTime, int pWaitingProcessClosedTimeOut)
        {
            bool VW_Result = false;
            try
            {
                if (pCloseProcess)
                {

                    if (_UpdateStatus == E_DownloadUpdateStatus.UpdateSetupReady)
                    {
                        ChangeStatus(E_DownloadUpdateStatus.InstallingUpdate);
                        Process VW_ThisProcess = Process.GetCurrentProcess();
                        //Copie de l'application de mise à jour
                        FileInfo VW_FileInfo = new FileInfo("HERO_UpgradeLauncher.exe");
                        // Overwrite is allowed, so a launcher copy left by an earlier run is
                        // replaced.
                        File.Copy(Path.Combine(VW_FileInfo.DirectoryName, VW_FileInfo.Name), Path.Combine(_TempPath, VW_FileInfo.Name), true);

                        string VW_Arguments = "";
                        // With the defaults this yields: WaitingTime:1000 WaitingProcess:"name"
                        // WaitingTimeOut:5000 UpgradeFile:"temp\setup" UpgradeArguments:""
                        // SenderFile:"path" SenderArguments:"". Each value is wrapped in quotes
                        // and is not escaped further.
                        VW_Arguments += "WaitingTime:" + pStartWaitingTime.ToString();
                        VW_Arguments += " ";
                        VW_Arguments += "WaitingProcess:\"" + VW_ThisProcess.ProcessName + "\"";
                        VW_Arguments += " ";
                        VW_Arguments += "WaitingTimeOut:" + pWaitingProcessClosedTimeOut.ToString();
                        VW_Arguments += " ";
                        VW_Arguments += "UpgradeFile:\"" + Path.Combine(_TempPath, _SetupFileName) + "\"";
                        VW_Arguments += " ";
                        VW_Arguments += "UpgradeArguments:\"" + pUpdateCommandLine + "\"";
                        VW_Arguments += " ";
                        string VW_SenderFilePath = VW_ThisProcess.MainModule.FileName;
                        // Removes ".vshost" from the module path so the launcher is told the plain
                        // executable name.
                        VW_SenderFilePath = VW_SenderFilePath.Replace(".vshost", "");
                        VW_Arguments += "SenderFile:\"" + VW_SenderFilePath + "\"";
                        VW_Arguments += " ";
                        VW_Arguments += "SenderArguments:\"" + pSenderCommandLine + "\"";

                        Process VW_Process = new Process();
                        VW_Process.StartInfo = new ProcessStartInfo(Path.Combine(_TempPath, VW_FileInfo.Name));
                        VW_Process.StartInfo.UseShellExecute = false;
                        VW_Process.StartInfo.Arguments = VW_Arguments;
                        VW_Result = VW_Process.Start();
                        // The status is set after Start whether or not Start returned true; the
                        // result reports the start outcome.
                        ChangeStatus(E_DownloadUpdateStatus.ProcessClosingRequired);

                    }

                }
                else
                {
                    if (pUpdateCommandLine != "")
                    {
                        VW_Result = ExecuteUpgrade(pUpdateCommandLine);
                    }
                    else
                    {
                        VW_Result = ExecuteUpgrade();

                    }
                }
            }
            catch
            {
                VW_Result = false;
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
            }
            return VW_Result;

        }

        /// <summary>
        /// Writes a receipt file into the temp folder and uploads it through ReadReceiptWFM, only
        /// when the info file asked for one. Success leaves the status unchanged. Only an exception
        /// sets Unknown.
        /// </summary>
        public bool UploadReadReceipt()
        {
            bool VW_Result = false;
            try
            {
                if (_ReadReceiptRequired)
                {

                    if(_ReadReceipt.CreateTempReceipt(_TempPath))
                    {
                        _ReadReceiptWFM.UploadFile(Path.Combine(_TempPath, _ReadReceipt.ReceiptFileName));
                        VW_Result = true;
                    }
                }
            }
            catch (Exception)
            {
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
                VW_Result = false;
            }
            return VW_Result;
        }
        #endregion


        #endregion
        #region Evenement
        public event DownloadUpdateStatusChangedEventHandler UpdateStatusChanged;
        /// <summary>
        /// Exceptions thrown by subscribers are discarded here.
        /// </summary>
        protected virtual void OnUpdateStatusChanged(DownloadUpdateStatusChangedEventArgs e)
        {
            try
            {
                if (UpdateStatusChanged != null)
                {
                    UpdateStatusChanged(this, e);
                }
            }
            catch
            {
               
            }
        }
        public event DownloadUpdatePasswordRequiredEventHandler PasswordRequired;
        /// <summary>
        /// Not guarded, so an exception from a handler reaches CheckInfoFile's catch and ends the
        /// check as Unknown.
        /// </summary>
        protected virtual void OnPasswordRequired(DownloadUpdatePasswordRequiredEventArgs e)
        {
            if (PasswordRequired != null)
            {
                PasswordRequired(this, e);
            }
        }
        /// <summary>
        /// Completions that arrive in any state other than DownloadingUpdateFile are ignored here
        /// after the base handling. A successful download steps through DownloadUpdateFileComplete
        /// and, if zipped, UnzippingUpdateFile before reaching UpdateSetupReady. A cancelled or
        /// failed download returns to UpdateAvailable so StartDownloadUpdate can be called again.
        /// </summary>
        protected override void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                base.Client_DownloadFileCompleted(sender, e);
                if (_UpdateStatus == E_DownloadUpdateStatus.DownloadingUpdateFile)
                {
                    if (!e.Cancelled && e.Error == null)
                    {
                        ChangeStatus(E_DownloadUpdateStatus.DownloadUpdateFileComplete);
                        if (_IsUpdateZipped)
                        {
                            ChangeStatus(E_DownloadUpdateStatus.UnzippingUpdateFile);
                            // The archive is extracted into the temp folder itself, where
                            // ExecuteUpgrade expects to find SetupFileName.
                            ZipFileCompression.DecompressZipFile(Path.Combine(_TempPath, _UpdateFileName), _TempPath);
                        }
                        ChangeStatus(E_DownloadUpdateStatus.UpdateSetupReady);
                    }
                    else
                    {
                        ChangeStatus(E_DownloadUpdateStatus.UpdateAvailable);
                    }
                }
            }
            catch
            {
                ChangeStatus(E_DownloadUpdateStatus.Unknown);
            }

        }

        #endregion
        #region Except
        /// <summary>
        /// The base copy runs first, so the setup-file and temp-path values checked below are the
        /// ones just taken over. UpdateSetupReady is carried over only if the setup file actually
        /// exists. Every other state, and a missing file, becomes Unknown, and both outcomes raise
        /// the status event.
        /// </summary>
        protected override void DoCloneInfoFrom(object pClone)
        {
            try
            {
                bool VW_Result = false;
                base.DoCloneInfoFrom(pClone);
                if (pClone is UpgradeDownloader)
                {
                    UpgradeDownloader VW_Clone = (UpgradeDownloader)pClone;
                    _CurrentFileVersion = VW_Clone._CurrentFileVersion;
                    if (VW_Clone._UpdateStatus == E_DownloadUpdateStatus.UpdateSetupReady)
                    {
                        if (_SetupFileName != "")
                        {
                            try
                            {
                                if (File.Exists(Path.Combine(_TempPath, _SetupFileName)))
                                {
                                    VW_Result = true;
                                }
                            }
                            catch
                            {
                                VW_Result = false;
                            }
                        }
                        if (VW_Result)
                        {
                            ChangeStatus(E_DownloadUpdateStatus.UpdateSetupReady);
                        }
                        else
                        {
                            ChangeStatus(E_DownloadUpdateStatus.Unknown);
                        }
                    }
                    else
                    {
                        ChangeStatus(E_DownloadUpdateStatus.Unknown); 
                    }
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }

        }

        /// <summary>
        /// Resets the current version and sets the status directly, without raising
        /// UpdateStatusChanged.
        /// </summary>
        protected override void SetDefaultData()
        {
            try
            {
                base.SetDefaultData();
                _CurrentFileVersion = new FileVersion();
                _UpdateStatus = E_DownloadUpdateStatus.Unknown;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion 
        #endregion

    }
}
