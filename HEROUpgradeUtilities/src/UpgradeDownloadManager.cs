/*
 * Runs an update cycle for an UpgradeDownloader: it checks for an update, downloads it and
 * installs it, and the settings' check mode and downloading mode decide how each step starts. The
 * constructor wires up the downloader's events. It then looks at the downloader's current status
 * and the check mode and starts one of these: an immediate check, a schedule poll that runs once a
 * minute, or a delayed install prompt. Checks, reminders and schedule waits each run on their own
 * thread, which is kept in a field so that no second one starts while it is alive and so that
 * Abort can stop it. When the user must decide, OnRequest sends the question to the progress
 * form's internal handler if that form is open. Otherwise it waits until IsProcessBusy is false
 * and raises the public Request event; the Reply the handler sets then chooses undo, proceed or a
 * reminder.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Threading;
using SelbeBex;


namespace HERO_UpgradeUtilities
{
    /// <summary>
    /// Holds one downloader and one settings object, reacts to the downloader's status changes, and
    /// turns the settings' modes into calls to check, download or install.
    /// </summary>
    public class UpgradeDownloadManager
    {
        
        /// <summary>
        /// The downloader whose UpdateStatus drives every decision in this class; its events are
        /// subscribed in the four-argument constructor.
        /// </summary>
        private UpgradeDownloader _Downloader = null;
        private UpgradeDownloadManagerSettings _Settings = null;

        /// <summary>
        /// Thread handles kept so that StartWaitForCheckSchedule and CheckForUpdate(false) start a
        /// new thread only when none is alive, and so that Abort can stop them.
        /// </summary>
        private Thread _WaitForScheduledUpdate = null;
        private Thread _CheckForUpdate = null;

        /// <summary>
        /// Together with _WaitForNotBusy this is a gate: while the flag is true, OnRequest blocks
        /// before it raises Request.
        /// </summary>
        private Boolean _IsProcessBusy = false;
        private AutoResetEvent _WaitForNotBusy = new AutoResetEvent(false);

        /// <summary>
        /// Every shorter constructor chains to the four-argument one, so the wiring and the
        /// start-up decision happen there; empty tags default to "" and 0.
        /// </summary>
        public UpgradeDownloadManager(UpgradeDownloadManagerSettings pSettings, UpgradeDownloader pDownloader)
            : this(pSettings, pDownloader, "", 0)
        {
            try
            {
                
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        public UpgradeDownloadManager(UpgradeDownloadManagerSettings pSettings, UpgradeDownloader pDownloader, String pTextTag)
            : this(pSettings, pDownloader, pTextTag, 0)
        {
            try
            {

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        public UpgradeDownloadManager(UpgradeDownloadManagerSettings pSettings, UpgradeDownloader pDownloader, Int32 pNumericTag)
            : this(pSettings, pDownloader, "", pNumericTag)
        {
            try
            {

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        /// <summary>
        /// Event handlers are attached before the status switch runs, so a status change raised by
        /// the check started here still reaches _Downloader_UpdateStatusChanged.
        /// </summary>
        public UpgradeDownloadManager(UpgradeDownloadManagerSettings pSettings, UpgradeDownloader pDownloader, String pTextTag, Int32 pNumericTag)
        {
            try
            {
                _TextTag = pTextTag;
                _NumericTag = pNumericTag;

                _Downloader = pDownloader;
                _Downloader.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(_Downloader_DownloadFileCompleted);
                _Downloader.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(_Downloader_DownloadProgressChanged);
                _Downloader.UpdateStatusChanged += new HERO_UpgradeUtilities.DownloadUpdateStatusChangedEventHandler(_Downloader_UpdateStatusChanged);
                _Downloader.PasswordRequired += new HERO_UpgradeUtilities.DownloadUpdatePasswordRequiredEventHandler(_Downloader_PasswordRequired);

                // _Settings must be assigned before the switch below, because the check mode and
                // the downloading mode are read from it.
                _Settings = pSettings;

                switch (_Downloader.UpdateStatus)
                {
                    // A setup left ready from earlier goes straight to the install decision on a
                    // new thread after a 5 second pause, and no new check is made.
                    case E_DownloadUpdateStatus.UpdateSetupReady:
                        this.ManageDownLoadInstallUpdate(false);
                        break;
                    default:
                        // Manual mode starts nothing, so the caller must call CheckForUpdate
                        // itself; StartUp runs a single check on a new thread; Scheduled starts
                        // the polling thread.
                        switch (_Settings.CheckForUpdateMode)
                        {
                            case E_CheckForUpdateMode.Manual:

                                break;
                            case E_CheckForUpdateMode.StartUp:
                                CheckForUpdate(false);
                                break;
                            case E_CheckForUpdateMode.Scheduled:
                                StartWaitForCheckSchedule();
                                break;
                        }
                        break;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Get or set a Boolean indicating if the user is doing a busy process or not.
        /// <para>This is usefull for request functions in async methods</para>
        /// </summary>
        public Boolean IsProcessBusy
        {
            get
            {
                return _IsProcessBusy;
            }
            set
            {
                try
                {
                    if (value != _IsProcessBusy)
                    {
                        _IsProcessBusy = value;
                        if (_IsProcessBusy)
                        {
                            _WaitForNotBusy.Reset();
                        }
                        else
                        {
                            _WaitForNotBusy.Set();
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// The setter only swaps the field, so the event handlers stay attached to the downloader
        /// that was passed to the constructor.
        /// </summary>
        public UpgradeDownloader Downloader
        {
            get
            {
                return _Downloader;
            }
            set
            {
                _Downloader = value;
            }
        }

        /// <summary>
        /// WaitForScheduledUpdate and the request methods read _Settings each time, so a
        /// replacement object set here is picked up on their next pass.
        /// </summary>
        public UpgradeDownloadManagerSettings Settings
        {
            get
            {
                return _Settings;
            }
            set
            {
                _Settings = value;
            }
        }

        private String _TextTag = "";

        /// <summary>
        /// Free-form tags set by the constructors; no logic in this class reads them.
        /// </summary>
        public String TextTag
        {
            get
            {
                return _TextTag;
            }
            set
            {
                _TextTag = value;
            }
        }

        private Int32 _NumericTag = 0;

        public Int32 NumericTag
        {
            get
            {
                return _NumericTag;
            }
            set
            {
                _NumericTag = value;
            }
        }

        /// <summary>
        /// Polls every 60000 ms until the settings report that a check is needed, runs that check
        /// on this same thread and then ends. For a later scheduled check,
        /// StartWaitForCheckSchedule must be called again. If the mode stops being Scheduled, the
        /// loop ends without checking.
        /// </summary>
        private void WaitForScheduledUpdate()
        {
            try
            {
                Boolean vKeepWaiting = true;
                while (vKeepWaiting)
                {
                    if (_Settings.CheckForUpdateMode == E_CheckForUpdateMode.Scheduled)
                    {
                        if (_Settings.IsCheckNeeded())
                        {
                            CheckForUpdate(true);
                            vKeepWaiting = false;
                        }
                        else
                        {
                            Thread.Sleep(60000); // Sleep a minute
                        }

                    }
                    else
                    {
                        vKeepWaiting = false;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Only one reminder thread is tracked; starting a new reminder replaces this handle.
        /// </summary>
        private Thread _ReminderThread = null;

        /// <summary>
        /// Aborts any pending reminder and starts a new one, which waits RemindMeLaterTime and then
        /// asks again with the same request.
        /// </summary>
        private void RemindMeLater(UpdateDownloadManagerRequestEventArgs pRequest)
        {
            try
            {
                if (_ReminderThread != null)
                {
                    // The current-thread test matters when the reminder thread itself gets another
                    // RemindMeLater reply: it must not abort itself, so it starts the new thread,
                    // stores it here and then runs to its end.
                    if (_ReminderThread.IsAlive && _ReminderThread != Thread.CurrentThread)
                    {
                        _ReminderThread.Abort();
                    }
                }

                _ReminderThread = new Thread(DoRemindMeLater);
                _ReminderThread.Start(pRequest);
            }
            catch { }
            
        }

        private void DoRemindMeLater(object pRequest)
        {
            try
            {
                // RemindMeLaterTime is passed to Thread.Sleep, so it is read as milliseconds or as
                // a TimeSpan, depending on its type.
                Thread.Sleep(_Settings.RemindMeLaterTime);
                UpdateDownloadManagerRequestEventArgs vRequest = (UpdateDownloadManagerRequestEventArgs)pRequest;
                // The request is passed back with its RequestType, so the matching branch in
                // ManageDownLoadInstallUpdate builds a fresh request and asks the user again.
                ManageDownLoadInstallUpdate(vRequest);
            }
            catch { }
            
        }

        /// <summary>
        /// Works like RemindMeLater, but the thread waits until midnight instead of waiting a fixed
        /// time.
        /// </summary>
        private void RemindMeTomorrow(UpdateDownloadManagerRequestEventArgs pRequest)
        {
            try
            {
                if (_ReminderThread != null)
                {
                    if (_ReminderThread.IsAlive && _ReminderThread != Thread.CurrentThread)
                    {
                        _ReminderThread.Abort();
                    }
                }

                _ReminderThread = new Thread(DoRemindMeTomorrow);
                _ReminderThread.Start(pRequest);
            }
            catch { }

        }

        private void DoRemindMeTomorrow(object pRequest)
        {
            try
            {
                // Stores the start time of the wait and measures to the next midnight from it.
                // Example: started at 22:30, the wait is 1 hour 30 minutes.
                Settings.WaitForTomorrowLastCheckTime = DateTime.Now;                
                TimeSpan vTimeToWait = Settings.WaitForTomorrowLastCheckTime.Date.AddDays(1) - DateTime.Now;
                // When WaitForTomorrow is false, the request is repeated at once without sleeping.
                if (Settings.WaitForTomorrow)
                {
                    Thread.Sleep(vTimeToWait);
                }
                UpdateDownloadManagerRequestEventArgs vRequest = (UpdateDownloadManagerRequestEventArgs)pRequest;                
                ManageDownLoadInstallUpdate(vRequest);
            }
            catch { }
        }

        /// <summary>
        /// A null request means the branch for the current status is always allowed to raise its
        /// own request.
        /// </summary>
        private void ManageDownLoadInstallUpdate()
        {
            ManageDownLoadInstallUpdate(null);
        }

        /// <summary>
        /// Used by the constructor. The 5 second pause gives callers time to attach Request
        /// handlers after construction before an install request is raised.
        /// </summary>
        private void DelayedManageDownLoadInstallUpdate()
        {
            try
            {
                Thread.Sleep(5000);
                ManageDownLoadInstallUpdate(null);
            }
            catch { }
        }

        /// <summary>
        /// true runs the decision on the calling thread; false starts a new thread that first waits
        /// 5 seconds.
        /// </summary>
        private void ManageDownLoadInstallUpdate(Boolean pSameThread)
        {
            try
            {
                if (pSameThread)
                {
                    ManageDownLoadInstallUpdate(null);
                }
                else
                {
                    Thread vThreadToExecute = new Thread(DelayedManageDownLoadInstallUpdate);
                    vThreadToExecute.Start();
                }
            }
            catch { }
        }


        /// <summary>
        /// The shown callers never force the operation, so the user's reply or the Automatic mode
        /// decides.
        /// </summary>
        private void ManageDownLoadInstallUpdate(UpdateDownloadManagerRequestEventArgs pRequest)
        {
            ManageDownLoadInstallUpdate(pRequest, false);
        }

        /// <summary>
        /// Chooses the next action from the downloader's status: any status except UpdateSetupReady
        /// leads toward a download, and UpdateSetupReady leads toward installing. Errors are
        /// swallowed, so a failed step leaves the status as it was.
        /// </summary>
        private void ManageDownLoadInstallUpdate(UpdateDownloadManagerRequestEventArgs pRequest, Boolean pForceOperation)
        {
            try
            {
                switch (_Downloader.UpdateStatus)
                {
                    case E_DownloadUpdateStatus.Unknown:
                    case E_DownloadUpdateStatus.GettingInfo:
                    case E_DownloadUpdateStatus.InfoFileReady:
                    case E_DownloadUpdateStatus.UpdateAvailable:
                    case E_DownloadUpdateStatus.DownloadingUpdateFile:
                    case E_DownloadUpdateStatus.DownloadUpdateFileComplete:
                    case E_DownloadUpdateStatus.UnzippingUpdateFile:
                    case E_DownloadUpdateStatus.InstallingUpdate:
                    case E_DownloadUpdateStatus.UpToDate:
                    case E_DownloadUpdateStatus.ProcessClosingRequired:
                        if (pForceOperation)
                        {
                            // StartDownloadUpdate acts only when the status is UpdateAvailable;
                            // for the other statuses grouped here it returns false and does
                            // nothing.
                            this.StartDownloadUpdate();
                        }
                        else
                        {
                            // A request of the other type, for example an install reminder that
                            // comes due after the status fell back, is dropped here without
                            // asking.
                            if (pRequest == null || pRequest.RequestType == E_UpdateDownloadManagerRequest.DownloadUpdateRequest)
                            {
                                switch (_Settings.DownloadingUpdateMode)
                                {
                                    case E_DownloadingUpdateMode.AskBeforeDownload:
                                        // A new request object replaces the incoming one, so a
                                        // reminder reply makes the next round build and raise a
                                        // fresh question.
                                        pRequest = new UpdateDownloadManagerRequestEventArgs();
                                        // When the status is UpToDate no question is raised, and
                                        // the switch below acts on whatever Reply a new request
                                        // holds before any handler has set it.
                                        if (_Downloader.UpdateStatus != E_DownloadUpdateStatus.UpToDate)
                                        {
                                            pRequest.RequestType = E_UpdateDownloadManagerRequest.DownloadUpdateRequest;
                                            this.OnRequest(pRequest);
                                        }
                                        switch (pRequest.Reply)
                                        {
                                            case E_UpdateRequestReply.Undo:
                                                // Undo resets the status to Unknown; the next check
                                                // starts the cycle from the beginning.
                                                _Downloader.UpdateStatus = E_DownloadUpdateStatus.Unknown;
                                                break;
                                            case E_UpdateRequestReply.Ok:
                                                this.StartDownloadUpdate();
                                                break;
                                            case E_UpdateRequestReply.RemindMeLater:
                                                this.RemindMeLater(pRequest);
                                                break;
                                            case E_UpdateRequestReply.RemindMeTomorrow:
                                                this.RemindMeTomorrow(pRequest);
                                                break;
                                        }
                                        break;
                                    case E_DownloadingUpdateMode.AskBeforeInstall:
                                    // AskBeforeInstall and Automatic both download without asking;
                                    // AskBeforeInstall asks only later, when the setup is ready.
                                    case E_DownloadingUpdateMode.Automatic:
                                        this.StartDownloadUpdate();
                                        break;
                                }
                            }
                        }
                        break;
                    case E_DownloadUpdateStatus.UpdateSetupReady:
                        // With a setup ready, both Ask modes prompt before installing, and only
                        // Automatic installs without asking.
                        switch (_Settings.DownloadingUpdateMode)
                        {
                            case E_DownloadingUpdateMode.AskBeforeDownload:
                            case E_DownloadingUpdateMode.AskBeforeInstall:
                                if (pForceOperation)
                                {
                                    this.InstallUpdate();
                                }
                                else
                                {
                                    if (pRequest == null || pRequest.RequestType == E_UpdateDownloadManagerRequest.InstallUpdateRequest)
                                    {
                                        pRequest = new UpdateDownloadManagerRequestEventArgs();
                                        pRequest.RequestType = E_UpdateDownloadManagerRequest.InstallUpdateRequest;
                                        this.OnRequest(pRequest);
                                        switch (pRequest.Reply)
                                        {
                                            case E_UpdateRequestReply.Undo:
                                                _Downloader.UpdateStatus = E_DownloadUpdateStatus.Unknown;
                                                break;
                                            case E_UpdateRequestReply.Ok:
                                                this.InstallUpdate();
                                                break;
                                            case E_UpdateRequestReply.RemindMeLater:
                                                this.RemindMeLater(pRequest);
                                                break;
                                            case E_UpdateRequestReply.RemindMeTomorrow:
                                                this.RemindMeTomorrow(pRequest);
                                                break;
                                        } 
                                    }
                                }
                                break;
                            case E_DownloadingUpdateMode.Automatic:
                                this.InstallUpdate();
                                break;
                        }
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Stops the schedule, check and reminder threads if they are running, then aborts the
        /// downloader. Interrupt comes first for the reminder so that a thread sleeping until
        /// tomorrow is woken from Thread.Sleep.
        /// </summary>
        public void Abort()
        {
            try
            {
                if (_WaitForScheduledUpdate != null)
                {
                    if (_WaitForScheduledUpdate.IsAlive)
                    {
                        _WaitForScheduledUpdate.Abort();
                    }
                }
                                
                if (_CheckForUpdate != null)
                {
                    if (_CheckForUpdate.IsAlive)
                    {
                        _CheckForUpdate.Abort();
                    }
                }

                if (_ReminderThread != null)
                {
                    if (_ReminderThread.IsAlive)
                    {
                        _ReminderThread.Interrupt();
                        _ReminderThread.Abort();
                    }
                }

                _Downloader.Abort();
            }
            catch { }
        }
        
        /// <summary>
        /// Downloads and validates the info file; LastCheck is stamped only when both calls return
        /// true, and then a null request drives the download decision. Any failure leaves LastCheck
        /// unchanged and does nothing more.
        /// </summary>
        public void CheckForUpdate()
        {
            try
            {
                if (_Downloader.DownloadInfoFile())
                {
                    if (_Downloader.CheckInfoFile())
                    {
                        _Settings.LastCheck = DateTime.Now;
                        this.ManageDownLoadInstallUpdate();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns false without calling the downloader unless the status is UpdateAvailable, and
        /// also returns false if the downloader throws.
        /// </summary>
        public Boolean StartDownloadUpdate()
        {
            Boolean vResult = false;
            try
            {
                if (_Downloader.UpdateStatus == E_DownloadUpdateStatus.UpdateAvailable)
                {
                    vResult = _Downloader.StartDownloadUpdate();
                }
            }
            catch
            {
                vResult = false;
            }
            return vResult;
        }

        /// <summary>
        /// Runs the upgrade only when the status is UpdateSetupReady. LastUpdate is stamped before
        /// ExecuteUpgrade runs, so it is set even when the upgrade returns false or throws.
        /// </summary>
        public Boolean InstallUpdate()
        {
            Boolean vResult = false;
            try
            {
                if (_Downloader.UpdateStatus == E_DownloadUpdateStatus.UpdateSetupReady)
                {
                    _Settings.LastUpdate = DateTime.Now;
                    vResult = _Downloader.ExecuteUpgrade(_Settings.UpdateCommandLine,
                        _Settings.SenderCommandLine,
                        _Settings.CloseProcessWhenUpdate,
                        _Settings.StartUpdateWaitingTime,
                        _Settings.WaitingProcessCloseTimeOut);
                }
            }
            catch
            {
                vResult = false;
            }
            return vResult;
        }

        /// <summary>
        /// Sends a receipt only when the status is UpToDate and the downloader reports that a
        /// receipt is required; otherwise returns false.
        /// </summary>
        public Boolean UploadReadReceipt()
        {
            Boolean vResult = false;
            try
            {
                if (_Downloader.UpdateStatus == E_DownloadUpdateStatus.UpToDate && _Downloader.ReadReceiptRequired)
                {
                    vResult = _Downloader.UploadReadReceipt();
                }
            }
            catch
            {
                vResult = false;
            }
            return vResult;
        }

        /// <summary>
        /// false runs the check on a background thread, and only if no earlier check thread is
        /// still alive; a call during a running check is ignored.
        /// </summary>
        public void CheckForUpdate(Boolean pSameThread)
        {
            try
            {
                if (pSameThread)
                {
                    this.CheckForUpdate();
                }
                else
                {
                    Boolean vCheckNeeded = false;

                    if (_CheckForUpdate == null) { vCheckNeeded = true; }
                    else { vCheckNeeded = !_CheckForUpdate.IsAlive; }

                    if (vCheckNeeded)
                    {
                        // Thread's ThreadStart delegate picks the parameterless CheckForUpdate
                        // overload, so the new thread never calls back into this method.
                        _CheckForUpdate = new Thread(CheckForUpdate);
                        _CheckForUpdate.Start();
                    }
                }

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Does nothing unless the mode is Scheduled or a polling thread is already alive, so
        /// repeated calls never start two pollers.
        /// </summary>
        public void StartWaitForCheckSchedule()
        {
            try
            {
                if (_Settings.CheckForUpdateMode == E_CheckForUpdateMode.Scheduled)
                {
                    
                    Boolean vWaitNeeded = false;

                    if (_WaitForScheduledUpdate == null) { vWaitNeeded = true; }
                    else { vWaitNeeded = !_WaitForScheduledUpdate.IsAlive; }

                    if (vWaitNeeded)
                    {
                        _WaitForScheduledUpdate = new Thread(WaitForScheduledUpdate);
                        _WaitForScheduledUpdate.Start();
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// The open progress form; while this is not null, OnRequest sends questions to
        /// InternalRequest instead of Request.
        /// </summary>
        private frmProgress _frmProgress = null;

        /// <summary>
        /// Brings an existing form forward, restoring it from minimized. If touching the existing
        /// form throws, a new form replaces it.
        /// </summary>
        public void ShowProgressForm()
        {
            try
            {
                if (_frmProgress != null)
                {
                    try
                    {
                        switch (_frmProgress.WindowState)
                        {
                            case FormWindowState.Maximized:
                                break;
                            case FormWindowState.Minimized:
                                _frmProgress.WindowState = FormWindowState.Normal;
                                break;
                            case FormWindowState.Normal:
                                break;
                        }
                        _frmProgress.Focus();
                    }
                    catch
                    {
                        _frmProgress = new frmProgress(this);
                        _frmProgress.FormClosed += new FormClosedEventHandler(_frmProgress_FormClosed);
                        _frmProgress.Show();
                    }
                }
                else
                {
                    _frmProgress = new frmProgress(this);
                    _frmProgress.FormClosed += new FormClosedEventHandler(_frmProgress_FormClosed);
                    _frmProgress.Show();
                }
            }
            catch { }
        }

        public void ShowUserPasswordForm(DownloadUpdatePasswordRequiredEventArgs pArgs)
        {
            try
            {
                UpgradeDownloadManager.StaticShowUserPasswordForm(pArgs, _Downloader.SectionName);
            }
            catch { }
        }

        /// <summary>
        /// Static so that a password prompt can be shown without a manager. ShowDialog blocks the
        /// calling thread until the dialog closes, and the form is disposed right after.
        /// </summary>
        public static void StaticShowUserPasswordForm(DownloadUpdatePasswordRequiredEventArgs pArgs, String pInfo)
        {
            try
            {
                frmPassword frmP = new frmPassword(pArgs, pInfo);
                frmP.ShowDialog();
                frmP.Dispose();
                frmP = null;
            }
            catch { }
        }

        /// <summary>
        /// Clearing the field makes the next ShowProgressForm create a new form and sends later
        /// questions back to the public Request event.
        /// </summary>
        private void _frmProgress_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                _frmProgress.FormClosed -= new FormClosedEventHandler(_frmProgress_FormClosed);
                _frmProgress.Dispose();
                _frmProgress = null;
            }
            catch { }
        }

        /// <summary>
        /// Runs on the thread that raised the status change; subscribers hear about every status
        /// first, and only then does the switch act.
        /// </summary>
        void _Downloader_UpdateStatusChanged(object sender, DownloadUpdateStatusChangedEventArgs e)
        {
            try
            {
                this.OnUpdateStatusChanged(e);
                // UpdateSetupReady moves on to the install prompt or to install, UploadingReadReceipt
                // sends the receipt; the other states are only passed on to subscribers.
                switch (_Downloader.UpdateStatus)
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
                        break;
                    case E_DownloadUpdateStatus.DownloadUpdateFileComplete:
                        break;
                    case E_DownloadUpdateStatus.UnzippingUpdateFile:
                        break;
                    case E_DownloadUpdateStatus.UpdateSetupReady:
                        // A null request here means the install question is raised again, or
                        // Automatic mode installs at once.
                        this.ManageDownLoadInstallUpdate();
                        break;
                    case E_DownloadUpdateStatus.InstallingUpdate:
                        break;
                    case E_DownloadUpdateStatus.UpToDate:
                        break;
                    case E_DownloadUpdateStatus.ProcessClosingRequired:
                        break;
                    case E_DownloadUpdateStatus.UploadingReadReceipt:
                        // Calls the downloader directly, without the status and receipt-required
                        // checks that the public UploadReadReceipt applies.
                        _Downloader.UploadReadReceipt();
                        break;
                }
            }
            catch { }
        }

        

        void _Downloader_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {

        }

        void _Downloader_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the password dialog, labelled with the downloader's section name, and hands it the
        /// event arguments the downloader reads afterwards.
        /// </summary>
        void _Downloader_PasswordRequired(object sender, DownloadUpdatePasswordRequiredEventArgs e)
        {
            try
            {
                this.ShowUserPasswordForm(e);
            }
            catch
            {
                e.Cancel = true;
            }
        }

        #region "request events"

        /// <summary>
        /// Occurs when the download manager or the form manager requires further information before to stop the operation.
        /// </summary>
        public event UpdateDownloadManagerRequestEventHandler Request;

        /// <summary>
        /// Occurs when the form manager requires further information before to stop the operation.
        /// </summary>
        internal event UpdateDownloadManagerRequestEventHandler InternalRequest;
        
        /// <summary>
        /// Desencadena el evento Request con los argumentos especificados.
        /// </summary>
        protected void OnRequest(UpdateDownloadManagerRequestEventArgs e)
        {
            // The progress form's handler takes priority: when it has subscribers and the form is
            // open, Request is not raised. If neither event has subscribers, e returns with the
            // Reply it was built with.
            Boolean vForward = true;
            if ((InternalRequest != null))
            {
                if(_frmProgress != null)
                {
                    this.InternalRequest(this, e);
                    vForward = false;
                }
            }
            
            if (vForward)
            {
                if (Request != null)
                {
                    // Blocks the caller, such as a check, reminder or status thread, until
                    // IsProcessBusy is set back to false, so a prompt never appears in the middle
                    // of a busy operation.
                    if (_IsProcessBusy)
                    {
                        _WaitForNotBusy.WaitOne();
                    }
                    // Handlers run synchronously, and the caller reads e.Reply as soon as this
                    // returns, so a reply must be set before the handler returns.
                    this.Request(this, e);
                }
            }


        }
        #endregion


        /// <summary>
        /// Occurs when the Downloader update status has been changed.
        /// </summary>
        public event DownloadUpdateStatusChangedEventHandler UpdateStatusChanged;
        
        /// <summary>
        /// Raises the UpdateStatusChanged event with the specified arguments.
        /// </summary>
        protected void OnUpdateStatusChanged(DownloadUpdateStatusChangedEventArgs e)
        {
            // Raised on the downloader's thread, so UI subscribers must switch to their own
            // thread.
            if (UpdateStatusChanged != null)
            {
                this.UpdateStatusChanged(this, e);
            }
        }

    }
}
