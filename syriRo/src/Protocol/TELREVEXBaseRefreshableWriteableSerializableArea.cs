/*
 * Keeps an area in an XML file and uses Status to track whether it needs saving. Load first
 * restores an "_old" backup left by an unfinished save, then parses the file and passes the root
 * element named after the runtime class to FromXElement. Save moves the current file aside, writes
 * ToXElement's output, then drops or restores that backup. Ordinary property changes mark the item
 * Modified, except while Loading. Compare, LoadAndCompare and SynchWithBoard check the refresh
 * driver before acting on the device.
 */
using System;
using System.IO;
using System.Xml.Linq;
using hStorageManagementPCL;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public abstract partial class TELREVEXBaseRefreshableWriteableSerializableArea : TELREVEXBaseRefreshableWriteableArea, IStorableBaseItem
    {
        #region Fileds

        /// <summary>
        /// Shared by every subclass; FullOldFilePath builds the backup name by replacing this text.
        /// </summary>
        protected static readonly String _FileExtension = ".xml";
        private String _FileName = "";
        private String _FilePath = "";
        /// <summary>
        /// ClassVersion is the version Save stamps into the file. OnFileClassVersion holds the
        /// version Load read or Save last wrote, and keeps its prior value when a loaded file has
        /// no ClassVersion element.
        /// </summary>
        private int _ClassVersion = 1;
        private int _OnFileClassVersion = 1;
        private E_SynchronizableItemStatus _Status;
        private DateTime _LatestItemStatusChangeDT = DateTime.Now;

        #endregion

        #region Properties

        /// <summary>
        /// Receives the element named after the runtime class, or null when the root has another
        /// name; returning false or throwing makes Load end with LoadedWithErrors.
        /// </summary>
        public abstract bool FromXElement(XElement pArgs);

        /// <summary>
        /// The returned element must be named ClassName, because Save appends ClassVersion to
        /// doc.Element(ClassName) and Load looks the root up by that name.
        /// </summary>
        public abstract XElement ToXElement();


        public E_SynchronizableItemStatus Status
        {
            get
            {
                return _Status;
            }

            set
            {
                try
                {
                    // Assigning the current value does nothing. A change notifies Status, stamps
                    // the time, and notifies SaveNeeded only when SaveNeeded flips: Loaded to
                    // Modified notifies it, but Added to Modified does not.
                    if (value != _Status)
                    {
                        var tempSaveNeeded = SaveNeeded;
                        _Status = value;
                        // The OnPropertyChanged override excludes "Status", so this notification
                        // cannot turn the new value into Modified.
                        OnPropertyChanged("Status");
                        LatestItemStatusChangeDT = DateTime.Now;
                        if (tempSaveNeeded != SaveNeeded)
                        {
                            OnPropertyChanged("SaveNeeded");
                        }
                    }
                }
                catch (Exception ex)
                {
                    _Log.Error("Run time error", ex);
                    throw;
                }
            }
        }
        public DateTime LatestItemStatusChangeDT
        {
            get { return _LatestItemStatusChangeDT; }
            set
            {
                if (value != _LatestItemStatusChangeDT)
                {
                    _LatestItemStatusChangeDT = value;
                    OnPropertyChanged("LatestItemStatusChangeDT");
                }
            }
        }

        public bool SaveNeeded
        {
            get
            {
                // NotFound counts as needing a save, so after Load finds no file, Save creates
                // one.
                return ((_Status == E_SynchronizableItemStatus.Added) || (_Status == E_SynchronizableItemStatus.Modified) || (_Status == E_SynchronizableItemStatus.NotFound));
            }
        }

        /// <summary>
        /// Neither path setter raises a property change, so renaming the file does not mark the
        /// item Modified.
        /// </summary>
        public String FileName
        {
            get
            {
                return _FileName;
            }

            set
            {
                if (value != _FileName)
                {
                    _FileName = value;
                }
            }
        }

        public String FilePath
        {
            get
            {
                return _FilePath;
            }

            set
            {
                if (value != _FilePath)
                {
                    _FilePath = value;
                }
            }
        }

        public String FullFilePath
        {
            get
            {
                return System.IO.Path.Combine(_FilePath, _FileName);
            }
        }

        public String FullOldFilePath
        {
            get
            {
                // For example, FileName "a.xml" gives the backup name "a_old.xml" in the same
                // folder.
                return System.IO.Path.Combine(_FilePath, _FileName.Replace(_FileExtension, "_old" + _FileExtension));
            }
        }

        public bool ExistFile
        {
            get { return Common.ExistsFile(FullFilePath); }
        }

        public bool ExistOldFile
        {
            get { return Common.ExistsFile(FullOldFilePath); }
        }

        public String ClassName
        {
            // GetType gives the runtime type, so each subclass uses its own class name as the XML
            // root and lookup key.
            get { return this.GetType().Name; }
        }

        public int ClassVersion
        {
            get { return _ClassVersion; }
            set
            {
                _ClassVersion = value;
            }
        }

        public int OnFileClassVersion
        {
            
            get { return _OnFileClassVersion; }
            set
            {
                _OnFileClassVersion = value;
            }
        }

        private bool _SynchWithBoardRequired;
        /// <summary>
        /// Only code in this assembly can set it; SynchWithBoard clears it once the driver reports
        /// the write executed.
        /// </summary>
        public bool SynchWithBoardRequired
        {
            get
            {
                return _SynchWithBoardRequired;
            }
            internal set
            {
                _SynchWithBoardRequired = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when there is no file (Status NotFound) or when the file parsed and
        /// FromXElement succeeded. Failing to restore a backup returns false without touching
        /// Status.
        /// </summary>
        public bool Load()
        {
            bool res = false;
            try
            {
                // An "_old" file is what Save leaves when it stops between moving the file aside
                // and its cleanup, so that copy replaces any current file before reading.
                if (ExistOldFile)
                {
                    res = true;
                    if (ExistFile)
                    {
                        try
                        {
                            Common.DeleteFile(FullFilePath);
                        }
                        catch
                        {
                            res = false;
                        }
                    }

                    if (res)
                    {
                        try
                        {
                            Common.MoveFile(FullOldFilePath, FullFilePath);
                        }
                        catch
                        {
                            res = false;
                        }
                    }
                }
                else
                {
                    res = true;
                }

                if (res)
                {
                    XDocument doc = null;
                    if (ExistFile)
                    {
                        // While Status is Loading, OnPropertyChanged does not mark the item
                        // Modified, so properties set by FromXElement leave the item clean.
                        Status = E_SynchronizableItemStatus.Loading;
                        using (TextReader tr = Common.GetStreamReader(FullFilePath))
                        {
                            try
                            {
                                doc = XDocument.Load(tr);
                            }
                            catch
                            {
                                res = false;
                            }
                        }

                        if (res)
                        {
                            try
                            {
                                // A missing root or ClassVersion element throws in this cast; the
                                // empty catch absorbs it and OnFileClassVersion keeps its prior
                                // value.
                                OnFileClassVersion = (int)doc.Element(ClassName).Element("ClassVersion");
                            }
                            catch
                            {
                                ;
                            }
                            res = LoadClassFromXDocument(doc);
                        }

                        if (res)
                        {
                            // Leaving Loading re-enables change tracking, and Loaded means
                            // SaveNeeded is false.
                            Status = E_SynchronizableItemStatus.Loaded;
                        }
                        else
                        {
                            Status = E_SynchronizableItemStatus.LoadedWithErrors;
                        }
                    }
                    else
                    {
                        Status = E_SynchronizableItemStatus.NotFound;
                    }

                    if (doc != null)
                    {
                        doc = null;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only an exception raised while Loading is turned into LoadedWithErrors; earlier
                // failures leave Status unchanged.
                res = false;
                if (_Status == E_SynchronizableItemStatus.Loading)
                {
                    Status = E_SynchronizableItemStatus.LoadedWithErrors;
                }
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        public virtual bool LoadClassFromXDocument(XDocument pXDoc)
        {
            bool res = false;
            try
            {
                res = this.FromXElement(pXDoc.Element(ClassName));
            }
            catch (Exception ex)
            {
                res = false;
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        /// <summary>
        /// Returns true when nothing needed saving or the document was written; either way Status
        /// ends as Loaded.
        /// </summary>
        public bool Save()
        {
            bool res = false;
            try
            {
                if (SaveNeeded)
                {
                    // The current file is moved to the backup path before writing, so a failed
                    // write can be rolled back below.
                    bool existNewVersion = ExistFile;
                    if (existNewVersion)
                    {
                        Common.MoveFile(FullFilePath, FullOldFilePath);
                    }
                    // A null document skips the write and leaves res false, which restores the
                    // backup when a file existed.
                    XDocument doc = GetXDocumentToSave();
                    if (doc != null)
                    {
                        OnFileClassVersion = ClassVersion;
                        if (doc.Element("ClassVersion") == null)
                        {
                            doc.Element(ClassName).Add(new XElement("ClassVersion", _ClassVersion));
                        }

                        using (TextWriter tw = Common.GetStreamWriter(FullFilePath))
                        {
                            try
                            {
                                doc.Save(tw);
                                res = true;
                            }
                            catch
                            {
                                ;
                            }
                        }
                    }

                    // On success the backup is deleted. On failure any partial file is removed and
                    // the backup is moved back, so the previous content remains.
                    if (existNewVersion)
                    {
                        if (res)
                        {
                            Common.DeleteFile(FullOldFilePath);
                        }
                        else
                        {
                            if (Common.ExistsFile(FullFilePath))
                            {
                                Common.DeleteFile(FullFilePath);
                            }
                            Common.MoveFile(FullOldFilePath, FullFilePath);
                        }
                    }
                }
                else
                {
                    res = true;
                }

                if (res)
                {
                    // Also runs when nothing needed saving, so a status such as LoadedWithErrors
                    // becomes Loaded.
                    SetAllSynchronized();
                }
            }
            catch (Exception ex)
            {
                res = false;
                _Log.Error("Runtime error", ex);
            }
            return res;
        }

        public void SetAllSynchronized()
        {
            try
            {
                Status = E_SynchronizableItemStatus.Loaded;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns null rather than throwing when ToXElement fails; Save treats that as a failed
        /// write.
        /// </summary>
        public virtual XDocument GetXDocumentToSave()
        {
            XDocument res = null;
            try
            {
                res = new XDocument(ToXElement());
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = null;
            }
            return res;
        }

        /// <summary>
        /// this method compares the current item with the correspondant on the microcontroller (if any), without loading anything localy
        /// </summary>
        public void Compare()
        {
            try
            {
                // Without a connected driver the call does nothing and reports nothing.
                if (RefreshDrv != null && RefreshDrv.IsConnected)
                {
                    Refresh();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// this method compares the current item with the correspondant on the microcontroller (if any), loading locally any existing correspondant item
        /// </summary>
        public void LoadAndCompare()
        {
            try
            {
                // Load also returns true when no file exists, so Compare still runs in that case.
                if (Load())
                {
                    Compare();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// this method writes the current item on the microcontroller (if connected) and clears the synch flag on success
        /// </summary>
        public void SynchWithBoard()
        {
            try
            {
                // The write is synchronous. If it is not executed or anything throws, the check
                // and the empty catch leave SynchWithBoardRequired as it was.
                if (RefreshDrv != null && RefreshDrv.IsConnected)
                {
                    if (RefreshDrv.WriteArea(this).CmdExecuted)
                    {
                        _SynchWithBoardRequired = false;
                    }
                }
            }
            catch
            {

            }
        }

        public override Object Clone()
        {
            return base.Clone();
        }

        public override bool OnPropertyChanged(String pPropertyName)
        {
            bool res = base.OnPropertyChanged(pPropertyName);
            // While Loading, no change marks the item Modified. Otherwise any non-empty name
            // except SaveNeeded, LatestItemStatusChangeDT, RefreshDrv and Status does:
            // "WriteOnChanges" sets Modified while "Status" does not, which stops the Status
            // setter from recursing.
            if (!Status.Equals(E_SynchronizableItemStatus.Loading))
                if (pPropertyName != null && !pPropertyName.Equals("") &&
                    !pPropertyName.Equals("SaveNeeded") &&
                    !pPropertyName.Equals("LatestItemStatusChangeDT") &&
                    !pPropertyName.Equals("RefreshDrv") &&
                    !pPropertyName.Equals("Status"))
                {
                    Status = E_SynchronizableItemStatus.Modified;
                }
            return res;
        }

        #endregion
    }
}
