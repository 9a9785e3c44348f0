/*
 * Keeps one canister's fill state (current level, last movement time, total steps and current
 * batch) and stores it as an XML file in a path supplied by the parent Canister. Every level view
 * (grams, percent, available amount, status) is derived from the CurrentLevel property. That
 * property applies the parent's settings and, for a shared-canister client, reads the level from
 * and pushes changes to the parent's owner (Parent.Parent.Parent) through event-args objects it
 * marks as handled. HaveDispensed and FillUp change the level and then Save, which writes a .tmp
 * file, reads it back to check it, and moves it over the main file. Load first finishes or
 * discards a leftover .tmp, then copies the file's fields in and runs ValidateData. The parent
 * must be set before settings-based members work: with no parent, GetSettings throws, and each
 * caller's catch handles it.
 */
using System;
using hDispenserInterfaces;
using System.Xml.Serialization;
using SelbeBex;
using System.Runtime.InteropServices;
using System.IO;

namespace VelvoVex
{
    /// <summary>
    /// CanisterLocalData class
    /// Creation date: 15/03/2013
    /// </summary>

    #region CLR Settings
    [ClassInterface(ClassInterfaceType.None), Guid("1D862AE8-E51A-69C7-944E-AABACAA4F938")]
    #endregion
    [Serializable()]
    public class CanisterLocalData: ComCanisterLocalDataInterface, ICloneable
    {
        /// <summary>
        /// One static logger serves all instances; Load, Save and ValidateData log every exception
        /// they catch under the same "Runtime error" message.
        /// </summary>
        private static readonly velveVex.ILog _Log = velveVex.LogManager.GetLogger("CanisterLocalData");
        
        #region Private members
        /// <summary>
        /// Supplies settings, association, circuit and file paths. The XML output does not include
        /// it because its property is XmlIgnore, so an instance built by the serializer has no
        /// parent until one is assigned.
        /// </summary>
        private Canister _Parent = null;

        /// <summary>
        /// Raw stored level in the same unit as the settings' Capacity and MinimumLevel. XML reads
        /// and writes it through the CurrentLevel property, not directly.
        /// </summary>
        private double _CurrentLevel= 0;
        /// <summary>
        /// The OLE Automation zero date marks "never moved". The elapsed-time methods compare
        /// against it and return zero when it matches.
        /// </summary>
        private DateTime _LastMovement=DateTime.FromOADate(0);
        private int _TotalSteps = 0;
        private string _CurrentBatch = "";

        /// <summary>
        /// Net level change made locally that the server has not yet accepted. Unaccepted changes
        /// add up: setting 50 to 45 and then to 47 with both sends unhandled leaves -3.
        /// </summary>
        [NonSerialized()]
        private double _SharedCurrentLevelChangedQuantity = 0;
        /// <summary>
        /// When this equals the trial time, the last server request succeeded. When they differ,
        /// the last request failed, and the getter uses the failed-retry interval instead.
        /// </summary>
        [NonSerialized()]
        private DateTime _LastSharedCurrentLevelRequestOk = DateTime.MinValue;
        /// <summary>
        /// Both timestamps start at MinValue and so are equal, which makes the first read of a
        /// shared client request the level from the server at once.
        /// </summary>
        [NonSerialized()]
        private DateTime _LastSharedCurrentLevelRequestTrial = DateTime.MinValue;
        #endregion

        #region Constructors
        /// <summary>
        /// The XmlSerializer needs this constructor. The new instance has no parent, so only the
        /// raw fields are usable.
        /// </summary>
        public CanisterLocalData()
        {}

        public CanisterLocalData(Canister pParent)
        {
            _Parent = pParent;
        }        
        #endregion

