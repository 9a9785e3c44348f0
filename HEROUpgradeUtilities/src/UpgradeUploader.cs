/*
 * Uploads an update package and a matching information file to a server in stages and reports each
 * stage through UpdateStatusChanged. StartUploadUpdate may zip the setup file and starts an
 * asynchronous upload through _UpdateWFM. The result arrives in the Client_UploadFileCompleted
 * override, which moves the status forward and, for a complete upload, chains CreateInfoFile,
 * UploadInfoFile and the UploadCompleteUpdateSuccessful event. _UpdateStatus is the shared state
 * that each step checks before it acts. After a successful info upload a snapshot is kept in
 * LastUploadInfo, so that upload's web files can be deleted later.
 */
using System;
using System.IO;
using System.Net;
using SelbeBex.Statics;
namespace HERO_UpgradeUtilities
{
    #region UpgradeUploader Class
    public class UpgradeUploader : UpgradeBaseClass
	{
		#region "Private Attributes"
		/// <summary>
		/// Each step checks this value before acting, so it must only move through ChangeStatus or
		/// the setter.
		/// </summary>
		private E_UploadUpdateStatus _UpdateStatus = E_UploadUpdateStatus.Unknown;
		/// <summary>
		/// Holds a snapshot of the last successful upload. It is used to delete that upload's
		/// server files.
		/// </summary>
		private UpgradeUploader _LastUploadInfo = null;
		private bool _DeleteLastUploadFileBeforeNewUpload = true;
		/// <summary>
		/// Set by StartUploadCompleteUpdate. It tells the completion handler to go on and create
		/// and upload the info file.
		/// </summary>
		private bool _CompleteUploadInProgress = false;
		#endregion
		#region "Constructor"
		public UpgradeUploader()
			: base()
		{
			try
			{
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion
		#region "Private functions"
		/// <summary>
		/// Stores the new status before raising the event, so a handler that reads UpdateStatus
		/// already sees pNewStatus.
		/// </summary>
		private void ChangeStatus(E_UploadUpdateStatus pNewStatus)
		{
			try
			{
				UploadUpdateStatusChangedEventArgs eEvent = new UploadUpdateStatusChangedEventArgs();
				eEvent.PreviousStatus = _UpdateStatus;
				eEvent.CurrentStatus = pNewStatus;
				_UpdateStatus = pNewStatus;
				OnUpdateStatusChanged(eEvent);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Flags go into the info file as "1" or "0", for example IsCrypted=1 when _IsCrypted is
		/// true.
		/// </summary>
		private string BoolToString(bool pValue)
		{
			try
			{
				return pValue ? "1" : "0";
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Takes a copy of the current upload data, so a later upload can still delete this one's
		/// files on the server.
		/// </summary>
		private void CloneMeOnLastUpdate()
		{
			try
			{
				_LastUploadInfo = new UpgradeUploader();
				_LastUploadInfo.CloneInfoFrom(this);
				// Clearing the snapshot's own LastUploadInfo means it holds no older snapshot, so
				// only one previous upload is remembered.
				_LastUploadInfo.LastUploadInfo = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion

        #region "Public Property"
        public bool DeleteLastUploadFileBeforeNewUpload
        {
            get
            {
                return _DeleteLastUploadFileBeforeNewUpload;
            }
            set
            {
                _DeleteLastUploadFileBeforeNewUpload = value;
            }
        }

        public UpgradeUploader LastUploadInfo
        {
            get
            {
                return _LastUploadInfo;
            }
            set
            {
                _LastUploadInfo = value;
            }
        }

        public E_UploadUpdateStatus UpdateStatus
        {
            get
            {
                return _UpdateStatus;
            }
            set
            {
                _UpdateStatus = value;
            }
        }
		#endregion

		#region "Public Functions"
		/// <summary>
		/// The version is stored first because CreateInfoFile writes its Major, Minor and Private
		/// parts. Any failure resets the status to Unknown.
		/// </summary>
		public bool StartUploadUpdate(string pFullFilePath, FileVersion pFileVersion)
		{
			bool myResult = false;
			try
			{
				this._UpdateFileVersion = pFileVersion;
				myResult = this.StartUploadUpdate(pFullFilePath);
			}
			catch
			{
				this.ChangeStatus(E_UploadUpdateStatus.Unknown);
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// Returns true once the asynchronous upload has been started, not when it ends. The end
		/// result comes in Client_UploadFileCompleted. If the file is missing, the status becomes
		/// Unknown and the method returns false.
		/// </summary>
		public bool StartUploadUpdate(string pFullFilePath)
		{
			bool myResult = false;
			try
			{
				FileInfo _oFileInformation = new FileInfo(pFullFilePath);
				if (_oFileInformation.Exists == true)
				{
					// A .zip file is sent as it is and marks the update as zipped. Any other file
					// becomes the setup file name, and it is compressed first only when
					// _IsUpdateZipped was already true.
					if (_oFileInformation.Extension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
					{
						this._IsUpdateZipped = true;
					}
					else
					{
						this._SetupFileName = _oFileInformation.Name;
						if (this._IsUpdateZipped == true)
						{
							this.CreateTempPath();
							this.ChangeStatus(E_UploadUpdateStatus.ZippingUpdateFile);
							// For example, Setup.exe becomes Setup.zip inside _TempPath, and that
							// zip is uploaded instead of the original file.
							String _ZipFileName = System.IO.Path.Combine(this._TempPath, _oFileInformation.Name.Replace(_oFileInformation.Extension, "") + ".zip");
							ZipFileCompression.CompressFiles(_ZipFileName, new string[] { pFullFilePath });
							pFullFilePath = _ZipFileName;
						}
					}
					this.ChangeStatus(E_UploadUpdateStatus.UploadingUpdateFile);
					// The file is read again because pFullFilePath may now point to the zip. Its
					// name is stored as _UpdateFileName, which is later written as FileName and
					// used by DeleteUpdateFileOnWeb.
					_oFileInformation = new FileInfo(pFullFilePath);
					this._UpdateFileName = _oFileInformation.Name;
					_UpdateWFM.UploadFileAsync(pFullFilePath);
					myResult = true;
				}
				else
				{
					this.ChangeStatus(E_UploadUpdateStatus.Unknown);
				}
			}
			catch
			{
				this.ChangeStatus(E_UploadUpdateStatus.Unknown);
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// Acts only when the status is UploadUpdateFileComplete. In any other state it returns
		/// false and leaves the status unchanged. The file is written in _TempPath under
		/// _InfoFileName, section _SectionName.
		/// </summary>
		public bool CreateInfoFile()
		{
			bool myResult = false;
			try
			{
				if (this._UpdateStatus == E_UploadUpdateStatus.UploadUpdateFileComplete)
				{
					this.ChangeStatus(E_UploadUpdateStatus.CreatingInfoFile);
					this.CreateTempPath();
					string myFullFileName = System.IO.Path.Combine(this._TempPath, this._InfoFileName);
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "Major", this._UpdateFileVersion.MajorPart.ToString());
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "Minor", this._UpdateFileVersion.MinorPart.ToString());
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "Private", this._UpdateFileVersion.PrivatePart.ToString());
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "IsCrypted", this.BoolToString(this._IsCrypted));
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "UpdateUseDirectLink", this.BoolToString(this._UpdateUseDirectLink));
					// The count lets a reader loop over the keys UpdateInformation_0 up to
					// UpdateInformation_(count-1), which are written below.
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "UpdateInformationCount", this.UpdateInformation.Count.ToString());
					INIFile.WriteINIValue( myFullFileName, this._SectionName, "ReadReceipt", this.BoolToString(this._ReadReceiptRequired));
					// Version numbers and flags are always written in plain form. When _IsCrypted
					// is set, the access data, file names and information lines are passed through
					// StringCrypter.Crypt instead.
					if (this._IsCrypted == false)
					{
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "WebAddress", this._UpdateWFM.WebAddress);
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "UserName", this._UpdateWFM.UserName);
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "Password", this._UpdateWFM.Password);
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "FileName", this._UpdateFileName);
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "UpdateDirectLink", this._UpdateDirectLink);
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "SetupFileName", this._SetupFileName);
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "UserPassword", this._UserPassword);
						for (int I = 0; I < this.UpdateInformation.Count; I++)
						{
							INIFile.WriteINIValue(myFullFileName, this._SectionName, "UpdateInformation_" + I.ToString(), this.UpdateInformation[I]);
						}
					}
					else
					{
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "WebAddress", StringCrypter.Crypt(this._UpdateWFM.WebAddress));
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "UserName", StringCrypter.Crypt(this._UpdateWFM.UserName));
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "Password", StringCrypter.Crypt(this._UpdateWFM.Password));
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "FileName", StringCrypter.Crypt(this._UpdateFileName));
						INIFile.WriteINIValue( myFullFileName, this._SectionName, "UpdateDirectLink", StringCrypter.Crypt(this._UpdateDirectLink));
						INIFile.WriteINIValue(myFullFileName, this._SectionName, "SetupFileName", StringCrypter.Crypt(this._SetupFileName));
						INIFile.WriteINIValue(myFullFileName, this._SectionName, "UserPassword", StringCrypter.Crypt(this._UserPassword));
						for (int I = 0; I < this.UpdateInformation.Count; I++)
						{
							INIFile.WriteINIValue(myFullFileName, this._SectionName, "UpdateInformation_" + I.ToString(), StringCrypter.Crypt(this.UpdateInformation[I]));
						}
					}
					// IsUpdateZipped is written after both branches, so it is in plain form either
					// way.
					INIFile.WriteINIValue(myFullFileName, this._SectionName, "IsUpdateZipped", this.BoolToString(this._IsUpdateZipped));
					this.ChangeStatus(E_UploadUpdateStatus.InfoFileCreated);
					myResult = true;
				}
			}
			catch
			{
				this.ChangeStatus(E_UploadUpdateStatus.Unknown);
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// If the upload has just finished, the info file is created first. If CreateInfoFile
		/// already ran, the status is InfoFileCreated and the method goes straight to the upload.
		/// </summary>
		public bool UploadInfoFile()
		{
			bool myResult = false;
			try
			{
				if (this._UpdateStatus == E_UploadUpdateStatus.UploadUpdateFileComplete)
				{
					myResult =  this.CreateInfoFile();
				}
				else
				{
					myResult = true;
				}
				if (myResult == true && this._UpdateStatus == E_UploadUpdateStatus.InfoFileCreated)
				{
					myResult = false;
					this.ChangeStatus(E_UploadUpdateStatus.UploadingInfoFile);
					// UploadComplete is set as soon as this call returns, and only then is the
					// snapshot taken.
					this._InfoWFM.UploadFile(Path.Combine(this._TempPath, this._InfoFileName));
					this.ChangeStatus(E_UploadUpdateStatus.UploadComplete);
					this.CloneMeOnLastUpdate();
					myResult = true;
				}
			}
			catch
			{
				this.ChangeStatus(E_UploadUpdateStatus.Unknown);
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// Only the UploadingUpdateFile state has an action. A cancelled completion that reaches
		/// Client_UploadFileCompleted sets the status to Unknown. All other states are left as they
		/// are.
		/// </summary>
		public void Abort()
		{
			try
			{
				switch (this._UpdateStatus)
				{
					case E_UploadUpdateStatus.Unknown:
					{
						break;
					}
					case E_UploadUpdateStatus.ZippingUpdateFile:
					{
						break;
					}
					case E_UploadUpdateStatus.UploadingUpdateFile:
					{
						this._UpdateWFM.Client.CancelAsync();
						break;
					}
					case E_UploadUpdateStatus.UploadUpdateFileComplete:
					{
						break;
					}
					case E_UploadUpdateStatus.CreatingInfoFile:
					{
						break;
					}
					case E_UploadUpdateStatus.InfoFileCreated:
					{
						break;
					}
					case E_UploadUpdateStatus.UploadingInfoFile:
					{
						break;
					}
					case E_UploadUpdateStatus.UploadComplete:
					{
						break;
					}
				}
			}
			catch
			{
				// just catch to be sure it not get crash
			}
		}
		/// <summary>
		/// Returns true only when the FTP reply is FileActionOK. An empty _InfoFileName returns
		/// false without contacting the server, and any exception also returns false.
		/// </summary>
		public bool DeleteInfoFileOnWeb()
		{
			bool myResult = false;
			try
			{
				if (this._InfoFileName != "")
				{
					FtpWebResponse _wr;
					_wr = this._InfoWFM.RemoveFile(this._InfoFileName);
					myResult = _wr.StatusCode == FtpStatusCode.FileActionOK;
				}
			}
			catch
			{
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// Same rules as DeleteInfoFileOnWeb, applied to the uploaded update file through
		/// _UpdateWFM.
		/// </summary>
		public bool DeleteUpdateFileOnWeb()
		{
			bool myResult = false;
			try
			{
				if (this._UpdateFileName != "")
				{
					FtpWebResponse _wr;
					_wr = this._UpdateWFM.RemoveFile(this._UpdateFileName);
					myResult = _wr.StatusCode == FtpStatusCode.FileActionOK;
				}
			}
			catch
			{
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// The update file is deleted before the info file. Both results are ignored.
		/// </summary>
		public void DeleteWebFiles()
		{
			try
			{
				this.DeleteUpdateFileOnWeb();
				this.DeleteInfoFileOnWeb();
			}
			catch
			{
				// just catch to be sure it not get crash
			}
		}
		/// <summary>
		/// Returns false when no earlier upload was recorded.
		/// </summary>
		public bool DeleteLastUploadUpdateFileOnWeb()
		{
			try
			{
				if (this._LastUploadInfo != null)
				{
					return this._LastUploadInfo.DeleteUpdateFileOnWeb();
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}
		public bool DeleteLastUploadInfoFileOnWeb()
		{
			try
			{
				if (this._LastUploadInfo != null)
				{
					return this._LastUploadInfo.DeleteInfoFileOnWeb();
				}
				else
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Does nothing when no earlier upload was recorded.
		/// </summary>
		public void DeleteLastUploadWebFiles()
		{
			try
			{
				if (this._LastUploadInfo != null)
				{
					this._LastUploadInfo.DeleteWebFiles();
				}
			}
			catch
			{
				// just catch to be sure it not get crash
			}
		}
		/// <summary>
		/// Unlike the matching StartUploadUpdate overload, a failure here does not reset the
		/// status.
		/// </summary>
		public bool StartUploadCompleteUpdate(string pFullFilePath, FileVersion pFileVersion)
		{
			bool myResult = false;
			try
			{
				this._UpdateFileVersion = pFileVersion;
				myResult = this.StartUploadCompleteUpdate(pFullFilePath);
			}
			catch
			{
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// With the flag at its default of true, the server files of the previous upload are
		/// deleted before the new upload starts. The flag then makes the completion handler finish
		/// the info file steps on its own.
		/// </summary>
		public bool StartUploadCompleteUpdate(string pFullFilePath)
		{
			bool myResult = false;
			try
			{
                if (this._DeleteLastUploadFileBeforeNewUpload == true )
                {
                    if ( this._LastUploadInfo!= null)
                    {
                        this._LastUploadInfo.DeleteWebFiles();
                    }
                }
				this._CompleteUploadInProgress = true;
				myResult = this.StartUploadUpdate(pFullFilePath);
			}
			catch 
			{
				myResult = false;
			}
			return myResult;
		}
		/// <summary>
		/// Copies this uploader's data into a new UpgradeDownloader and saves it to pFullXmlPath.
		/// It returns false if cloning fails.
		/// </summary>
		public bool ExportXmlFileForDownloader(string pFullXmlPath)
		{
			bool myResult = false;
			try
			{
				UpgradeDownloader _oUpgradeDownloader = new UpgradeDownloader();
				_oUpgradeDownloader.XmlFullFileName = pFullXmlPath;
				if (_oUpgradeDownloader.CloneInfoFrom(this) == true)
				{
					myResult =  _oUpgradeDownloader.Save();
				}
			}
			catch
			{
				myResult = false;
			}
			return myResult;
		}
		#endregion

		#region "Events"
        /// <summary>
        /// Raised only after the update file, the info file creation and the info file upload have
        /// all succeeded in the completion handler.
        /// </summary>
        public event EventHandler UploadCompleteUpdateSuccessful;
        protected virtual void OnUploadCompleteUpdateSuccessful()
        {
            try
            {
                if ( UploadCompleteUpdateSuccessful != null)
                {
                    UploadCompleteUpdateSuccessful(this, EventArgs.Empty);
                }
            }
            catch
            {
                // just catch to be sure it not get crash
            }
        }

        public event UploadUpdateStatusChangedEventHandler UpdateStatusChanged;
        /// <summary>
        /// Exceptions thrown by handlers are swallowed, so a faulty listener cannot stop an upload
        /// step.
        /// </summary>
        protected virtual void OnUpdateStatusChanged(UploadUpdateStatusChangedEventArgs e)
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
                // just catch to be sure it not get crash
            }
        }
		#endregion

		#region "Overridings"
		/// <summary>
		/// The base handler runs first. Only a completion that arrives while the status is
		/// UploadingUpdateFile is acted on, and completions in any other state are ignored.
		/// </summary>
		protected override void Client_UploadFileCompleted(object sender, UploadFileCompletedEventArgs e)
		{
			try
			{
				base.Client_UploadFileCompleted(sender, e);
				if (this._UpdateStatus == E_UploadUpdateStatus.UploadingUpdateFile)
				{
					if (e.Cancelled == false && e.Error == null)
					{
						this.ChangeStatus(E_UploadUpdateStatus.UploadUpdateFileComplete);
						if (this._CompleteUploadInProgress == true)
						{
							// The steps run in a fixed order. Each one runs only if the previous
							// one returned true, and the success event fires only at the end.
							if (this.CreateInfoFile() == true)
							{
								if (this.UploadInfoFile() == true)
								{
                                    this.OnUploadCompleteUpdateSuccessful();
								}
							}
						}
					}
					else
					{
						this.ChangeStatus(E_UploadUpdateStatus.Unknown);
					}
				}
			}
			catch
			{
				this.ChangeStatus(E_UploadUpdateStatus.Unknown);
			}
		}

		/// <summary>
		/// The cast throws if pClone is not an UpgradeUploader, and the exception is rethrown. The
		/// status is copied through ChangeStatus, so this instance raises UpdateStatusChanged.
		/// </summary>
		protected override void DoCloneInfoFrom(object pClone)
		{
			try
			{
                base.DoCloneInfoFrom(pClone);
                UpgradeUploader _pClone = (UpgradeUploader)pClone;
                this._LastUploadInfo = _pClone._LastUploadInfo;
                this._DeleteLastUploadFileBeforeNewUpload = _pClone._DeleteLastUploadFileBeforeNewUpload;
                this.ChangeStatus(_pClone._UpdateStatus);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Resets the status, turns deletion of the previous upload back on and forgets the last
		/// snapshot.
		/// </summary>
		protected override void SetDefaultData()
		{
			try
			{
				base.SetDefaultData();
                this._UpdateStatus = E_UploadUpdateStatus.Unknown;
                this._DeleteLastUploadFileBeforeNewUpload = true;
                this._LastUploadInfo = null;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		#endregion
	}
    #endregion
}
