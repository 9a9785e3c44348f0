/*
 * Declares the state, mode, reply and request enums, the event argument classes and the delegates
 * used by the update downloader and uploader to report progress and ask the application for
 * decisions. Several enums give a second name to an existing member, and those names share the
 * same underlying value. The event argument classes expose public fields or settable properties,
 * so a handler can write an answer back into the object it receives.
 */
using System;
using SelbeBex.Statics;
using System.Windows.Forms;
namespace HERO_UpgradeUtilities
{
	#region Enums

	/// <summary>
	/// The aliases after ProcessClosingRequired take the value of the member they name, so None
	/// equals Unknown and UpdateSuccessful equals UpToDate. A switch cannot list both names of one
	/// value, because C# rejects duplicate case labels.
	/// </summary>
	public enum E_DownloadUpdateStatus
	{
		Unknown,
		GettingInfo,
		InfoFileReady,
		UpdateAvailable,
		DownloadingUpdateFile,
		DownloadUpdateFileComplete,
		UnzippingUpdateFile,
		UpdateSetupReady,
		InstallingUpdate,
		UpToDate,
		UploadingReadReceipt,
		ProcessClosingRequired,
		None = Unknown, CheckForUpdate = GettingInfo, Checked = InfoFileReady, AvailableDownloading = DownloadingUpdateFile,
		AvailableAlreadyDownloaded = DownloadUpdateFileComplete, PreviouslyDownloadedUnzipping = UnzippingUpdateFile,
		UpdateDownloaded = UpdateSetupReady, Installing = InstallingUpdate, UpdateSuccessful = UpToDate, InstallPreviouslyDownloaded = ProcessClosingRequired
	}

	

	/// <summary>
	/// The values are explicit, so they stay stable if stored as numbers. AutomaticallyClose is the
	/// same value as Automatic (2).
	/// </summary>
	public enum E_DownloadingUpdateMode
	{
		AskBeforeDownload = 0,
		AskBeforeInstall = 1,
		Automatic = 2,
		AutomaticallyClose = Automatic
	}

	public enum E_UploadUpdateStatus
	{
		Unknown,
		ZippingUpdateFile,
		UploadingUpdateFile,
		UploadUpdateFileComplete,
		CreatingInfoFile,
		InfoFileCreated,
		UploadingInfoFile,
		UploadComplete
	}

	/// <summary>
	/// Undo is 0, so it is also the default of a new field of this type. Yes is only another name
	/// for Ok.
	/// </summary>
	public enum E_UpdateRequestReply
	{
		Undo,
		Ok,
		RemindMeLater,
		RemindMeTomorrow,
		Yes = Ok
	}

	public enum E_CheckForUpdateMode
	{
		Manual,
		StartUp,
		Scheduled
	}

	/// <summary>
	/// Unknown is 2, not 0, so default(E_UpdateDownloadManagerRequest) is DownloadUpdateRequest.
	/// AlreadyDownloaded is 0 and PreviouslyDownloaded is 1.
	/// </summary>
	public enum E_UpdateDownloadManagerRequest
	{
		DownloadUpdateRequest,
		InstallUpdateRequest,
		Unknown,
		AvailableVersion,
		AlreadyDownloaded = DownloadUpdateRequest, PreviouslyDownloaded = InstallUpdateRequest
	}
	#endregion

	#region "Event args"
	public class DownloadUpdateStatusChangedEventArgs :EventArgs
	{
		#region "Private Variables"
		private HERO_UpgradeUtilities.E_DownloadUpdateStatus _PreviousStatus = E_DownloadUpdateStatus.Unknown;
		private HERO_UpgradeUtilities.E_DownloadUpdateStatus _CurrentStatus = E_DownloadUpdateStatus.Unknown;
		#endregion

		#region "Public Attributes"
		public HERO_UpgradeUtilities.E_DownloadUpdateStatus PreviousStatus
		{
			get
			{
				return this._PreviousStatus;
			}
            set
            {
                this._PreviousStatus = value;
            }
		}
        public HERO_UpgradeUtilities.E_DownloadUpdateStatus CurrentStatus
		{
			get
			{
				return this._CurrentStatus;
			}
            set
            {
                this._CurrentStatus = value;
            }
		}
		/// <summary>
		/// A handler can set this field to pass the user's answer back to whoever raised the event.
		/// It stays DialogResult.None when nobody answers.
		/// </summary>
		public System.Windows.Forms.DialogResult UpdateRequestAnswer = DialogResult.None;
		#endregion

