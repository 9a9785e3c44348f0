using System;
using System.Xml.Linq;
using System.ComponentModel;
using System.IO;

namespace hStorageManagementPCL
{
    /// <summary>
    /// <para>Esta clase es la base para almacenar objetos (y sus hijos) en un fichero de tipo XML.</para>
    /// <para>Para ser almacenada requiere tener implementada la interfaz IXElementSerializableItem.</para>
    /// <para>Cuando un item ha sido cargado o guardado los items hijos del mismo que implementen la interfaz ISynchronizableBaseItem pasarán a estar en estado Synchronized.</para> 
    /// </summary>
    /// <typeparam name="T">Parametrized type associated to the Childs property</typeparam>
    public abstract class hStorableBaseItem<T> : hSynchronizableBaseItem<T>, IStorableBaseItem, INotifyPropertyChanged where T : ISynchronizableBaseItem
    {
        #region Constructor        
        /// <summary>Constructor de la clase</summary>
        public hStorableBaseItem() : base() { }
        #endregion

        #region Persistent properties
        /// <summary>Nombre del fichero de almacenaje de la información</summary>
        public string FileName
        {
            get => _FileName;
            set
            {
                if (value != _FileName)
                {
                    _FileName = value;
                }
            }
        }
        private string _FileName = "";

        /// <summary>Path de almacenaje del fichero</summary>
        public virtual string FilePath
        {
            get => _FilePath;
            set
            {
                if (value != _FilePath)
                {
                    _FilePath = value;
                }
            }
        }
        private string _FilePath = "";

        /// <summary>Path and file name</summary>
        public string FullFilePath { get => Path.Combine(_FilePath, _FileName); }

        /// <summary>Old full file path</summary>
        public string FullOldFilePath { get => Path.Combine(_FilePath, _FileName.Contains(_FileExtension) ? _FileName.Replace(_FileExtension, "_old" + _FileExtension) : _FileName + "_old"); }
        
        /// <summary>Exist the file?</summary>
        public bool ExistFile { get => Common.ExistsFile(FullFilePath); }

        /// <summary>Exist OldFile file?</summary>
        public bool ExistOldFile { get => Common.ExistsFile(FullOldFilePath); }

        /// <summary>Class version number for backup purposes</summary>
        public int ClassVersion { get => _ClassVersion; set { _ClassVersion = value; } }
        private int _ClassVersion = 1;

        /// <summary>Class version number loaded on file</summary>
        public int OnFileClassVersion { get => _OnFileClassVersion; set { _OnFileClassVersion = value; } }
        private int _OnFileClassVersion = 1;
             
        /// <summary>Indicates if the data has been resettet to defaul values because load file has failed.</summary>
        public bool AutomaticallyRestoredToDefault
        {
            get => _AutomaticallyRestoredToDefault;
            protected set
            {
                if (value != _AutomaticallyRestoredToDefault)
                {
                    _AutomaticallyRestoredToDefault = value;
                    OnPropertyChanged(nameof(AutomaticallyRestoredToDefault));
                }
            }
        }
        private bool _AutomaticallyRestoredToDefault = false;
                
        /// <summary>Indicates or defines if the data must be resettet to defaul values because load file has failed.</summary>
        public bool RestoreToDefaultDataIfLoadFailed
        {
            get => _RestoreToDefaultDataIfLoadFailed;
            set
            {
                if (value != _RestoreToDefaultDataIfLoadFailed)
                {
                    _RestoreToDefaultDataIfLoadFailed = value;
                    OnPropertyChanged(nameof(RestoreToDefaultDataIfLoadFailed));
                }
            }
        }
        private bool _RestoreToDefaultDataIfLoadFailed = false;
        #endregion

        #region Serialize / DeserializeToXML methods

        #region Load and Save to File

