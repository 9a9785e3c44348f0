/*
 * Holds one log line of seven tab-separated columns (date, time, family, type, information,
 * addition, OLE Automation date), both as raw strings and as typed values. LoadLogRow splits and
 * trims the raw line, derives the date, family, type and demo flag, then lets a subclass read its
 * own fields through OnProcessingAdditionalInformation. CalculateLogRow goes the other way: it
 * rebuilds the columns and the line from the typed values, with OnCalculatingAdditionalInformation
 * letting the subclass write its fields. ToCastedClass turns a generic row into the subclass for
 * its family; that subclass's constructor copies every field through GetFromLogRowBase and then
 * runs the subclass hook.
 */
using System;

namespace EvsaBex
{
    public class LogRowBase : ICloneable
    {
        #region Class members definitions
        protected bool _DemoMode;

        /// <summary>
        /// The date and _OADate stay at these reset values when neither date source in LoadLogRow
        /// parses.
        /// </summary>
        protected DateTime _Date = DateTime.MinValue;

        protected E_TWLogFamily _Family = E_TWLogFamily.Unknown;
        protected E_TWLogType _Type = E_TWLogType.Unknown;

        protected double _OADate = -1d;

        protected string _OnFileRow = "";
        protected string _OnFileDate = "";
        protected string _OnFileTime = "";
        protected string _OnFileFamily = "";
        protected string _OnFileType = "";
        protected string _OnFileInformation = "";
        protected string _OnFileAddition = "";
        protected string _OnFileOADate = "";
        #endregion

        #region Initializers

        public LogRowBase() : base()
        {
        }

        /// <summary>
        /// Parses the line at construction and discards any exception, leaving the row with
        /// whatever fields were set before the failure.
        /// </summary>
        public LogRowBase(string pOnFileRow) : this()
        {
            try
            {
                LoadLogRow(pOnFileRow);
            }
            catch
            {
            }
        }

        #endregion