		#region "Constructor"
		public DownloadUpdateStatusChangedEventArgs (HERO_UpgradeUtilities.E_DownloadUpdateStatus pPreviousStatus,HERO_UpgradeUtilities.E_DownloadUpdateStatus pCurrentStatus):base()
		{
			this._PreviousStatus = pPreviousStatus;
			this._CurrentStatus = pCurrentStatus;
		}
        /// <summary>
        /// Leaves both statuses at Unknown until the setters are used.
        /// </summary>
        public DownloadUpdateStatusChangedEventArgs ()
            : base()
		{
		}
		#endregion
	}

	public class UploadUpdateStatusChangedEventArgs : EventArgs
	{
		#region "Private Attributes"
        private HERO_UpgradeUtilities.E_UploadUpdateStatus _PreviousStatus = E_UploadUpdateStatus.Unknown;
        private HERO_UpgradeUtilities.E_UploadUpdateStatus _CurrentStatus = E_UploadUpdateStatus.Unknown;
		#endregion

		#region "Public Attributes"
        public HERO_UpgradeUtilities.E_UploadUpdateStatus PreviousStatus
		{
			get
			{
				return this._PreviousStatus;
			}
            set
            {
                this._PreviousStatus = value;
            }
		}
        public HERO_UpgradeUtilities.E_UploadUpdateStatus CurrentStatus
		{
			get
			{
				return this._CurrentStatus;
			}
            set
            {
                this._CurrentStatus = value;
            }
		}
		#endregion
	}

	public class UpdateDownloadManagerRequestEventArgs : EventArgs
	{
		#region "Private attributes"
        /// <summary>
        /// Initialised explicitly because the enum's default value would be DownloadUpdateRequest
        /// rather than Unknown.
        /// </summary>
        private HERO_UpgradeUtilities.E_UpdateDownloadManagerRequest _Request = HERO_UpgradeUtilities.E_UpdateDownloadManagerRequest.Unknown;
		#endregion

		#region "Public attributes"
        public HERO_UpgradeUtilities.E_UpdateDownloadManagerRequest Request
		{
			get
			{
				return this._Request;
			}
            set
            {
                this._Request = value;
            }
		}
        /// <summary>
        /// The handler writes the user's reply here. It starts at Undo.
        /// </summary>
        public HERO_UpgradeUtilities.E_UpdateRequestReply RequestReply = E_UpdateRequestReply.Undo;
        /// <summary>
        /// RequestType and Reply read and write the same storage as Request and RequestReply, so
        /// setting either name changes both.
        /// </summary>
        public E_UpdateDownloadManagerRequest RequestType { get { return Request; } set { Request = value; } }
        public E_UpdateRequestReply Reply { get { return RequestReply; } set { RequestReply = value; } }
        #endregion
	}

	public class DownloadUpdatePasswordRequiredEventArgs : EventArgs
	{
		#region "Private attributes"
		/// <summary>
		/// Starts as an empty string, never null, so a handler that reads it without setting it
		/// gets "".
		/// </summary>
		private String _Password ="";
		#endregion

		#region "Public attributes"
		public String Password
		{
			get
			{
				return this._Password;
			}
			set
			{
				this._Password = value;
			}
		}
		/// <summary>
		/// Another name for Password that shares its backing field.
		/// </summary>
		public String CheckPassword { get { return Password; } set { Password = value; } }
		/// <summary>Stays true (refused) until the right password is given.</summary>
		public bool Cancel = true;
		#endregion
	}
	#endregion

	#region "Delegates"
	/// <summary>
	/// Every delegate uses the (sender, e) shape, so handlers get the raising object together with
	/// a mutable argument object.
	/// </summary>
	public delegate void DownloadUpdateStatusChangedEventHandler(object sender, DownloadUpdateStatusChangedEventArgs e);
	public delegate void UploadUpdateStatusChangedEventHandler(object sender, UploadUpdateStatusChangedEventArgs e) ;
	public delegate void UpdateDownloadManagerRequestEventHandler(object sender, UpdateDownloadManagerRequestEventArgs e);
	public delegate void DownloadUpdatePasswordRequiredEventHandler(object sender, DownloadUpdatePasswordRequiredEventArgs e);
	#endregion
}
