/*
 * Gives the main, data, maintenance, data-changed and registration log families their typed
 * fields. Each class maps its typed fields onto the raw type, information and addition columns in
 * both directions and empties them on reset, always calling the base first. The static
 * FromLogRowBase methods turn a generic row into its family class. Only the main family looks at
 * the row's Type to choose a subclass.
 */
using System;

namespace EvsaBex
{
    /// <summary>
    /// Main row: the type says what happened (TintWise started, database connected) and
    /// information holds the version.
    /// </summary>
    public class LogRowMainFamily : LogRowBase
    {
        protected string _Version = "";

        public LogRowMainFamily() : base() { }

        public LogRowMainFamily(LogRowBase pLogRowBase) : this()
        {
            GetFromLogRowBase(pLogRowBase);
        }

        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        protected override void OnProcessingAdditionalInformation()
        {
            base.OnProcessingAdditionalInformation();
            // The whole information column is taken as the version text, whatever the type.
            _Version = _OnFileInformation;
        }

        protected override void OnCalculatingAdditionalInformation()
        {
            base.OnCalculatingAdditionalInformation();
            _OnFileInformation = _Version;
        }

        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _Version = "";
        }

        /// <summary>
        /// TintWiseStarted and DatabaseConnection rows get their own subclasses. Those subclasses
        /// add no fields, so the class alone tells the two apart. Any other type stays a plain
        /// LogRowMainFamily.
        /// </summary>
        public static LogRowMainFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            switch (pLogRowBase.Type)
            {
                case E_TWLogType.TintWiseStarted:
                    return new LogRowMainTintWiseStarted(pLogRowBase);
                case E_TWLogType.DatabaseConnection:
                    return new LogRowMainDatabaseConnection(pLogRowBase);
                default:
                    return new LogRowMainFamily(pLogRowBase);
            }
        }
    }

    public class LogRowMainTintWiseStarted : LogRowMainFamily
    {
        public LogRowMainTintWiseStarted() : base() { }
        public LogRowMainTintWiseStarted(LogRowBase pLogRowBase) : base(pLogRowBase) { }
    }

    public class LogRowMainDatabaseConnection : LogRowMainFamily
    {
        public LogRowMainDatabaseConnection() : base() { }
        public LogRowMainDatabaseConnection(LogRowBase pLogRowBase) : base(pLogRowBase) { }
    }

    /// <summary>
    /// Row whose type column is a raw data name and whose information column is its value
    /// (maintenance and data-changed families).
    /// </summary>
    public class LogRowDataFamily : LogRowBase
    {
        protected string _DataType = "";
        protected string _DataValue = "";

        public LogRowDataFamily() : base() { }

        public LogRowDataFamily(LogRowBase pLogRowBase) : this()
        {
            GetFromLogRowBase(pLogRowBase);
        }

        public string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }

        public string DataValue
        {
            get { return _DataValue; }
            set { _DataValue = value; }
        }

        protected override void OnProcessingAdditionalInformation()
        {
            base.OnProcessingAdditionalInformation();
            // The raw type text is kept as a string, because these families are not among the ones
            // Common.HasCodifiedType accepts.
            _DataType = _OnFileType;
            _DataValue = _OnFileInformation;
        }

        protected override void OnCalculatingAdditionalInformation()
        {
            base.OnCalculatingAdditionalInformation();
            // Writing back restores the raw type column from DataType, so a changed DataType
            // changes the row's type text.
            _OnFileType = _DataType;
            _OnFileInformation = _DataValue;
        }

        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _DataType = "";
            _DataValue = "";
        }
    }

    public class LogRowMaintenanceFamily : LogRowDataFamily
    {
        public LogRowMaintenanceFamily() : base() { }
        public LogRowMaintenanceFamily(LogRowBase pLogRowBase) : base(pLogRowBase) { }

        /// <summary>
        /// These factories never look at the type, so every row of the family becomes this one
        /// class.
        /// </summary>
        public static LogRowMaintenanceFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            return new LogRowMaintenanceFamily(pLogRowBase);
        }
    }

    public class LogRowDataChangedFamily : LogRowDataFamily
    {
        public LogRowDataChangedFamily() : base() { }
        public LogRowDataChangedFamily(LogRowBase pLogRowBase) : base(pLogRowBase) { }

        public static LogRowDataChangedFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            return new LogRowDataChangedFamily(pLogRowBase);
        }
    }

    /// <summary>
    /// Registration row (written by the starter): the type column is the data type, information
    /// the source and addition the further data.
    /// </summary>
    public class LogRowRegistrationFamily : LogRowDataFamily
    {
        private string _DataAdditions = "";

        public LogRowRegistrationFamily() : base() { }
        public LogRowRegistrationFamily(LogRowBase pLogRowBase) : base(pLogRowBase) { }

        /// <summary>
        /// DataSource is another name for the information column held in DataValue, so setting
        /// either one changes both.
        /// </summary>
        public string DataSource
        {
            get { return _DataValue; }
            set { _DataValue = value; }
        }

        public string DataAdditions
        {
            get { return _DataAdditions; }
            set { _DataAdditions = value; }
        }

        protected override void OnProcessingAdditionalInformation()
        {
            // The base runs first to fill DataType and DataSource, and then only the addition
            // column is read. Each column belongs to a single class, so neither step overwrites
            // the other.
            base.OnProcessingAdditionalInformation();
            _DataAdditions = _OnFileAddition;
        }

        protected override void OnCalculatingAdditionalInformation()
        {
            base.OnCalculatingAdditionalInformation();
            _OnFileAddition = _DataAdditions;
        }

        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _DataAdditions = "";
        }

        /// <summary>
        /// Like the maintenance and data-changed factories, this one returns the family class
        /// whatever the row's type.
        /// </summary>
        public static LogRowRegistrationFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            return new LogRowRegistrationFamily(pLogRowBase);
        }
    }
}