        #region Public properties
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
            }
        }

        public E_TWLogFamily Family
        {
            get { return _Family; }
            set
            {
                _Family = value;
            }
        }

        public E_TWLogType Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
            }
        }

        public bool DemoMode
        {
            get { return _DemoMode; }
            set { _DemoMode = value; }
        }

        public double OADate
        {
            get { return _OADate; }
            set { _OADate = value; }
        }

        public string OnFileRow
        {
            get { return _OnFileRow; }
            set { _OnFileRow = value; }
        }

        public string OnFileDate
        {
            get { return _OnFileDate; }
            set { _OnFileDate = value; }
        }

        public string OnFileTime
        {
            get { return _OnFileTime; }
            set { _OnFileTime = value; }
        }

        public string OnFileFamily
        {
            get { return _OnFileFamily; }
            set { _OnFileFamily = value; }
        }

        public string OnFileType
        {
            get { return _OnFileType; }
            set { _OnFileType = value; }
        }

        public string OnFileInformation
        {
            get { return _OnFileInformation; }
            set { _OnFileInformation = value; }
        }

        public string OnFileAddition
        {
            get { return _OnFileAddition; }
            set { _OnFileAddition = value; }
        }

        public string OnFileOADate
        {
            get { return _OnFileOADate; }
            set { _OnFileOADate = value; }
        }

        /// <summary>
        /// True when Common reports the family as having enumerated types and the type is known.
        /// Only then does CalculateLogRow write the type column from the enum; otherwise the column
        /// keeps the string the subclass set.
        /// </summary>
        public bool HasCodifiedType
        {
            get { return Common.HasCodifiedType(_Family) && _Type != E_TWLogType.Unknown; }
        }
        #endregion

        #region Virtual methods
        /// <summary>
        /// Shallow copy: reference fields, such as a list held by a subclass, are shared between
        /// the original and the clone.
        /// </summary>
        public virtual object Clone()
        {
            try
            {
                return MemberwiseClone();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Parses _OnFileRow, which LoadLogRow(string) sets first. Missing trailing columns stay
        /// empty, and columns beyond the seventh are ignored.
        /// </summary>
        public void LoadLogRow()
        {
            try
            {
                // ResetAll clears every column string, and every column present is
                // overwritten below.
                ResetAll();

                // _OnFileRow must not be null here.
                string[] Columns = _OnFileRow.Split('\t');

                // Trimmo tutto
                for (int I = 0; I < Columns.Length; I++)
                {
                    Columns[I] = Columns[I].Trim();
                }

                if (Columns.Length > 0)
                {
                    _OnFileDate = Columns[0];
                }
                if (Columns.Length > 1)
                {
                    _OnFileTime = Columns[1];
                }
                if (Columns.Length > 2)
                {
                    _OnFileFamily = Columns[2];
                }
                if (Columns.Length > 3)
                {
                    _OnFileType = Columns[3];
                }
                if (Columns.Length > 4)
                {
                    _OnFileInformation = Columns[4];
                }
                if (Columns.Length > 5) 
                {
                    _OnFileAddition = Columns[5];
                }
                if (Columns.Length > 6)
                {
                    _OnFileOADate = Columns[6]; 
                }


                bool HasDate = false;
                #region Cerco di arrivare alla data ed ora
                // The OADate column wins when it parses. Commas become dots, so a value written as
                // "45000,5" reads as 45000.5, which is half a day past midnight.
                if (_OnFileOADate != "")
                {
                    try
                    {
                        _OADate = double.Parse(_OnFileOADate.Replace(',', '.'), SelbeBex.Statics.StringConversions.NFI);
                        _Date = DateTime.FromOADate(_OADate);
                        HasDate = true;
                    }
                    catch
                    {
                    }
                }
                // Fallback: the date and time columns are parsed with the current culture and
                // added together, and OADate is derived from the result so both stay in step.
                if (!HasDate)
                {
                    if (_OnFileDate != "" && _OnFileTime != "")
                    {
                        try
                        {
                            _Date = DateTime.Parse(_OnFileDate).Add(TimeSpan.Parse(_OnFileTime));
                            HasDate = true;
                            _OADate = _Date.ToOADate();
                        }
                        catch
                        {
                        }
                    }
                }
                #endregion


                #region Ricavo la famiglia
                if (_OnFileFamily != "")
                {
                    try
                    {
                        // The name match is case-insensitive. An unrecognised name leaves the
                        // family Unknown, which later makes ToCastedClass return a plain clone.
                        _Family = (E_TWLogFamily)Enum.Parse(typeof(E_TWLogFamily), _OnFileFamily, true);
                    }
                    catch
                    {
                        _Family = E_TWLogFamily.Unknown;
                    }
                }
                #endregion

                // The type column is parsed as an enum only for families that Common marks as
                // codified; for the others the raw string stays for the subclass hook to read.
                if (_OnFileType != "" && Common.HasCodifiedType(_Family))
                {
                    try
                    {
                        _Type = (E_TWLogType)Enum.Parse(typeof(E_TWLogType), _OnFileType, true);
                    }
                    catch
                    {
                        _Type = E_TWLogType.Unknown;
                    }
                }
                if (_OnFileAddition != "")
                {
                    // Case-insensitive test for the marker. When it is found, the marker is
                    // removed so the addition holds only data for the subclass to parse, and
                    // CalculateLogRow appends it again.
                    _DemoMode = _OnFileAddition.ToUpper().Contains("-DEMOMODE-");
                    if (_DemoMode)
                    {
                        _OnFileAddition = _OnFileAddition.Replace("-DEMOMODE-", "");
                    }
                }

                // Runs last so the subclass sees every column and the parsed family and type.
                OnProcessingAdditionalInformation();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        public void LoadLogRow(string pLogRow)
        {
            try
            {
                _OnFileRow = pLogRow;

                LoadLogRow();
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Rebuilds the raw columns and _OnFileRow from the typed fields, as the inverse of
        /// LoadLogRow.
        /// </summary>
        public void CalculateLogRow()
        {
            try
            {
                // Short date and long time both use the current culture, so LoadLogRow's fallback
                // parse reads them back on the same culture.
                _OnFileDate = _Date.ToString("d");
                _OnFileTime = _Date.ToString("T");
                _OnFileFamily = _Family.ToString();
                if (HasCodifiedType)
                {
                    _OnFileType = _Type.ToString();
                }

                // The OADate string also follows the current culture; a comma decimal is accepted
                // again on reload.
                _OnFileOADate = _Date.ToOADate().ToString();

                try
                {
                    // The subclass hook runs after the base columns are set, so it can overwrite
                    // type, information and addition. An exception inside it is dropped and the
                    // line is still built.
                    OnCalculatingAdditionalInformation();
                }
                catch
                {
                }

                string OnFileDemo = "";
                if (_DemoMode)
                {
                    OnFileDemo = "-DEMOMODE-";
                }

                // The demo marker is placed inside the addition column, which is where LoadLogRow
                // searches for it.
                _OnFileRow = _OnFileDate + "\t" + _OnFileTime + "\t" + _OnFileFamily + "\t" + _OnFileType + "\t" + _OnFileInformation +  "\t" + _OnFileAddition + OnFileDemo + "\t" + _OnFileOADate;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Clears every typed and column value except _OnFileRow, then calls both hooks. The
        /// processing hook runs first, while all columns are empty, and OnResettingAll runs after
        /// it so subclasses can clear their own fields.
        /// </summary>
        public void ResetAll()
        {
            try
            {
                _Date = DateTime.MinValue;
                _Family = E_TWLogFamily.Unknown;
                _Type = E_TWLogType.Unknown;
                _DemoMode = false;
                _OADate = -1d;

                _OnFileDate = "";
                _OnFileTime = "";
                _OnFileFamily = "";
                _OnFileType = "";
                _OnFileInformation = "";
                _OnFileAddition = "";
                _OnFileOADate = "";

                OnProcessingAdditionalInformation();
                OnResettingAll();
            }
            catch(Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Copies all base fields from another row, including the raw line, and then runs this
        /// instance's processing hook so a subclass derives its own fields from the copied columns.
        /// No reset is done first.
        /// </summary>
        public void GetFromLogRowBase(LogRowBase pLogRowBase)
        {
            try
            {
                _Date = pLogRowBase._Date;
                _Family = pLogRowBase._Family;
                _Type = pLogRowBase._Type;
                _DemoMode = pLogRowBase._DemoMode;
                _OADate = pLogRowBase._OADate;

                _OnFileRow = pLogRowBase._OnFileRow;
                _OnFileDate = pLogRowBase._OnFileDate;
                _OnFileTime = pLogRowBase._OnFileTime;
                _OnFileFamily = pLogRowBase._OnFileFamily;
                _OnFileType = pLogRowBase._OnFileType;
                _OnFileInformation = pLogRowBase._OnFileInformation;
                _OnFileAddition = pLogRowBase._OnFileAddition;
                _OnFileOADate = pLogRowBase._OnFileOADate;

                OnProcessingAdditionalInformation();
            }
            catch(Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Dispatches on the parsed family to the matching subclass factory. Unknown and any other
        /// value give a shallow clone typed as LogRowBase, so the result is always a new object and
        /// never this instance.
        /// </summary>
        public LogRowBase ToCastedClass()
        {
            try
            {
                LogRowBase Result = null;

                switch (_Family)
                {
                    case E_TWLogFamily.Main:
                        Result = LogRowMainFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Connection:
                        Result = LogRowConnectionFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Maintenance:
                        Result = LogRowMaintenanceFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Dispenser:
                        Result = LogRowDispenserFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.DataChanged:
                        Result = LogRowDataChangedFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Calibration:
                        Result = LogRowCalibrationFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Board:
                        Result = LogRowBoardFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Registration:
                        Result = LogRowRegistrationFamily.FromLogRowBase(this);
                        break;
                    case E_TWLogFamily.Unknown:
                    default:
                        Result = (LogRowBase)Clone();
                        break;
                }

                return Result;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion

        #region Protected Overridables
        /// <summary>
        /// Hook for subclasses to derive typed fields from the column strings; LoadLogRow, ResetAll
        /// and GetFromLogRowBase call it.
        /// </summary>
        protected virtual void OnProcessingAdditionalInformation()
        {
        }

        /// <summary>
        /// Hook for subclasses to write their typed fields back into the column strings before
        /// CalculateLogRow joins them.
        /// </summary>
        protected virtual void OnCalculatingAdditionalInformation()
        {
        }

        /// <summary>
        /// Hook for subclasses to clear their own fields, called from ResetAll.
        /// </summary>
        protected virtual void OnResettingAll()
        {
        }
        #endregion

    }
}
