using System;
using System.Collections.Generic;
using System.Globalization;
using velveVex;
using System.Text;
using BelvaNo;
using Hero_TintWiseCL;
using NIT_DBDrv;

namespace hTintwiseHelper
{
    /// <summary>
    /// Wrapper provided to improve code readability in BelvaNo and
    /// to provide a more .NET-friendly interface (e.g. BelvaNo's
    /// return values are used as an output parameter).
    /// </summary>
    public class hTintWiseExternalDrvConverter : IDisposable
    {
        private ILog _Log;

        #region Initialize

        /// <summary>
        /// Create Log.
        /// </summary>
        /// <returns>Success indicator.  False indicates no logging.</returns>
        public bool Initialize()
        {
            bool zReturn = false;

            try
            {
                // A false return does not guarantee _Log is null: if Debug throws, the logger is
                // already assigned.
                this._Log = LogManager.GetLogger(this.GetType().Name);
                this._Log.Debug("New instance");
                zReturn = true;
            }
            catch
            {
                zReturn = false;
            }

            return zReturn;

        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            try
            {
                // Only drops the reference, so calling Dispose again does nothing.
                if (this._Log != null)
                {
                    this._Log = null;
                }

            }
            catch { }
        }

        #endregion

        #region Formula and report conversion

        // The formula and the report cross the TintWise interface as INI-style text, laid out like
        // the drivers' external-commands files: a [FORMULA] section (CANS, BARCODE, COLOR as a VB6
        // colour, LABELPRINTMODE, KEYS and SELECTIONS separated by ';') and a [COMPONENTS] section
        // (NUMBER, then NN_ID, NN_CODE, NN_ML, NN_G, NN_PURGE per component, NN from 01); the report
        // has [REPORT] CANS and one [CANnn] section per can (RESULT, NUMBER, NN_CODE, NN_REQUIREDML,
        // NN_DISPENSEDML, NN_REQUIREDG, NN_DISPENSEDG, NN_BYWEIGHT). Numbers use '.' or ','.

        /// <summary>
        /// Builds the driver's formula from the formula TintWise asks to dispense; null when the
        /// text holds no components.
        /// </summary>
        public DispensingFormula GetDispensingFormula(TWDispenseRequestArgs pArgs)
        {
            try
            {
                Dictionary<string, string> zValues = ReadIniText(pArgs.pFormula);
                DispensingFormula zFormula = new DispensingFormula();
                zFormula.TotalCans = (int)GetNumber(zValues, "FORMULA", "CANS", 1);
                zFormula.Barcode = GetText(zValues, "FORMULA", "BARCODE");
                zFormula.LabelPrintMode = (E_LabelPrintMode)(int)GetNumber(zValues, "FORMULA", "LABELPRINTMODE", 0);
                zFormula.Keys = GetText(zValues, "FORMULA", "KEYS").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                zFormula.Selections = GetText(zValues, "FORMULA", "SELECTIONS").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (zValues.ContainsKey("FORMULA\\COLOR"))
                {
                    zFormula.HasColorInformation = true;
                    zFormula.ColorARGB = GetARGBColorFromVB6Color((int)GetNumber(zValues, "FORMULA", "COLOR", 0));
                }

                int zCount = (int)GetNumber(zValues, "COMPONENTS", "NUMBER", 0);
                for (int i = 1; i <= zCount; i++)
                {
                    string zKey = i.ToString("00") + "_";
                    zFormula.Components.Add(new RequiredFormulaComponent()
                    {
                        ColorantID = (int)GetNumber(zValues, "COMPONENTS", zKey + "ID", 0),
                        ColorantCode = GetText(zValues, "COMPONENTS", zKey + "CODE"),
                        RequiredMl = GetNumber(zValues, "COMPONENTS", zKey + "ML", 0),
                        RequiredG = GetNumber(zValues, "COMPONENTS", zKey + "G", 0),
                        PurgeNeeded = GetNumber(zValues, "COMPONENTS", zKey + "PURGE", 0) != 0
                    });
                }

                return zFormula.Components.Count > 0 ? zFormula : null;
            }
            catch (Exception ex)
            {
                if (this._Log != null) this._Log.Error("Runtime error", ex);
                return null;
            }
        }