        #region Public properties
        //Not serialized
        [XmlIgnore]
        public Canister Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        public double CurrentLevel
        {
            get
            {
                double Result = 0;
                try
                {
                    // With no parent, GetSettings throws and the catch below returns the raw
                    // field. An always-available canister reports double.MaxValue, so every
                    // comparison against a minimum passes.
                    if (GetSettings().IsAlwaysAvailable)
                    {
                        Result = double.MaxValue;
                    }
                    else if (_Parent != null)
                    {
                        if(_Parent.IsSharedCanisterClient)
                        {
                            bool RequestCurrentLevelFromServer = false;
                            // Throttles server requests. After a success, the next request waits
                            // SharedCanisterRequestOkIntervalSeconds from that success. After a
                            // failure, it waits SharedCanisterRequestFailedIntervalSeconds from
                            // the failed trial. Reads in between return the cached field.
                            if(_LastSharedCurrentLevelRequestOk.Equals(_LastSharedCurrentLevelRequestTrial))
                            {
                                RequestCurrentLevelFromServer = (DateTime.Now-_LastSharedCurrentLevelRequestOk).TotalSeconds>=Utilities.SharedCanisterRequestOkIntervalSeconds;
                            }
                            else
                            {
                                RequestCurrentLevelFromServer = (DateTime.Now-_LastSharedCurrentLevelRequestTrial).TotalSeconds>=Utilities.SharedCanisterRequestFailedIntervalSeconds;
                            }                            
                            if(RequestCurrentLevelFromServer)
                            {
                                bool LevelFromServerOk = false;
                                double CurrentLevelFromServer = 0;
                                try
                                {                                
                                    if (_Parent.Parent != null && _Parent.Parent.Parent != null)
                                    {
                                        // The trial is stamped before asking. An unhandled request
                                        // or an exception therefore leaves Ok and Trial different,
                                        // which switches to the failed interval.
                                        _LastSharedCurrentLevelRequestTrial = DateTime.Now;
                                        SharedCanisterRequestEventArgs e = new SharedCanisterRequestEventArgs(_Parent.Circuit, GetSettings().SharedCanisterNumberOnServer,E_SharedCanisterRequestType.CurrentLevel);
                                        // The canister itself is the sender. The result is taken
                                        // only if some handler set Handled.
                                        _Parent.Parent.Parent.OnSharedCanisterRequest(_Parent, e);
                                        if(e.Handled)
                                        {
                                            CurrentLevelFromServer = e.RequestResult;
                                            LevelFromServerOk = true;
                                        }
                                    }
                                }
                                catch{}
                                // Copying the trial time into Ok makes the two equal again. The
                                // server value is written to the field directly, bypassing the
                                // setter, so it is not counted as a local change to send back.
                                if(LevelFromServerOk)
                                {
                                    _LastSharedCurrentLevelRequestOk = _LastSharedCurrentLevelRequestTrial;
                                    _CurrentLevel = CurrentLevelFromServer;
                                }
                            }
                            // When no request was made or the request failed, the last known level
                            // is returned.
                            Result = _CurrentLevel;
                        }
                        else
                        {
                            // A non-shared canister with no association reports 0, but the stored
                            // level is kept.
                            if(_Parent.Association.IsNotAssociated)
                            {
                                Result = 0;
                            }
                            else
                            {
                                Result = _CurrentLevel;
                            }
                        }                    
                    }
                    else
                    {
                        Result = _CurrentLevel;
                    }
                }
                catch
                {
                    Result = _CurrentLevel;
                }
                return Result;
            }
            set
            {
                // The change is measured against the raw field, before any clamping. For example,
                // a field of 40 set to 30 adds -10 to the pending quantity.
                _SharedCurrentLevelChangedQuantity += (value-_CurrentLevel);
                _CurrentLevel = value;
                if(_Parent != null)
                {
                    // The capacity limit applies only when a parent exists. With capacity 100,
                    // setting 120 stores 100, but the pending quantity already holds the full
                    // requested change.
                    if (_CurrentLevel > GetSettings().Capacity)
                    {
                        _CurrentLevel = GetSettings().Capacity;
                    }
                    if(_Parent.IsSharedCanisterClient)
                    {
                        // Only a nonzero pending change is sent. If no handler accepts it, it
                        // stays pending and is added to the next change before being sent again.
                        if(_SharedCurrentLevelChangedQuantity != 0)
                        {
                            try
                            {
                                if (_Parent.Parent != null && _Parent.Parent.Parent != null)
                                {
                                    SharedCanisterSendNeededEventArgs e = new SharedCanisterSendNeededEventArgs(_Parent.Circuit, GetSettings().SharedCanisterNumberOnServer,E_SharedCanisterSendNeededType.CurrentLevelChanged, _SharedCurrentLevelChangedQuantity);
                                    _Parent.Parent.Parent.OnSharedCanisterSendNeeded(_Parent, e);
                                    if (e.Handled)
                                    {                                        
                                        _SharedCurrentLevelChangedQuantity = 0;
                                    }
                                }
                            }
                            catch
                            { }
                        }
                    }
                }
                // The zero floor comes after the send. Setting a field of 5 to -3 sends -8 and
                // stores 0.
                if (_CurrentLevel < 0)
                {
                    _CurrentLevel = 0;
                }
            }
        }
        /// <summary>
        /// Shows the level multiplied by GetSw's factor. With factor 1.2, a level of 100 reads as
        /// 120, and setting 120 stores 120 / 1.2 = 100.
        /// </summary>
        [XmlIgnore]
        public double CurrentLevelG
        {
            get
            {
                try
                {
                    return CurrentLevel * GetSw(); 
                }
                catch(Exception E)
                {
                    throw E;
                }
            }
            set
            {
                try
                {
                    CurrentLevel = (value / GetSw());
                }
                catch (Exception E)
                {
                    throw E;
                }
            }        
        }
        /// <summary>
        /// The getter returns 100 for an always-available canister. Otherwise it returns level *
        /// 100 / Capacity, so 25 of 200 gives 12.5. Both directions need a parent for GetSettings.
        /// </summary>
        [XmlIgnore]
        public double CurrentLevelPerc
        {
            get 
            {
                if (GetSettings().IsAlwaysAvailable)
                {
                    return 100; 
                }
                else
                {
                    return (CurrentLevel * 100) / GetSettings().Capacity;
                }                
            }
            set
            {
                try
                {
                    // The setter clamps the input to 0..100, then converts to level units: 50% of
                    // capacity 200 stores 100, still passing through CurrentLevel's own clamping.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    if (value > 100)
                    {
                        value = 100;
                    }
                    if (value >= 0 && value <= 100)
                    {
                        CurrentLevel = (value * GetSettings().Capacity) / 100;
                    }
                }
                catch(Exception E)
                {
                    throw E;
                }
            }
        }

