using System;
using System.Threading;
using System.IO;
using SelbeBex.Statics;


namespace HERO_ProcessManager
{
    /// <summary>
    /// Permet a un structure "Manager" de contrôler plusieurs ExeAutres (ce sont ses fils)
    /// Chaque ExeAutre (Objet ProcessManager) <br />
    ///         lance un executable
    ///      et surveille par un FileSystemWatcher un fichier d'état
    ///      
    /// il pourra ensuite être contrôlé selon le code suivant :
    ///     Démarrage :     StandBy
    ///     Busy :          Fichier d'état présent et non supprimable
    ///     Exited :        Fin du process
    ///     
    /// </summary>
    public class ProcessManager 
    {
        #region "Declarations"

        #region "Variables"

            /// <summary>
            /// Process de l'application
            /// </summary>
            protected  System.Diagnostics.Process       _ExeProcess;

            /// <summary>
            /// File Watcher sur le fichier d'état (si doit être surveiller)
            /// </summary>
            protected System.IO.FileSystemWatcher      _BusyFSW;

            /// <summary>
            /// Nom de l'executable
            /// </summary>
            protected string                            _ExeFullFileName = "";

            /// <summary>
            /// Nom du fichier d'evenement du moniteur
            /// </summary>
            protected string                            _BusyFullFileName = "";

            /// <summary>
            /// Etat du process entre occupé et libre
            /// </summary>
            protected E_ProcessStatus                   _Status;

            /// <summary>
            /// N° d'instance
            /// </summary>
            protected int                               _Instance;

            /// <summary>
            /// Arguments de la ligne de commande
            /// </summary>
            protected string                            _Arguments = "";

            /// <summary>
            /// Temps d'attente avant un Refresh après le démarrage
            /// </summary>
            private int                                 _RefreshDelayAfterStarted;

            /// <summary>
            /// Commandes ShowWindow
            /// </summary>
            private const int                           SW_HIDE = 0;
            /// <summary>
            /// Only SW_HIDE, SW_MINIMIZE, SW_RESTORE and SW_MAXIMIZE are used, passed to
            /// ProcessApi.ShowWindow in Hide and Show.
            /// </summary>
            private const int                           SW_MAXIMIZE = 3;
            private const int                           SW_MINIMIZE = 6;
            private const int                           SW_RESTORE = 9;

        #endregion

        #region "Events"

            /// <summary>
            /// Un nouveau Process a démarré
            /// </summary>
            public event EventHandler                       ProcessStarted;

            /// <summary>
            /// Le Process s'est stoppé
            /// </summary>
            public event EventHandler                       ProcessExited;

            /// <summary>
            /// Evenement pour le changement de status
            /// </summary>
            public event ProcessStatusChangedEventHandler   ProcessStatusChanged;

        #endregion

        #endregion

        #region "Constructeurs"
            