        /// <summary>
        /// The colorants of the point-of-sale database, in its order (ID = position from 1).
        /// </summary>
        public ICollection<IAvailableColorant> GetAvailableColorants(List<Class_Component> pComponents)
        {
            List<IAvailableColorant> zColorants = new List<IAvailableColorant>();
            for (int i = 0; pComponents != null && i < pComponents.Count; i++)
            {
                zColorants.Add(new AvailableColorant() { ColorantID = i + 1, ColorantCode = pComponents[i].Code, ColorantDescription = pComponents[i].Description, ExternalCode = pComponents[i].Code });
            }
            return zColorants;
        }

        /// <summary>
        /// Writes the driver's report back into the request for TintWise; false without a report.
        /// </summary>
        public bool UpdateReport(TWDispenseRequestArgs pArgs, IDispensingReport pReport)
        {
            if (pArgs == null || pReport == null || pReport.Cans == null)
                return false;

            StringBuilder zText = new StringBuilder();
            zText.AppendFormat("[REPORT]\r\nCANS={0}\r\n", pReport.Cans.Count);
            foreach (IDispensedCan zCan in pReport.Cans)
            {
                zText.AppendFormat("[CAN{0:00}]\r\nRESULT={1}\r\nNUMBER={2}\r\n", zCan.CanNumber, zCan.Result ? 1 : 0, zCan.Colorants == null ? 0 : zCan.Colorants.Count);
                int i = 1;
                foreach (IDispensedFormulaComponent zComponent in zCan.Colorants ?? new List<IDispensedFormulaComponent>())
                {
                    string zKey = i.ToString("00") + "_";
                    zText.AppendFormat(CultureInfo.InvariantCulture, "{0}CODE={1}\r\n{0}REQUIREDML={2}\r\n{0}DISPENSEDML={3}\r\n{0}REQUIREDG={4}\r\n{0}DISPENSEDG={5}\r\n{0}BYWEIGHT={6}\r\n",
                        zKey, zComponent.ColorantCode, zComponent.RequiredMl, zComponent.DispensedMl, zComponent.RequiredG, zComponent.DispensedG, zComponent.DispensedByWeight ? 1 : 0);
                    i++;
                }
            }
            pArgs.rReport = zText.ToString();
            return true;
        }

        private static Dictionary<string, string> ReadIniText(string pText)
        {
            Dictionary<string, string> zValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string zSection = "";
            foreach (string zRawLine in (pText ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string zLine = zRawLine.Trim();
                if (zLine.StartsWith("[") && zLine.EndsWith("]"))
                    zSection = zLine.Substring(1, zLine.Length - 2);
                else if (zLine.Contains("="))
                    zValues[zSection + "\\" + zLine.Substring(0, zLine.IndexOf('=')).Trim()] = zLine.Substring(zLine.IndexOf('=') + 1).Trim();
            }
            return zValues;
        }

        private static string GetText(Dictionary<string, string> pValues, string pSection, string pKey)
        {
            string zValue;
            return pValues.TryGetValue(pSection + "\\" + pKey, out zValue) ? zValue : "";
        }

        private static double GetNumber(Dictionary<string, string> pValues, string pSection, string pKey, double pDefault)
        {
            string zValue = GetText(pValues, pSection, pKey);
            return zValue == "" ? pDefault : double.Parse(zValue.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        #endregion

        #region Color Conversion

        /// <summary>
        /// ITwDrv uses VB6-format Colors (BBGGRR, with the left-most byte ignored).
        /// .NET uses ARGB colors.  Most caller code will be .NET-based, so no need
        /// to call this outside of this class.
        /// </summary>
        /// <param name="pVB6Color">Fully-Qualified bytes - the left-most byte is ignored.</param>
        /// <returns>ARGB color in C#/.NET format</returns>
        public static int GetARGBColorFromVB6Color(int pVB6Color)
        {
            // Byte 3, the left-most byte, is never read.
            byte[] zVB6ColorBytes = BitConverter.GetBytes(pVB6Color);

            // Rebuilds the bytes as BB, GG, RR, 255, which assumes little-endian order for both
            // BitConverter calls. For example, VB6 red 0x0000FF gives FF,00,00,00 and becomes
            // 0xFFFF0000, opaque red. The alpha of 255 sets the sign bit, so every result is
            // negative.
            return BitConverter.ToInt32(new byte[] { zVB6ColorBytes[2], zVB6ColorBytes[1], zVB6ColorBytes[0], 255 }, 0);
            
        }



        #endregion
    }
}
