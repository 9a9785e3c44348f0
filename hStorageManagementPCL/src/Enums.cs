namespace hStorageManagementPCL
{

    /// <summary>
    /// Sync state of an item; values run from New = 0 upward in declared order, so reordering
    /// shifts stored or mapped numbers.
    /// </summary>
    public enum E_SynchronizableItemStatus : int
    {
        /// <summary>
        /// ##### ATTENTION. MODIFICA IL CONTENUTO DELLE ENUM ### ATTENTION #####
        /// Se modifichi il vettore di chars nel metodo GetObjectStatusChar() !!!!!!!!!!
        /// </summary>
        New = 0
        , LoadingFrom
        , DefaultDataFileNotFound
        , LoadFailed
        , Modified
        , Synchronized
        // names used by the callers: the same states under other spellings ...
        , Syncronized = Synchronized
        , NewItem = New
        , Added = New
        , Loading = LoadingFrom
        , NotFound = DefaultDataFileNotFound
        , LoadedWithErrors = LoadFailed
        , RestoredDefaultData = DefaultDataFileNotFound
        , LoadedDefaultData = DefaultDataFileNotFound
        , Loaded = Synchronized
        // ... and states of their own
        , Unknown = Synchronized + 1
        , NotInitialized
        , Error
        , Sync
        , NotInSync
        , Outdated
        , Updating
        , Updated
        , ToBeUpdated
        , ToBeSentToHost
        , Implemented
        , ImplementationRequired
        , ConfigurationRequired
        , OnlyLocalHasTheItem
        , _ProcessingRestoredDefaultData
        , RestoredToDefaultAfterLoadFailed
        , skipNextChange
        , RegisterForOverWrite
    }


    /// <summary>
    /// Stat di caricamento dei parametri integrati di restrizione dati
    /// </summary>
    /// <remarks>si sfrutta la prima caratteristica che viene chiamata solo all'inizializzazione della applicazione.
    /// ##### ATTENTION. MODIFICA IL CONTENUTO DELLE ENUM ### ATTENTION #####
    /// Se modifichi il vettore di chars nel metodo GetObjectStatusChar() !!!!!!!!!!
    /// </remarks>
    public enum E_AdvancedDataValidationLoadStatus : int
    {
        /// <summary>
        /// Load progress of the advanced validation parameters; Undefined = 0 is the default before
        /// loading starts.
        /// </summary>
        Undefined = 0
        , None = Undefined
        , Started
        , Completed
    }

    /// <summary>
    /// Azione da invocare in presenza di un avviso 
    /// </summary>
    public enum E_AdvancedDataValidationThresholdRequiredActionType : int
    {
        /// <summary>
        /// Severity of a validation advice, ordered None = 0, Info, Warn, Error.
        /// </summary>
        None = 0
        , Info
        , Warn
        , @Error
        , ManageInfo = Info
        , ManageWarn = Warn
        , ManageError = @Error
    }





}
