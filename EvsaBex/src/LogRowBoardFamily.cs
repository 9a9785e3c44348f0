/*
 * Maps a board-family log row onto two strings: the type column becomes DataType and the
 * information column becomes DataValue. The base class calls the processing hook after parsing or
 * copying a row, the calculating hook before rebuilding the line, and the reset hook from
 * ResetAll. This keeps the two fields and the columns in step.
 */
using System;

namespace EvsaBex
{
    public class LogRowBoardFamily : LogRowBase
    {
        #region Class Members

        private string _DataType = "";
        private string _DataValue = "";

        #endregion

        #region Initializers

        public LogRowBoardFamily()
            : base()
        {
        }

        public LogRowBoardFamily(string pOnFileRow)
            : base(pOnFileRow)
        {
        }

        /// <summary>
        /// Used by FromLogRowBase: copies every base field, then fills DataType and DataValue from
        /// the copied columns.
        /// </summary>
        public LogRowBoardFamily(LogRowBase pLogRowBase)
            : this()
        {
            GetFromLogRowBase(pLogRowBase);
        }
        #endregion

        #region Public properties
        public string DataType
        {
            get { return _DataType; }
            set
            {
                _DataType = value;
            }
        }
        public string DataValue
        {
            get { return _DataValue; }
            set
            {
                _DataValue = value;
            }
        }

        #region Overrideds
        protected override void OnProcessingAdditionalInformation()
        {
            try
            {
                base.OnProcessingAdditionalInformation();
                _DataType = _OnFileType;
                _DataValue = _OnFileInformation;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        protected override void OnCalculatingAdditionalInformation()
        {
            try
            {
                base.OnCalculatingAdditionalInformation();
                // Overwrites any type string the base wrote from the enum, so DataType always ends
                // up in the type column of the rebuilt line.
                _OnFileType = _DataType;
                _OnFileInformation = _DataValue;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _DataType = "";
            _DataValue = "";
        }
        #endregion
        #endregion

        #region Public methods
        public static LogRowBoardFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            try
            {
                return new LogRowBoardFamily(pLogRowBase);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #endregion
    }
}