        /// <summary>
        /// With this constructor the exe and status file names stay empty, so Start returns false
        /// until ExeFullFileName is set.
        /// </summary>
        public ProcessManager()
        {
            try
            {
                // Runs before the fields are assigned, so an override of OnInitialize sees empty
                // names and instance 0.
                OnInitialize();
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        public ProcessManager(string pExeFullFileName, string pBusyFullFileName)
            : this(pExeFullFileName, pBusyFullFileName, 0, "")
        {
            
        }

        /// <summary>
        /// An empty status file name means no status file is watched and CheckBusyFile always
        /// returns false.
        /// </summary>
        public ProcessManager(string pExeFullFileName, int pInstance)
            : this(pExeFullFileName, "", pInstance, "")
        {
            
        }

        public ProcessManager(string pExeFullFileName, string pBusyFullFileName, int pInstance)
            : this(pExeFullFileName, pBusyFullFileName, pInstance, "")
        {

        }

        public ProcessManager(string pExeFullFileName, string pBusyFullFileName, int pInstance,  string pArguments)
        {
            try
            {
                // Creates the Process and watcher objects that Start, CheckBusyFile and
                // StartBusyFSW use without null checks.
                OnInitialize();

                _ExeFullFileName = pExeFullFileName;
                _BusyFullFileName = pBusyFullFileName;
                _Instance = pInstance;
                _Arguments = pArguments;
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// ProcessManager supprimé
        /// </summary>
        ~ProcessManager()
        {
            try
            {
                // The finalizer disposes the process object and the watcher; an exception here is
                // swallowed because a finalizer must not throw.
                if (_ExeProcess!=null) { _ExeProcess.Dispose(); }
                _ExeProcess = null;
                
                if (_BusyFSW!=null) { _BusyFSW.Dispose(); }
                _BusyFSW = null;
            }
            catch
            {

            }
        }

        #endregion
    
        #region "Propriétés"

        /// <summary>
        /// Process de l'exe du manager
        /// </summary>
        public System.Diagnostics.Process ExeProcess
        {
            get { return _ExeProcess; }

        }

        /// <summary>
        /// File system Watcher pour le fichier état
        /// </summary>
        public System.IO.FileSystemWatcher BusyFSW
        {
	        get { return _BusyFSW; }

        }

        /// <summary>
        /// Nom de l'executable du manager
        /// </summary>
        public string ExeFullFileName
        {
	        get { return _ExeFullFileName; }
	        // The new name is silently ignored while the process is running.
	        set { if (!IsRunning) _ExeFullFileName = value; }
        }

        /// <summary>
        /// Informations sur l'executable
        /// </summary>
        public ExeFileInformation ExeFileInfo
        {
            get 
            {
                try
                {
                    ExeFileInformation ExeFileInfo = new ExeFileInformation();

                    // FileInfo does not require the file to exist, so this works for a missing
                    // exe; only an invalid path throws.
                    ExeFileInfo.Info = new FileInfo(_ExeFullFileName); 

                    try
                    {
                        // GetVersionInfo throws when the file is missing, so VersionInfo is left
                        // null in that case instead of failing the whole getter.
                        ExeFileInfo.VersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(_ExeFullFileName); 
                    }
                    catch {;}

                    return ExeFileInfo;
                }
                catch (Exception E)
                {
                    throw E;
                }
            }
        }

        /// <summary>
        /// Nom du fichier d'état
        /// </summary>
        public string BusyFullFileName
        {
            get { return _BusyFullFileName; }
            set 
            { 
                _BusyFullFileName = value;

                try
                {
                    // Re-points the watcher at the new file while running; when stopped, Start
                    // will call StartBusyFSW later.
                    if (IsRunning) { StartBusyFSW(); }
                }
                catch {;}
            }
        }

        /// <summary>
        /// Etat du process entre occupé et libre géré par le ProcessManager
        /// </summary>
        public E_ProcessStatus Status
        {
            get { return _Status; }
            // Setting Status directly raises none of the events; ChangeStatus is the path that
            // notifies.
            set { _Status = value; }
        }

        /// <summary>
        /// N° d'Instance (si plusieurs pour le même process)
        /// </summary>
        public int Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }

        /// <summary>
        /// Arguments de la ligne de commande pour le lancement.
        /// <br/>
        /// <br/>Utilise la méthode Start() pour définir les arguments
        /// </summary>
        public string Arguments
        {
	        get { return _Arguments; }
	        set { _Arguments = value; }
        }

        /// <summary>
        /// Temps d'attend après le démarrage d'un exe avant de lancer un Refresh assync
        /// </summary>
        public int RefreshDelayAfterStarted
        {
	        get { return _RefreshDelayAfterStarted; }
	        set { _RefreshDelayAfterStarted = value; }
        }

        #endregion

        #region "Methodes"

        #region "Gestion du Manager"

        /// <summary>
        /// Indique si le process est actif
        /// </summary>
        public bool IsRunning
        {
            get 
            {
                bool IsRunning = false;

                try
                {
                    if (_ExeProcess!=null)
                    {
                        // A live process counts as running in StandBy, Busy or Hidden;
                        // NeverStarted and Exited mean not running even with a Process object.
                        IsRunning = ((_Status!=E_ProcessStatus.NeverStarted) && (_Status!=E_ProcessStatus.Exited));
                    }
                }
                catch
                {
                    IsRunning = false;
                }

                return IsRunning;
            }
        }

        /// <summary>
        /// Détermine le statut du programme externe à partir de l'alive du processus et de l'état du moniteur
        /// Changement le status courant selon les infos remontées
        /// </summary>
        public void Refresh()
        {
            try
            {
                if (_ExeProcess != null)
                {
                    // The process being alive takes priority: Exited or NeverStarted from
                    // CheckProcess overrides any status file state.
                    switch (CheckProcess.GetProcessAliveStatus(_ExeProcess))
                    {
                        case CheckProcess.E_ProcessAliveStatus.Alive :
                                    // A status file that exists but cannot be deleted means the
                                    // program holds it open, which is read as Busy.
                                    if (CheckBusyFile() == true)
                                    {
                                        ChangeStatus(E_ProcessStatus.Busy);
                                    }
                                    else 
                                    {
                                        // With no locked file, Hidden is left unchanged so a
                                        // hidden window is not reported as StandBy; StandBy stays
                                        // as it is.
                                        switch (_Status)
                                        {
                                            case E_ProcessStatus.NeverStarted : ChangeStatus(E_ProcessStatus.StandBy); break;  
                                            case E_ProcessStatus.Busy         : ChangeStatus(E_ProcessStatus.StandBy); break;
                                            case E_ProcessStatus.Exited       : ChangeStatus(E_ProcessStatus.StandBy); break;
                                        }
                                    }
                                    break;

                        case CheckProcess.E_ProcessAliveStatus.Exited : ChangeStatus(E_ProcessStatus.Exited); break;
                        case CheckProcess.E_ProcessAliveStatus.NeverStarted : ChangeStatus(E_ProcessStatus.NeverStarted); break;
                    }

                }
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// Vérifie s'il y a un fichier d'état et tente de le supprimer
        /// </summary>
        /// <returns>
        /// Vrai : Si un fichier d'état est présent et que l'on a pas pu le supprimer
        /// Faux : Tous autres cas
        /// </returns>
        public bool CheckBusyFile()
        {
            bool CheckBusyFile = false;

            try
            {
                // A leftover status file that can be deleted is removed, so only a file held open
                // by the program reads as busy.
                if (_BusyFullFileName!="" && System.IO.File.Exists(_BusyFullFileName))
                {
                    bool oldstate = _BusyFSW.EnableRaisingEvents;
                    // Watcher events are turned off around the delete so that removing the file
                    // does not trigger another Refresh from the Deleted event.
                    _BusyFSW.EnableRaisingEvents = false; 

                    try { System.IO.File.Delete(_BusyFullFileName);}
                    catch { CheckBusyFile = true; }

                    // Restores the previous setting rather than forcing it on, since the watcher
                    // may be off after an exit.
                    _BusyFSW.EnableRaisingEvents = oldstate;
                }

                return CheckBusyFile;
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        #region "Gestion des actions"

        /// <summary>
        /// Démarrer le process
        /// </summary>
        public virtual bool Start()
        {
            return Start(_Arguments);
        }

        /// <summary>
        /// Démarrer le process avec des arguments dans la ligne de commande
        /// </summary>
        /// <param name="pArguments"></param>
        /// <returns></returns>
        public virtual bool Start(string pArguments)
        {
            bool Start = false;

            try
            {
                // The arguments are stored even when the start is refused, so a later Start()
                // reuses them.
                _Arguments = pArguments;

                // A missing exe or one already running makes Start return false without touching
                // the process.
                if (_ExeFullFileName != "" &&
                    File.Exists(_ExeFullFileName) &&
                    !IsRunning &&
                    CheckProcess.GetProcessAliveStatus(_ExeProcess) != CheckProcess.E_ProcessAliveStatus.Alive)
                {
                    _ExeProcess.StartInfo = new System.Diagnostics.ProcessStartInfo(_ExeFullFileName);

                    // Without the shell, the exe is started directly and Arguments is passed as
                    // given.
                    _ExeProcess.StartInfo.UseShellExecute = false;
                    _ExeProcess.StartInfo.Arguments = pArguments;

                    Start = _ExeProcess.Start();

                    // Needed for the Process.Exited event to fire and reach _ExeProcess_Exited. Set
                    // once started: before, it would watch the previous, exited run of this reused
                    // Process object, whose late Exited could drop the watch on the new run.
                    _ExeProcess.EnableRaisingEvents = true;
                    if (Start)
                    {
                        // The status is only settled by a delayed Refresh, so ProcessStarted and
                        // StandBy come from that thread, after RefreshDelayAfterStarted
                        // milliseconds.
                        AsyncRefresh(_RefreshDelayAfterStarted);
                    }
                    
                    // Called even when Start returned false, so the watcher follows
                    // BusyFullFileName whenever a launch was attempted.
                    StartBusyFSW();
                }
            }
            catch
            {
                Start =  false;
            }

            return Start;
        }

        /// <summary>
        /// Fermer l'application
        /// </summary>
        /// <returns></returns>
        public virtual bool Close()
        {
            bool Close = false;

            try
            {
                // CloseMainWindow only asks the window to close; true does not mean the process
                // has ended, which is reported later by the Exited event.
                if (IsRunning) { Close = _ExeProcess.CloseMainWindow(); }
            }
            catch
            {
                Close = false;
            }

            return Close;
        }

        /// <summary>
        /// Tuer l'application
        /// </summary>
        /// <returns></returns>
        public virtual bool Kill()
        {
            bool Kill = false;

            try
            {
                if (IsRunning) 
                { 
                    // Kill returns before the process has ended; the Exited status comes from the
                    // Exited event.
                    _ExeProcess.Kill(); 
                    Kill = true;
                }
            }
            catch
            {
                Kill =false;
            }

            return Kill;
        }

        /// <summary>
        /// Cache la fenêtre du programme
        /// </summary>
        /// <returns></returns>
        public virtual bool Hide()
        {
            bool Hide = false;

            try
            {
                // A busy program is never hidden, so its window stays visible while it works.
                if (IsRunning && _Status != E_ProcessStatus.Busy)
                {
                    int pWinID = (int) _ExeProcess.MainWindowHandle;

                    // Minimised first, then hidden.
                    SelbeBex.Statics.ProcessApi.ShowWindow(pWinID, SW_MINIMIZE);
                    SelbeBex.Statics.ProcessApi.ShowWindow(pWinID, SW_HIDE);
                    // Hide returns false even when the window was hidden; only the status change
                    // shows success.
                    ChangeStatus(E_ProcessStatus.Hidden);
                }
            }
            catch
            {
                Hide = false;
            }

            return Hide;
        }

        /// <summary>
        /// Affiche la fenêtre de l'application
        /// </summary>
        /// <returns></returns>
        public virtual bool Show() { return Show(false); }

        /// <summary>
        /// Affiche et maximise la fenêtre de l'application
        /// </summary>
        /// <param name="pMaximize">maximise l'affichage si vrai</param>
        /// <returns></returns>
        public virtual bool Show(bool pMaximize)
        {
            bool Show = false;

            try
            {
                if (IsRunning)
                {
                    int pWinID = (int)_ExeProcess.MainWindowHandle;

                    // Restore before maximising so a hidden or minimised window is shown again
                    // first.
                    ProcessApi.ShowWindow(pWinID, SW_RESTORE);

                    if (pMaximize) 
                    { 
                        ProcessApi.ShowWindow(pWinID, SW_MAXIMIZE); 
                    }

                    ProcessApi.SetForegroundWindow(pWinID);

                    // StandBy is set at once, then a Refresh 3 ms later turns it to Busy if the
                    // status file is locked.
                    ChangeStatus(E_ProcessStatus.StandBy);

                    AsyncRefresh(3);
                }
            }
            catch
            {
                Show = false;
            }

            // Show returns false even on success, like Hide.
            return Show;
        }

        #endregion

        #endregion

        #region "Utilitaires"

        /// <summary>
        /// Méthode appelée à la suite du constructeur (simulation d'un constructeur perso)
        /// </summary>
        /// <remarks>
        /// A surcharger à la place du constructeur dans une classe héritée
        /// </remarks>
        protected virtual void OnInitialize()
        {
            try
            {
                // A single Process object is reused for every Start, so its Exited handler is
                // subscribed only once.
                _ExeProcess = new System.Diagnostics.Process();
                HandleProcessEvents();

                _BusyFSW = new System.IO.FileSystemWatcher();
                HandleBusyFSWEvents();
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        /// <summary>
        /// Interne : Chage le status courant du Manager
        /// </summary>
        /// <param name="pNewStatus">le nouveau status</param>
        protected virtual void ChangeStatus(E_ProcessStatus pNewStatus)
        {
            try
            {
                // Repeating the current status raises nothing, so Refresh can be called often
                // without extra events.
                if (_Status != pNewStatus)
                {
                    ProcessStatusChangedEventArgs e = new ProcessStatusChangedEventArgs(_Status, pNewStatus);

                    // ProcessExited is raised before _Status changes, so a handler still reads the
                    // previous status.
                    if (pNewStatus == E_ProcessStatus.Exited) { OnProcessExited(); }
                    // Any move out of Exited or NeverStarted to a live status counts as a start,
                    // including one found by Refresh on a process started elsewhere.
                    if ((e.PreviousStatus == E_ProcessStatus.Exited) || (e.PreviousStatus == E_ProcessStatus.NeverStarted))
                    {
                        if ((pNewStatus != E_ProcessStatus.Exited) && (pNewStatus != E_ProcessStatus.NeverStarted))
                        {
                            OnProcessStarted();
                        }
                    }
                    
                    _Status = pNewStatus;

                    // The status event comes last, after _Status is updated, so handlers read the
                    // new value.
                    OnProcessStatusChanged(e);
                }
            }
            catch (Exception E)
            {
                throw E;
            }

        }

        /// <summary>
        /// Interne : Démarrage du FileSystemWatcher sur le fichier d'état
        /// </summary>
        protected virtual void StartBusyFSW()
        {
            try
            {
                bool enab = false;
                // Events are stopped before Path and Filter change, so nothing fires for a
                // half-set watcher.
                _BusyFSW.EnableRaisingEvents = false;

                if (_BusyFullFileName!="")
                {
                    // The full name is split into a directory to watch and a filter that matches
                    // only that file name.
                    FileInfo filinfo = new FileInfo(_BusyFullFileName);
                    _BusyFSW.Path = filinfo.DirectoryName;
                    _BusyFSW.Filter = filinfo.Name;
                    enab = true;
                }

                // With an empty file name the watcher stays off, which also stops any earlier
                // watch.
                _BusyFSW.EnableRaisingEvents = enab;
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Démarrage d'un Refresh Asynchrone
        /// </summary>
        /// <param name="pDelayMSec">le temps après lequel le refresh débutera (Attente)</param>
        private void AsyncRefresh(int pDelayMSec)
        {
            try
            {
                // A new thread per call, so several refreshes can run together with
                // FileSystemWatcher events and change the status at the same time.
                Thread Trd = new Thread(new ParameterizedThreadStart(ExecuteAsyncRefresh));
                Trd.Start(pDelayMSec);
            }
            catch 
            { }
        }

        /// <summary>
        /// Méthode utilisée pour le thread d'attente avant Refresh
        /// </summary>
        /// <param name="pDelayMsec"></param>
        private void ExecuteAsyncRefresh(Object pDelayMsec)
        {
            try
            {
                // Any argument that is not an int skips the wait and refreshes at once.
                if (pDelayMsec is int) { Thread.Sleep((int)pDelayMsec); } 
                Refresh();
            }
            catch
            { }
        }

        #endregion

		/// <summary>
		///  Gestion des evenements sur le process
		/// </summary>		
        private void HandleProcessEvents()
        {
			try 
            {
                this._ExeProcess.Exited += new EventHandler(_ExeProcess_Exited);
			}
			catch (Exception E)
			{
				throw E;
			}
		}

        /// <summary>
        /// Gestion des evenements sur le FileSystemWatcher du fichier d'état
        /// </summary>
        private void HandleBusyFSWEvents()
        {
            try
            {
                this._BusyFSW.Changed += new FileSystemEventHandler(_BusyFSW_Changed);
                this._BusyFSW.Created += new FileSystemEventHandler(_BusyFSW_Created);
                this._BusyFSW.Deleted += new FileSystemEventHandler(_BusyFSW_Deleted);
                this._BusyFSW.Renamed += new RenamedEventHandler(_BusyFSW_Renamed);
            }
            catch (Exception E)
            {
                throw E;
            }
        }

        #endregion

        #region "Events"

        /// <summary>
        /// Evenement déclanché à la fin de l'application
        /// </summary>
        /// <param name="pSender">Source de l'appel evenement</param>
        /// <param name="pE">Argument</param>
        private void _ExeProcess_Exited(object pSender, EventArgs pE)
        {
            try
            {
                // Events are turned off before the status changes, so a final change to the status
                // file cannot start a Refresh after the exit.
                _ExeProcess.EnableRaisingEvents = false;
                _BusyFSW.EnableRaisingEvents = false;

                ChangeStatus(E_ProcessStatus.Exited);
            }
            catch
            { }
        }

        /// <summary>
        ///  Evenement déclanché lors de la modification d'un fichier d'état ("Busy")
        /// </summary>
        /// <param name="pSender">Source de l'appel evenement</param>
        /// <param name="pE">Argument</param>
        private void _BusyFSW_Changed(object pSender, FileSystemEventArgs pE)
        {
            try
            {
                // Changed, Created, Deleted and Renamed all run a full Refresh; the status is
                // worked out again rather than taken from the event type.
                Refresh();
            }
            catch
            { }
        }

        /// <summary>
        /// Evenement déclanché lors de la création d'un fichier d'état ("Busy")
        /// </summary>
        /// <param name="pSender">Source de l'appel evenement</param>
        /// <param name="pE">Argument</param>
        private void _BusyFSW_Created(object pSender, FileSystemEventArgs pE)
        {
            try
            {
                Refresh();
            }
            catch
            { }
        }

        /// <summary>
        /// Evenement déclanché lors de la suppression d'un fichier d'état ("Busy")
        /// </summary>
        /// <param name="pSender">Source de l'appel evenement</param>
        /// <param name="pE">Argument</param>
        private void _BusyFSW_Deleted(object pSender, FileSystemEventArgs pE)
        {
            try
            {
                Refresh();
            }
            catch
            { }
        }

        /// <summary>
        /// Evenement déclanché lors du renommage d'un fichier d'état ("Busy")
        /// </summary>
        /// <param name="pSender">Source de l'appel evenement</param>
        /// <param name="pE">Argument</param>
        private void _BusyFSW_Renamed(object pSender, RenamedEventArgs pE)
        {
            try
            {
                Refresh();
            }
            catch
            { }
        }


        #region "Déclenchement d'évènements"

        protected virtual void OnProcessStarted()
        {
            // Handlers run on whichever thread changed the status: a Process or watcher event
            // thread, or the delayed refresh thread.
            if (ProcessStarted != null) 
            {
                ProcessStarted(this, EventArgs.Empty);
            }
        }

        protected virtual void OnProcessExited()
        {
            if (ProcessExited != null)
            {
                ProcessExited(this, EventArgs.Empty);
            }
        }

        protected virtual void OnProcessStatusChanged(ProcessStatusChangedEventArgs e)
        {
            if (ProcessStatusChanged!=null)
            {
                ProcessStatusChanged(this, e);
            }
        }

        #endregion

        #endregion

    }
}