        /// <summary>
        /// Level above the minimum that may be dispensed, floored at zero. Level 30 with minimum 10
        /// gives 20, and level 8 gives 0.
        /// </summary>
        [XmlIgnore]
        public double AvailableLevel
        {
            get 
            {
                try
                {
                    Double Result = 0;
                    if (GetSettings().IsAlwaysAvailable)
                    {
                        Result = double.MaxValue;
                    }
                    else
                    {
                        Result = CurrentLevel - GetSettings().MinimumLevel;
                        if (Result < 0)
                        {
                            Result = 0;
                        }
                    }
                    return Result;
                }
                catch (Exception E)
                {
                    throw E;
                }
            }
        }

        /// <summary>
        /// LastMovement and TotalSteps have public setters so the XmlSerializer can restore them.
        /// Neither setter validates its value.
        /// </summary>
        public DateTime LastMovement
        {
            get { return _LastMovement; }
            set { _LastMovement = value; }
        }
        public int TotalSteps
        {
            get { return _TotalSteps; }
            set { _TotalSteps = value; }
        }
        /// <summary>
        /// The minimum is tested before the advise level, and both tests include equality. With
        /// minimum 10 and advise 50, level 10 is Alarm, 50 is Warning and 51 is Ok. Any exception,
        /// such as a missing parent, gives Unkown.
        /// </summary>
        [XmlIgnore]
        public E_CanisterLevelStatus LevelStatus
        {
            get
            {
                E_CanisterLevelStatus Result = E_CanisterLevelStatus.Unkown;
                try
                {
                    if (GetSettings().IsAlwaysAvailable)
                    {
                        Result = E_CanisterLevelStatus.Ok;
                    }
                    else if (CurrentLevel <= GetSettings().MinimumLevel)
                    {
                        Result = E_CanisterLevelStatus.Alarm;
                    }
                    else if (CurrentLevel <= GetSettings().AdviseLevel)
                    {
                        Result = E_CanisterLevelStatus.Warning;
                    }
                    else
                    {
                        Result = E_CanisterLevelStatus.Ok;
                    }
                }
                catch 
                {
                    Result = E_CanisterLevelStatus.Unkown;
                }
                return Result;
            }
        }
        public string CurrentBatch
        {
            get { return _CurrentBatch; }
            set { _CurrentBatch = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The level is decreased through the setter outside the try, so clamping and the
        /// shared-canister send apply, and any exception the setter itself throws reaches the
        /// caller. Steps, timestamp, external data and Save inside the try fail silently, and
        /// Save's result is ignored.
        /// </summary>
        public void HaveDispensed(double pMl, int pSteps)
        {
            CurrentLevel -= pMl;
            try
            {
                _TotalSteps += pSteps;
                _LastMovement = DateTime.Now;

                // For an external canister with external data, the same amount is also subtracted
                // from that data's InternalCurrentLevel.
                if (_Parent != null && _Parent.Settings != null && _Parent.Settings.IsExternal && _Parent.Settings.ExtData != null)
                {
                    _Parent.Settings.ExtData.InternalCurrentLevel -= pMl;
                }
                Save();
            }
            catch { }
        }
        public void HaveDispensed(double pMl)
        {
            HaveDispensed(pMl, 0);
        }        
        /// <summary>
        /// Dispensing zero with zero steps still stamps the movement time and saves.
        /// </summary>
        public void HaveDispensed()
        {
            HaveDispensed(0, 0);
        }
        public double FillUp(double pML)
        {
            return FillUp(pML, "");
        }
        /// <summary>
        /// The amount is added through the setter, so the capacity limit applies: capacity 100,
        /// level 80 plus 30 stores 100. The batch is replaced only by a non-empty value. The result
        /// is the getter's value, which may come from the server or be double.MaxValue.
        /// </summary>
        public double FillUp(double pML,string pCurrentBatch)
        {
            CurrentLevel += pML;            
            try
            {
                if (!string.IsNullOrEmpty(pCurrentBatch))
                {
                    CurrentBatch = pCurrentBatch;
                }
                Save();
            }
            catch { }
            return CurrentLevel;
        }
        public double FillUpG(double pG)
        {
            return FillUpG(pG, "");
        }  
        /// <summary>
        /// Grams are converted to level units and back with the same factor. With factor 2, 20 g
        /// adds 10 units, and a resulting level of 60 returns 120.
        /// </summary>
        public double FillUpG(double pG,string pCurrentBatch)
        {
            try
            {
                double sw = GetSw();
                return FillUp((pG / sw),pCurrentBatch) * sw;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// Does not call Save. With no parent, GetSettings throws inside the try, the level stays
        /// unchanged, and its current value is returned.
        /// </summary>
        public double SetLevelFull()
        {
            try
            {
                CurrentLevel = GetSettings().Capacity;
            }
            catch { }
            return CurrentLevel;
        }

        /// <summary>
        /// The batch is replaced before the level is set, so a failure to read settings still
        /// leaves the new batch in place. Does not call Save.
        /// </summary>
        public double SetLevelFull(string pCurrentBatch)
        {
            try
            {
                if (!string.IsNullOrEmpty(pCurrentBatch))
                {
                    CurrentBatch = pCurrentBatch;
                }
                CurrentLevel = GetSettings().Capacity;
            }
            catch { }
            return CurrentLevel;
        }
        /// <summary>
        /// Goes through the setter, so a shared client sends a change equal to minus the previous
        /// level. Does not call Save.
        /// </summary>
        public double SetLevelEmpty()
        {
            CurrentLevel = 0;
            return CurrentLevel;
        }
        public double SetLevelEmpty(string pCurrentBatch)
        {
            CurrentLevel = 0;
            if (!string.IsNullOrEmpty(pCurrentBatch))
            {
                CurrentBatch = pCurrentBatch;
            }
            return CurrentLevel;
        }
        /// <summary>
        /// Whole minutes rounded down, so a movement 90 s ago gives 1. Never moved gives 0, and a
        /// future LastMovement gives a negative value.
        /// </summary>
        public long MinutesFromLastMovement()
        {
            long Result = 0;

            try
            {
                if (_LastMovement == DateTime.FromOADate(0))
                {
                    Result = 0;
                }
                else
                {
                    Result = (long)Math.Floor((DateTime.Now-_LastMovement).TotalMinutes);
                }
            }
            catch
            {
                Result = 0;
            }
            return Result;
        }
        /// <summary>
        /// Uses the same sentinel and rounding rule as MinutesFromLastMovement, in milliseconds.
        /// </summary>
        public long MillisecondsFromLastMovement()
        {
            long Result = 0;

            try
            {
                if (_LastMovement == DateTime.FromOADate(0))
                {
                    Result = 0;
                }
                else
                {
                    Result = (long)Math.Floor((DateTime.Now - _LastMovement).TotalMilliseconds);
                }
            }
            catch
            {
                Result = 0;
            }
            return Result;
        }
        /// <summary>
        /// Uses the same sentinel and rounding rule, in whole seconds.
        /// </summary>
        public long SecondsFromLastMovement()
        {
            long Result = 0;

            try
            {
                if (_LastMovement == DateTime.FromOADate(0))
                {
                    Result = 0;
                }
                else
                {
                    Result = (long)Math.Floor((DateTime.Now - _LastMovement).TotalSeconds);
                }
            }
            catch
            {
                Result = 0;
            }
            return Result;
        }
        /// <summary>
        /// Returns a zero TimeSpan for the never-moved sentinel or on error. Otherwise it returns
        /// the exact elapsed time.
        /// </summary>
        public TimeSpan TimeFromLastMovement()
        {
            TimeSpan Result = new TimeSpan();

            try
            {
                if (_LastMovement == DateTime.FromOADate(0))
                {
                    Result = new TimeSpan();
                }
                else
                {
                    Result = DateTime.Now - _LastMovement;  
                }
            }
            catch
            {
                Result = new TimeSpan();
            }
            return Result;
        }
        public bool CanDispense()
        {
            return CanDispense(0);
        }
        /// <summary>
        /// Allowed only if the status is known and the level left after the draw stays strictly
        /// above the minimum. With level 30 and minimum 10, 19 is allowed (11 &gt; 10) but 20 is
        /// not (10 is not &gt; 10).
        /// </summary>
        public bool CanDispense(double pML)
        {
            bool Result = false;
            try
            {
                if (LevelStatus != E_CanisterLevelStatus.Unkown)
                {
                    if (GetSettings().IsAlwaysAvailable || CurrentLevel-pML > GetSettings().MinimumLevel)
                    {
                        Result = true;
                    }
                }
            }
            catch
            {
                Result = false;
            }
            return Result;
        }
        /// <summary>
        /// Returns true only when the main file was read and copied in, or when no file exists.
        /// ValidateData runs in every case, on whatever data is in memory.
        /// </summary>
        public bool Load()
        {
            bool Result = false;
            try
            {                
                try
                {
                    string XmlFileName = _Parent.GetXmlFullFileName(E_CanisterDataType.CanisterLocalData);
                    string XmlFileNameTmp = XmlFileName+".tmp";
                    XmlSerializer xmlSerializer = null;
                    bool TmpCorrectedSaveData = false;
                    // A leftover .tmp means a Save stopped between writing and moving. If it
                    // deserializes, it is taken as the newest data and moved over the main file.
                    // If not, it is deleted.
                    if (File.Exists(XmlFileNameTmp))
                    {
                        xmlSerializer = new XmlSerializer(typeof(CanisterLocalData));
                        using (StreamReader xmlTextReader = new StreamReader(XmlFileNameTmp))
                        {
                            try
                            {
                                if ((CanisterLocalData)xmlSerializer.Deserialize(xmlTextReader) != null)
                                {
                                    TmpCorrectedSaveData = true;
                                }
                            }
                            catch (Exception E)
                            {
                                _Log.Error("Runtime error",E);
                            }
                            xmlSerializer = null;
                        }
                        if (TmpCorrectedSaveData)
                        {
                            try
                            {
                                if (File.Exists(XmlFileName))
                                {
                                    File.Delete(XmlFileName);
                                }
                            }
                            catch (Exception E)
                            {
                                _Log.Error("Runtime error",E);
                            }
                            // Spins while the main file still exists, checking the elapsed time,
                            // so the move below does not meet the old file. If File.Move throws,
                            // the outer catch skips the main read and Load returns false.
                            DateTime S = DateTime.Now;
                            while (File.Exists(XmlFileName))
                            {
                                TimeSpan T = DateTime.Now - S;
                                if (T.Milliseconds >= 250)
                                {
                                    break;
                                }
                            }
                            File.Move(XmlFileNameTmp, XmlFileName);
                        }
                        else
                        {
                            try
                            {
                                File.Delete(XmlFileNameTmp);
                            }
                            catch (Exception E)
                            {
                                _Log.Error("Runtime error",E);
                            }
                        }
                    }
                    // A missing main file counts as success, and the in-memory values stay as they
                    // were.
                    if (File.Exists(XmlFileName))
                    {
                        xmlSerializer = new XmlSerializer(typeof(CanisterLocalData));
                        using (StreamReader xmlTextReader = new StreamReader(XmlFileName))
                        {
                            try
                            {
                                // The deserialized copy has no parent, so CloneInfoFrom takes only
                                // its four data fields into this instance, which keeps its own
                                // parent.
                                CanisterLocalData Data = (CanisterLocalData)xmlSerializer.Deserialize(xmlTextReader);
                                xmlTextReader.Close();
                                this.CloneInfoFrom(Data);
                                Data = null;
                                Result = true;
                            }
                            catch (Exception E)
                            {
                                _Log.Error("Runtime error",E);
                            }
                        }
                    }
                    else
                    {
                        // With no file to read, the defaults of a new instance stand: level 0,
                        // empty batch, never moved.
                        Result = true;
                    }
                }
                catch (Exception E)
                {
                    _Log.Error("Runtime error",E);
                }
                ValidateData();
            }
            catch (Exception E)
            {
                Result = false;
                _Log.Error("Runtime error",E);
            }            
            return Result;
        }
        /// <summary>
        /// Fixes impossible values in place: a negative level or step count becomes zero, a future
        /// movement time becomes now, and a null batch becomes empty. It does not enforce the
        /// capacity limit.
        /// </summary>
        public bool ValidateData()
        {
            bool Result = false;
            try
            {
                if (_CurrentLevel < 0)
                {
                    _CurrentLevel = 0;
                }
                if (_LastMovement > DateTime.Now)
                {
                    _LastMovement = DateTime.Now;
                }
                if (_TotalSteps < 0)
                {
                    _TotalSteps = 0;
                }
                if (_CurrentBatch == null)
                {
                    _CurrentBatch = "";
                }
                Result = true;
            }
            catch (Exception E)
            {
                Result = false;
                _Log.Error("Runtime error", E);
            }
            return Result;
        }
        public bool Save()
        {
            bool Result = false;
            try
            {
                // With no parent or an empty path, nothing is written and the method returns
                // false.
                if (_Parent != null)
                {
                    string Path = _Parent.GetXmlPath(E_CanisterDataType.CanisterLocalData);
                    if (Path != "")
                    {                        
                        string XmlFileName = _Parent.GetXmlFullFileName(E_CanisterDataType.CanisterLocalData);
                        string XmlFileNameTmp = XmlFileName + ".tmp";
                        if (!Directory.Exists(Path))
                        {
                            Directory.CreateDirectory(Path);
                        }
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(CanisterLocalData));
                        int CorrectSaveCount = 0;
                        bool CorrectSaveData = false;
                        // Makes up to three attempts. The count rises only on a failed write or a
                        // failed read-back, and each attempt first sleeps 75 ms and deletes any
                        // stale .tmp.
                        while (!CorrectSaveData && CorrectSaveCount<3)
                        {
                            System.Threading.Thread.Sleep(75);
                            try
                            {
                                if (File.Exists(XmlFileNameTmp))
                                {
                                    File.Delete(XmlFileNameTmp);
                                }
                            }
                            catch (Exception E)
                            {
                                _Log.Error("Runtime error",E);
                            }
                            using (StreamWriter xmlTextWriter = new StreamWriter(XmlFileNameTmp))
                            {
                                try
                                {
                                    // Serialization reads the public properties, so the stored
                                    // level is what the CurrentLevel getter returns. That is
                                    // double.MaxValue for an always-available canister, and a
                                    // shared client may query the server at this point.
                                    xmlSerializer.Serialize(xmlTextWriter, this);
                                    xmlSerializer = null;//Quito la referencia al XmlSerializer para mejorar la respuesta del recolector de basura
                                    xmlTextWriter.Close();
                                    CorrectSaveData = true;
                                }
                                catch (Exception E)
                                {
                                    _Log.Error("Runtime error",E);
                                    CorrectSaveCount++;
                                    if (xmlSerializer != null)
                                    {
                                        xmlSerializer = null;//Quito la referencia al XmlSerializer para mejorar la respuesta del recolector de basura
                                    }
                                }                                
                            }
                            // The write counts only if the .tmp reads back as a CanisterLocalData.
                            // A file that fails to parse counts as a failed attempt.
                            if (CorrectSaveData)
                            {
                                xmlSerializer = new XmlSerializer(typeof(CanisterLocalData));
                                using (StreamReader xmlTextReader = new StreamReader(XmlFileNameTmp))
                                {
                                    try
                                    {
                                        CorrectSaveData = ((CanisterLocalData)xmlSerializer.Deserialize(xmlTextReader)) != null;
                                    }
                                    catch(Exception E)
                                    {
                                        _Log.Error("Runtime error",E);
                                        CorrectSaveData = false;
                                    }
                                }
                                if (!CorrectSaveData)
                                {
                                    CorrectSaveCount++;
                                }
                            }
                        }
                        // The main file is replaced only after a verified .tmp exists, so a crash
                        // before the move leaves the .tmp for Load to recover.
                        if (CorrectSaveData)
                        {
                            if (File.Exists(XmlFileName))
                            {
                                File.Delete(XmlFileName);
                            }
                            DateTime S = DateTime.Now;
                            while (File.Exists(XmlFileName))
                            {
                                TimeSpan T = DateTime.Now - S;
                                if (T.Milliseconds >= 250)
                                {
                                    break;
                                }
                            }
                            File.Move(XmlFileNameTmp, XmlFileName);
                        }
                        else
                        {
                            // If every attempt fails, the .tmp file is deleted and the main file
                            // is kept, so the next Load uses the last good data.
                            if (File.Exists(XmlFileNameTmp))
                            {
                                File.Delete(XmlFileNameTmp);
                            }
                        }
                        Result = CorrectSaveData;
                    }
                }
            }
            catch (Exception E)
            {
                _Log.Error("Runtime error",E);
                Result = false;
            }
            return Result;
        }
        /// <summary>
        /// The source is read through its public properties. For a parentless copy made by
        /// deserialization, the CurrentLevel getter falls into its catch and returns the raw field.
        /// A null source throws to the caller.
        /// </summary>
        public void CloneInfoFrom(CanisterLocalData pSource)
        {
            try
            {
                _CurrentLevel = pSource.CurrentLevel;
                _LastMovement = pSource.LastMovement;
                _TotalSteps = pSource.TotalSteps;
                _CurrentBatch = pSource.CurrentBatch;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Throws when there is no parent. Most callers rely on their own catch to turn this into a
        /// default result.
        /// </summary>
        private CanisterSettings GetSettings()
        {
            try
            {
                return _Parent.Settings;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// Returns 1 when there is no parent or when ColorantSW is zero or negative. This keeps the
        /// divisions in the gram setter and FillUpG from using a zero or negative divisor.
        /// </summary>
        private double GetSw()
        {
            try
            {
                double Result = 1;
                if (_Parent != null)
                {
                    Result = _Parent.Association.ColorantSW;
                    if (Result <= 0)
                    {
                        Result = 1;
                    }
                }
                return Result;
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        #endregion
        #region Public method to use in com (in com an OADate is needed for DateTime)
        /// <summary>
        /// For COM clients, the movement time is an OADate double: the integer part is the day and
        /// the fraction is the time of day.
        /// </summary>
        public double GetLastMovementDateTimeInDouble()
        {
            try
            {
                return _LastMovement.ToOADate();
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// The cast truncates, keeping only the day part of the OADate.
        /// </summary>
        public int GetLastMovementDateInInt()
        {
            try
            {
                return (int)_LastMovement.ToOADate();
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// Subtracts the day part, leaving the time-of-day fraction. An OADate ending in .75 gives
        /// 0.75, which is 18:00.
        /// </summary>
        public double GetLastMovementTimeInDouble()
        {
            try
            {
                return (_LastMovement.ToOADate() - (double)GetLastMovementDateInInt());
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        public void SetLastMovementDateTimeFromDouble(double pAODateTime)
        {
            try
            {
                _LastMovement = DateTime.FromOADate(pAODateTime);
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        /// <summary>
        /// Rebuilds the time from the separate day and fraction parts that the two getters above
        /// return.
        /// </summary>
        public void SetLastMovementDateTimeFromIntAndDouble(int pAODate, double pAOTime)
        {
            try
            {
                _LastMovement = DateTime.FromOADate((double)pAODate + pAOTime);
            }
            catch (Exception E)
            {
                throw E;
            }
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Creates a new object that is a copy of this instance
        /// </summary>
        /// <returns>A new object that is a copy of this instance</returns>
        public Object Clone()
        {
            // Makes a shallow copy. The copy shares the same parent and also carries the pending
            // shared change and both request timestamps.
            return MemberwiseClone();
        }
        #endregion
    }
}