        /// <summary>Load the the items from the XML file defined in the item</summary>
        /// <returns>Returns true if load has succeed</returns>
        public virtual bool Load()
        {
            // Return value starts false and is only set true by the recovery branches; any
            // unhandled exception below ends in false.
            var _Return = false;
            try
            {
                var _XDocLoaded = (XDocument)null;
                var _ReadFileToLoad = true;
                //En primer lugar comprobamos si existe el fichero antiguo => esto siginifica que en el último guardado de datos a disco en algún punto se perdió el fichero original => restauraremos el fichero antigüo
                if (ExistOldFile)
                {
                    // Provisionally true; it is cleared only if the current file fails to parse or
                    // the backup cannot be deleted.
                    _Return = true; // Existe el fichero antigüo
                    if (ExistFile) //Si existe el fichero original comprobamos si es correcto
                    {
                        using (TextReader _TextReader = Common.GetStreamReader(FullFilePath))
                        {
                            try
                            {
                                _XDocLoaded = XDocument.Load(_TextReader);
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                _Return = false;
                            }
                        }

                        //Si el fichero es correcto eliminamos el fichero antiguo
                        if (_Return)
                        {
                            // The document already parsed here is reused below, so the file is not
                            // read twice.
                            _ReadFileToLoad = false;
                            try
                            {
                                Common.DeleteFile(FullOldFilePath);
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                _Return = false;
                            }
                        }
                        else //Si el fichero original no es correcto lo eliminamos!
                        {
                            //Eliminamos el archivo original corrupto y restaurarmos el archivo antiguo
                            try
                            {
                                // The corrupt file must be removed first because RestoreBackupFile
                                // moves the backup onto FullFilePath.
                                Common.DeleteFile(FullFilePath);
                                _Return = true;//Cuenta como que la función ha terminado correctamente
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                                _Return = false;
                            }
                            if (_Return)//Si se ha eliminado correctamente el archivo corrupto 
                                _Return = RestoreBackupFile();
                        }
                    }
                    else //el fichero original NO existe y el antiguo SI => restauraremos el fichero antiguo
                    {
                        // The result is ignored, so _Return stays true and loading continues
                        // whether or not the backup was moved back.
                        RestoreBackupFile();
                    }
                }
                else //Si el fichero antiguo NO existe damos por buena la carga para que se cree posteriormente el fichero (si existe el fcihero lo cargaremos y sino crearemos uno con los datos por defecto)
                {
                    // With no backup, the normal path runs: load the file if present, otherwise
                    // fall back to default data.
                    _Return = true;//Cuenta como que la función ha terminado correctamente
                }

                //Si hemos cargado correctamente el item que contiene los parámetros de validación de datos avanzada "realTime" lo pasamos a los items para que sepan que tiene que hacerse la tarea de validación.
                if (_Return)
                {
                    // Called once with false before reading and again with true after, even when
                    // the class load fails, so validation items always get the second pass.
                    LoadAdvancedDataValidationItems(false);
                    if (ExistFile) //Si existe el fichero lo cargamos
                    {
                        Status = E_SynchronizableItemStatus.LoadingFrom;
                        if (_ReadFileToLoad)
                        {
                            using (TextReader _TextReader = Common.GetStreamReader(FullFilePath))
                            {
                                try
                                {
                                    _XDocLoaded = XDocument.Load(_TextReader);
                                }
                                catch (Exception ex)
                                {
                                    _Log.Error("Runtime error", ex);
                                    _Return = false;
                                }
                            }
                        }

                        //Si se obtiene el XDocument correctamente proseguimos con la carga
                        if (_Return)
                        {
                            try
                            {
                                //Carga de la versión del fichero guardado en disco
                                OnFileClassVersion = (int)_XDocLoaded.Element(ClassName).Element("ClassVersion");
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                            }
                            // This result, not the version read, decides whether the item is
                            // marked synchronized.
                            _Return = LoadClassFromXDocument(_XDocLoaded);
                            // => Aunque la carga falle posteriormente validamos los datos
                            LoadAdvancedDataValidationItems(true);
                        }

                        //La carga ha sido realiza correctamente?
                        if (_Return) //Si la carga ha sido realiza correctamente indicamos que los datos ya estan sincronizados
                        {
                            SetAllSynchronized();
                        }
                        else
                        {
                            Status = E_SynchronizableItemStatus.LoadFailed;
                            //En caso de fallo si tenemos definida la propiedad RestoreToDefaultDataIfLoadFailed a true se cargarán los datos por defecto.
                            if (RestoreToDefaultDataIfLoadFailed)
                            {
                                RestoreAutomaticallyDataToDefault();
                                // Load reports success only if the corrupt file was actually moved
                                // aside; if the file is gone or the move throws, it stays false.
                                _Return = AutomaticallyRestoredToDefault; //según el resultado de la restauración el método habrá cumplido con su objetivo o no.
                            }
                        }
                    }
                    else //Si el fichero no existe cargamos los datos por defecto. El item queda en estado "DefaultDataFileNotFound"
                    {
                        // No file on disk is not a failure: defaults are loaded and Load returns
                        // true so the next Save creates the file.
                        RefreshDefaultData();
                        Status = E_SynchronizableItemStatus.DefaultDataFileNotFound;
                    }

                    //Eliminamos el elemento XML que contiene a los parámetros si es que lo hemos creado
                    if (_XDocLoaded != null)
                        _XDocLoaded = null;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }
            return _Return;
        }

        /// <summary>Load the the items from the XML object defined in the item</summary>
        /// <returns>Returns true if load has succeed</returns>
        public virtual bool LoadClassFromXDocument(XDocument pXDoc)
        {
            var _Return = false;
            try
            {
                _Return = FromXElement(pXDoc.Element(ClassName));
            }
            catch (Exception ex)
            {
                _Return = false;
                _Log.Error("Runtime error", ex);
            }
            return _Return;
        }

        /// <summary>Save the item settings in the XML file defined in the item</summary>
        public virtual bool Save()
        {
            var _Return = false;
            try
            {
                //Sólo guardamos si hay cambios
                if (SaveNeeded)
                {
                    //En primer lugar comprobamos si existe el fichero para poder copiar el original en caso de fallo
                    var _FileExists = ExistFile;
                    if (_FileExists)
                    {
                        // The current file is moved to the backup name before writing, so a crash
                        // mid-write leaves the backup for Load to restore.
                        Common.MoveFile(FullFilePath, FullOldFilePath);
                    }

                    var _XDocToSave = GetXDocumentToSave();
                    if (_XDocToSave != null)
                    {
                        this.OnFileClassVersion = this.ClassVersion; // Establecer el número de version guardado en fichero
                        // This looks for ClassVersion at document level, where it never sits under
                        // the root, so the check is always true and the element is added whenever
                        // the document has ClassName as its root.
                        if (_XDocToSave.Element("ClassVersion") == null)
                            _XDocToSave.Element(ClassName).Add(new XElement("ClassVersion", _ClassVersion)); //Añadimos el número de version al XDocument

                        //Guardamos en el fichero los datos.
                        using (TextWriter _TextWriter = Common.GetStreamWriter(FullFilePath))
                        {
                            try
                            {
                                _XDocToSave.Save(_TextWriter);
                                _Return = true;
                            }
                            catch (Exception ex)
                            {
                                _Log.Error("Runtime error", ex);
                            }
                        }
                    }

                    //Si existía fichero y hemos guardado el fichero eliminamos el fichero anterior ya que no nos hará falta. 
                    if (_FileExists)
                    {
                        // The backup is deleted only after a successful write; on failure the
                        // partial file is removed and the backup moved back into place.
                        if (_Return)
                        {
                            Common.DeleteFile(FullOldFilePath);
                        }
                        else
                        {
                            //Si hay fallo (la función va a retornar false) eliminamos el archivo guardado con los datos no correctos
                            if (Common.ExistsFile(FullFilePath))
                                Common.DeleteFile(FullFilePath);
                            //Si el fichero Original existia restaurarmos el antiguo
                            Common.MoveFile(FullOldFilePath, FullFilePath);
                        }
                    }

                }
                else
                {
                    _Return = true;
                }
                //En caso de que el guardado del archivo vaya bien marcaremos el archivo como sincronizado con ello.
                if (_Return)
                {
                    SetAllSynchronized();
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }

            return _Return;
        }

        /// <summary>Returns an XDocument with the data to save</summary>
        /// <remarks>Overridable function</remarks>
        public virtual XDocument GetXDocumentToSave()
        {
            XDocument _Return = null;
            try
            {
                // Derived classes that leave ToXElement returning null produce a document with no
                // root, and Save then fails.
                _Return = new XDocument(ToXElement());
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = null;
            }
            return _Return;
        }
        #endregion

        #region RestorePreviousFilesAndData
        /// <summary>Se encarga de restaruar un archivo que ha impedido cargar bien un item</summary>
        private bool RestoreBackupFile()
        {
            var _Return = false;
            try
            {
                // En un primer lugar intentamos copiar el archivo anterior, el cual contiene la información correcta
                try
                {
                    // Moving the backup onto the main path is the preferred recovery; it fails if
                    // FullFilePath still exists.
                    Common.MoveFile(FullOldFilePath, FullFilePath);
                    _Return = true;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    _Return = false;
                }

                // En caso de que no haya funcionado intentamos borrar el archivo anterior para que el programa intente cargar uno nuevo por defecto
                if (!_Return)
                {
                    try
                    {
                        // If the move failed, deleting the backup still counts as success so the
                        // next Load creates a default file instead of retrying recovery.
                        Common.DeleteFile(FullOldFilePath);
                        _Return = true;
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                    }
                }

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = false;
            }
            return _Return;
        }

        /// <summary>Se mueve el fichero corrupto a un fichero con la fecha y hora en su nombre</summary>
        private void RestoreAutomaticallyDataToDefault()
        {
            try
            {
                if (Common.ExistsFile(FullFilePath))
                {
                    var _DateTimeNow = DateTime.Now;
                    // Timestamp plus milliseconds keeps repeated failures from colliding; "hh" is
                    // a 12-hour clock, so morning and afternoon failures differ only by the
                    // millisecond part. For example, "data.xml" at 15:04:05.123 becomes
                    // "data_20XXMMDD.030405.123.xml".
                    var _LocalFullFileName = FileName.Replace(_FileExtension, $"_{_DateTimeNow.ToString("yyyyMMdd.hhmmss")}.{_DateTimeNow.Millisecond}{_FileExtension}");
                    string _LocalFullFilePathMoved;
                    // Movemos el fichero original a un fichero renombrado en el mismo directorio
                    _LocalFullFilePathMoved = Path.Combine(FilePath, _LocalFullFileName);
                    Common.MoveFile(FullFilePath, _LocalFullFilePathMoved);
                    RefreshDefaultData();
                    _Log.Warn($"Unable to load file {FullFilePath}. Default data loaded (corrupted file moved to {_LocalFullFilePathMoved})");
                    // Set only when the corrupt file was moved; Load uses this flag as its return
                    // value.
                    AutomaticallyRestoredToDefault = true;
                    // The data is reset to defaults above; callers rely on this status to treat the
                    // item as if no file existed.
                    Status = E_SynchronizableItemStatus.DefaultDataFileNotFound;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #endregion

        #region Methods to override

        /// <summary>See specifications in base class!!!</summary> 
        public virtual bool FromXElement(XElement pArgs)
        {
            // Default returns false so a subclass that does not override loading always makes Load
            // fail.
            return false;
        }

        /// <summary>See specifications in base class!!!</summary>        
        public virtual XElement ToXElement()
        {
            return null;
        }

        #endregion

        #region Stored file extension
        /// <summary>File extension</summary>
        protected static readonly string _FileExtension = ".xml";
        #endregion
    }

    /// <summary>
    /// <para>Esta clase es la base para almacenar objetos (y sus hijos) en un fichero de tipo XML.</para>
    /// <para>Para ser almacenada requiere tener implementada la interfaz IXElementSerializableItem.</para>
    /// <para>Cuando un item ha sido cargado o guardado los items hijos del mismo que implementen la interfaz ISynchronizableBaseItem pasarán a estar en estado Synchronized.</para> 
    /// </summary>
    public class hStorableBaseItem : hStorableBaseItem<ISynchronizableBaseItem>
    {
        #region Constructor        
        /// <summary>Constructor de la clase</summary>
        public hStorableBaseItem() : base() { }
        #endregion
    }

}
