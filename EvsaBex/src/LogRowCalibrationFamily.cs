/*
 * Reads a calibration-family row: the type column holds the canister number, the information
 * column holds an E_CalibrationResult name, and the addition column holds an optional specific
 * weight followed by calibration types, separated by spaces and commas.
 * OnProcessingAdditionalInformation parses these into fields whenever the base loads or copies a
 * row. OnCalculatingAdditionalInformation writes them back in the "SW=weight, type, type" shape,
 * and OnResettingAll clears them. A parse failure in any field is ignored and leaves that field as
 * it was.
 */
using System;
using System.Collections.Generic;

namespace EvsaBex
{
    public class LogRowCalibrationFamily : LogRowBase
    {
        #region Class Members

        /// <summary>
        /// Defaults to zero; CalculateLogRow writes zero or a negative value as an empty type
        /// column.
        /// </summary>
        private int _Canister;
        private double _SpecificWeight;

        private E_CalibrationResult _Result = E_CalibrationResult.Unknown;
        /// <summary>
        /// Filled by the processing hook and replaced with a new list on reset; Clone shares the
        /// same list between copies.
        /// </summary>
        private List<string> _CalibrationTypes = new List<string>();

        #endregion

        #region Initializers

        public LogRowCalibrationFamily()
            : base()
        {
        }

        public LogRowCalibrationFamily(string pOnFileRow)
            : base(pOnFileRow)
        {
        }

        public LogRowCalibrationFamily(LogRowBase pLogRowBase)
            : this()
        {
            GetFromLogRowBase(pLogRowBase);
        }
        #endregion

        #region Public properties
        public E_CalibrationResult Result
        {
            get { return _Result; }
            set
            {
                _Result = value;
            }
        }

        public int Canister
        {
            get { return _Canister; }
            set
            {
                _Canister = value;
            }
        }

        public double SpecificWeight
        {
            get { return _SpecificWeight; }
            set
            {
                _SpecificWeight = value;
            }
        }

        public List<string> CalibrationTypes
        {
            get { return _CalibrationTypes; }
            set
            {
                _CalibrationTypes = value;
            }
        }

        #region Overrideds
        protected override void OnProcessingAdditionalInformation()
        {
            try
            {
                base.OnProcessingAdditionalInformation();

                if (_OnFileType != "")
                {
                    try
                    {
                        // A non-numeric type column leaves the canister unchanged.
                        _Canister = int.Parse(_OnFileType);
                    }
                    catch { }
                }
                if (_OnFileInformation != "")
                {
                    try
                    {
                        // Case-insensitive; an unknown name leaves the result as it was.
                        _Result = (E_CalibrationResult)Enum.Parse(typeof(E_CalibrationResult), _OnFileInformation, true);
                    }
                    catch {
                    }
                }

                // Splitto le informazioni addizionali per tipi di calibrazioni/conf e quando previsto anche specific gravity
                string[] AdditionalInformations = _OnFileAddition.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Trimmo tutto
                for (int I = 0; I < AdditionalInformations.Length; I++)
                {
                    // For example, "SW=1.25, A, B" splits on spaces into "SW=1.25,", "A," and "B",
                    // and removing each trailing comma gives "SW=1.25", "A" and "B". A token that
                    // is only a comma becomes empty.
                    AdditionalInformations[I] = AdditionalInformations[I].Trim();
                    if (AdditionalInformations[I] != "" && AdditionalInformations[I][AdditionalInformations[I].Length - 1] == ',')
                    {
                        AdditionalInformations[I] = AdditionalInformations[I].Substring(0, AdditionalInformations[I].Length - 1);
                    }
                }


                #region Specific Gravity
                // The first token is taken as the specific weight only when it parses as one;
                // otherwise it is kept as the first calibration type.
                int FirstType = 0;
                if (AdditionalInformations.Length > 0)
                {
                    try
                    {
                        // The "SW=" prefix is optional and commas become dots, so both "SW=1.25"
                        // and "1,25" give 1.25. On success, the loop below starts after this
                        // token.
                        _SpecificWeight = double.Parse(AdditionalInformations[0].Replace("SW=", "").Replace(',', '.'), SelbeBex.Statics.StringConversions.NFI);
                        FirstType = 1;
                    }
                    catch
                    {

                    }
                } 
                #endregion

                #region Tipi di calibrazioni/conf
                // Tokens after the specific weight, if any, are the calibration types.
                for (int I = FirstType; I < AdditionalInformations.Length; I++)
                {
                    if (AdditionalInformations[I] != "")
                    {
                        // Types are appended, not assigned. LoadLogRow's ResetAll supplies a fresh
                        // list first, while GetFromLogRowBase appends to the current one.
                        _CalibrationTypes.Add(AdditionalInformations[I]);
                    }
                } 
                #endregion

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
                if(_Canister > 0)
                {
                    _OnFileType = _Canister.ToString();
                }
                else
                {
                    _OnFileType = "";
                }

                // Unknown is written as an empty column; on reload the parse is skipped for empty
                // text, so the result stays Unknown.
                if (_Result != E_CalibrationResult.Unknown)
                {
                    _OnFileInformation = _Result.ToString();
                }
                else
                {
                    _OnFileInformation = "";
                }

                // Metto indietro le additional con le specific
                if (_SpecificWeight > 0)
                {
                    // The weight is formatted with the current culture and may carry a comma
                    // decimal, which the reload's comma-to-dot swap reads back. For example,
                    // weight 1.25 with types A and B gives "SW=1.25, A, B".
                    _OnFileAddition = "SW=" + _SpecificWeight.ToString();
                }
                else
                {
                    _OnFileAddition = "";
                }

                for (int I = 0; I < _CalibrationTypes.Count; I++)
                {
                    // Each type gets a ", " prefix; with no weight the addition begins with ", ",
                    // and the empty first token is skipped on reload.
                    _OnFileAddition += ", " + _CalibrationTypes[I];
                }

            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Replaces the list rather than clearing it, so a clone that shared the old list keeps its
        /// contents.
        /// </summary>
        protected override void OnResettingAll()
        {
            base.OnResettingAll();
            _Result = E_CalibrationResult.Unknown;
            _Canister = 0;
            _SpecificWeight = 0;
            _CalibrationTypes = new List<string>();
        }
        #endregion
        #endregion

        #region Public methods
        /// <summary>
        /// Factory that LogRowBase.ToCastedClass uses for the calibration family.
        /// </summary>
        public static LogRowCalibrationFamily FromLogRowBase(LogRowBase pLogRowBase)
        {
            try
            {
                return new LogRowCalibrationFamily(pLogRowBase);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        #endregion
    }
}
