/*
 * Derives two flags from a connection-family row's type and information column. A Successful row
 * sets both flags according to whether the information reads "Yes". A Disconnected row marks the
 * event successful but not connected, and every other type clears both flags. When the line is
 * rebuilt, only Successful rows write the information column back as Yes or No; other types keep
 * the column text they already hold.
 */
using System;

namespace EvsaBex
{
    public class LogRowConnectionFamily : LogRowBase
    {
        #region Class Members

        private bool _Successful;

        private bool _IsConnected;

        #endregion

        #region Initializers

        public LogRowConnectionFamily()
            : base()
        {
        }

        public LogRowConnectionFamily(string pOnFileRow)
            : base(pOnFileRow)
        {
        }

        public LogRowConnectionFamily(LogRowBase pLogRowBase)
            : this()
        {
            GetFromLogRowBase(pLogRowBase);
        }
        #endregion

        #region Public properties

        public bool Successful
        {
            get { return _Successful; }
            set
            {
                _Successful = value;
            }
        }

        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                _IsConnected = value;
            }
        }

        #region Overrideds
        protected override void OnProcessingAdditionalInformation()
        {
            try
            {
                base.OnProcessingAdditionalInformation();

                switch (_Type)
                {
                    case E_TWLogType.Successful:
                        // Case-insensitive, so "yes" and "YES" both count; any other text,
                        // including an empty column, makes both flags false.
                        _Successful = _OnFileInformation.Equals("Yes", StringComparison.OrdinalIgnoreCase);
                        _IsConnected = _Successful;
                        break;
                    case E_TWLogType.Disconnected:
                        _IsConnected = false;
                        // A disconnect is recorded as successful, with IsConnected false.
                        _Successful = true;
                        break;
                    default:
                        _IsConnected = false;
                        _Successful = false;
                        break;
                }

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
                
                // Types other than Successful have no case here, so their flags are not written
                // back into the columns.
                switch (_Type)
                {
                    case E_TWLogType.Successful:
                        if (_Successful)
                        {
                            _OnFileInformation = "Yes";
                        }
                        else
                        {
                            _OnFileInformation = "No";
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
        #endregion
        #endregion

        #region Public methods
        /// <summary>
        /// Factory that LogRowBase.ToCastedClass uses; the copy runs the processing hook, so the
        /// flags reflect the copied type.
        /// </summary>
        public static LogRowConnectionFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            try
            {
                return new LogRowConnectionFamily(pLogRowBase);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #endregion
    }
}
