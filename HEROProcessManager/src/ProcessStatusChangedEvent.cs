namespace HERO_ProcessManager
{
    /// <summary>
    /// Evenement changement d'état
    /// </summary>
    /// <remarks>
    /// Structure de l'evenement
    /// </remarks>
    public class ProcessStatusChangedEventArgs
    {
        #region "Variables"

        /// <summary>
        /// Etat du process
        /// </summary>
        private E_ProcessStatus _PreviousStatus;

        /// <summary>
        /// Status after the change; ChangeStatus passes it as the value it is about to store.
        /// </summary>
        private E_ProcessStatus _CurrentStatus;

        #endregion

        #region "Constructeurs"

        /// <summary>
        /// Both statuses default to NeverStarted, the first value of the enum.
        /// </summary>
        public ProcessStatusChangedEventArgs() { }

        /// <summary>
        /// Constructeur avec initialisation
        /// </summary>
        /// <param name="pPreviousStatus"> Etat du process</param>
        public ProcessStatusChangedEventArgs(E_ProcessStatus pPreviousStatus, E_ProcessStatus pCurrentStatus)
        {
            _PreviousStatus = pPreviousStatus;
            _CurrentStatus = pCurrentStatus;
        }

        #endregion

        #region "Propriétés"

        /// <summary>
        /// Etat du process
        /// </summary>
        public E_ProcessStatus PreviousStatus
        {
            get { return _PreviousStatus; }
            set { _PreviousStatus = value; }
        }

        public E_ProcessStatus CurrentStatus
        {
            get { return _CurrentStatus; }
            set { _CurrentStatus = value; }
        }

        #endregion
    }

    /// <summary>
    /// Délégué pour le Changement d'état de l'application
    /// </summary>
    public delegate void ProcessStatusChangedEventHandler(object sender, ProcessStatusChangedEventArgs e);

    /// <summary>
    /// NeverStarted is the default value, so a new ProcessManager starts with it and IsRunning is
    /// false.
    /// </summary>
    public enum E_ProcessStatus { NeverStarted, StandBy, Busy, Hidden, Exited, Starting, Stopping, Unknown, Running = StandBy, RIMInstance = Busy, Stopped = Exited }
}
