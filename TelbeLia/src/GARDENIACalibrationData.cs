/*
 * Holds the calibration settings for one dispenser circuit and runs the procedures that fill them
 * in by dispensing liquid and weighing it. The settings persist as XML under the parent list's
 * calibration path. Load deserializes into a temporary instance, copies it in with CloneInfoFrom,
 * and then runs ValidateData to restore defaults for out-of-range values. Save writes the file
 * through a temporary file. ImportFromTintWise rebuilds the same settings from per-circuit text
 * files, an Access database and an INI file. CalibrateDrop, CalibrateGravimetricThr and
 * SingleVolumetricDispensing drive the dispenser reached through the parent list; they use the
 * scale driver directly when the scale is enabled and defer to the base class's weight requests
 * otherwise.
 */
using System;
using System.Collections.Generic;
using SelbeBex;
using VelvoVex;
using hDispenserInterfaces;
using ZalbeTro;
using GARDENIAMachineStatusEnum = TelbeLia.E_GARDENIAStatus;


namespace TelbeLia
{
    /// <summary>
    /// Calibration data for one circuit. Load and Save use XmlSerializer, which writes the public
    /// properties and public fields, so the private _PailMl count is never persisted and starts at
    /// zero in every instance.
    /// </summary>
    [Serializable]
    public class GARDENIACalibrationData : VolumetricCalibrationData
    {
        #region Private vars

            #region AE Collector specific
                /// <summary>
                /// Suck-back motor speed as a percentage of GARDENIADefault.MaxSpeed; the board
                /// value is computed as percentage × MaxSpeed / 100.
                /// </summary>
                double _SuckBackSpeedPerc;
                /// <summary>
                /// The default of 25 is also what ValidateData restores for a negative value.
                /// CalibrateDrop uses this count as the length of its first, unweighed dispense.
                /// </summary>
                int _SuckBackSteps = 25;
                bool _RoundSuckBackAtDrop;
                /// <summary>
                /// Motor speed percentage used by CalibrateDrop for its unweighed dispense and its
                /// 400-step measured dispense.
                /// </summary>
                double _DropCalibrationSpeedPerc;
                /// <summary>
                /// Volume of one drop. The initial 0.02 is also the ValidateData fallback.
                /// CalibrateDrop measures it, and ImportFromTintWise reads it from DROPML.
                /// </summary>
                public double _OneDropMl = 0.02;
                /// <summary>
                /// Motor steps per drop. It is a double because CalibrateDrop computes it as 400 /
                /// drops, e.g. 400 / 30 = 13.33. The initial 5 is also the ValidateData fallback.
                /// </summary>
                double _OneDropSteps = 5;
                /// <summary>
                /// This instance exists only for deserialisation; OnInizialize replaces it with one
                /// built around this object, and CloneInfoFrom re-parents copied data.
                /// </summary>
                PCPGravimentricCalibrationData _GravimetricCalibrationData = new PCPGravimentricCalibrationData();
            #endregion

        #endregion

        /// <summary>Millilitres the calibration can holds, and what was dispensed into it since it was emptied.</summary>
        public double CalibrationCanCapacityML = 500;
        /// <summary>
        /// Running total of millilitres in the calibration can. ControlPail adds to it and resets
        /// it to zero once the can has been emptied.
        /// </summary>
        private double _PailMl;

        /// <summary>
        /// Before pMl more go into the calibration can: when they would not fit, CalibrationCan asks
        /// for the can to be emptied (UndoCalibration stops the calibration).
        /// </summary>
        private bool ControlPail(double pMl)
        {
            // Only a request that would exceed the capacity asks the handler. Example: with a
            // capacity of 500, 480 ml already in the can and 30 requested, 510 > 500 raises the
            // event; 20 requested would fill the can exactly without asking.
            if (_PailMl + pMl > CalibrationCanCapacityML)
            {
                CalibrationCanEventArgs e = new CalibrationCanEventArgs(CalibrationCanCapacityML, _PailMl);
                OnCalibrationCan(e);
                if (e.UndoCalibration) return false;
                // When the handler does not undo the calibration, the can is taken to be empty,
                // and the requested amount below starts a new count.
                _PailMl = 0;
            }
            _PailMl += pMl;
            return true;
        }

        /// <summary>
        /// Parameterless constructor required by the XmlSerializer that Load and Save create.
        /// </summary>
        public GARDENIACalibrationData() { }
        public GARDENIACalibrationData(GARDENIACalibrationDataList pParent, int pCircuit)
            : base(pParent, pCircuit) { }
        
        /// <summary>
        /// The base initialisation runs first. The thresholds list and gravimetric data are then
        /// replaced with instances built around this object, and both tolerances get the same
        /// defaults. _Parent is cleared here, and SetParent attaches a list.
        /// </summary>
        protected override void OnInizialize()
        {
            base.OnInizialize();
            _VolumetricThresholds = new GARDENIAVolumetricThresholdDataList(this);
            _GravimetricCalibrationData = new PCPGravimentricCalibrationData(this);
            _MaximumTolerance = new DispensingTolerance(0.5, true, 0.02, true, 1.0);
            _AdviseTolerance = new DispensingTolerance(0.5, true, 0.02, true, 1.0);
            _Parent = null;
        }

        #region Add member variables and properties here:

        /// <summary>
        /// The getter casts the base field, so a list of another type assigned through the base
        /// class makes this property throw InvalidCastException.
        /// </summary>
        public GARDENIAVolumetricThresholdDataList VolumetricThresholds { get { return (GARDENIAVolumetricThresholdDataList)_VolumetricThresholds; } set { _VolumetricThresholds = value; } }

        public double SuckBackSpeedPerc { get { return _SuckBackSpeedPerc; } set { _SuckBackSpeedPerc = value; } }
        public int SuckBackSteps { get { return _SuckBackSteps; } set { _SuckBackSteps = value; } }
        /// <summary>
        /// Excluded from XML because the value is not stored here: it is read from, and spread
        /// over, the thresholds list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int GlobalSuckBackWaitingTime
        {
            get
            {
                try { return VolumetricThresholds.GlobalThreshold.SuckBackWaitingTimeMSec; }
                catch (Exception err) { throw err; }
            }
            set
            {
                try
                {
                    int oldValue = VolumetricThresholds.GlobalThreshold.SuckBackWaitingTimeMSec;
                    // Every threshold is rescaled in proportion to the change of the global value,
                    // in integer arithmetic. Example: global 100 → 150 turns a threshold of 80
                    // into 80 * 150 / 100 = 120. An unchanged value does nothing. An old global
                    // value of 0 makes the division throw, and the error propagates.
                    if (oldValue != value)
                        for (int i = 0; i < VolumetricThresholds.Count; i++)
                            VolumetricThresholds[i].SuckBackWaitingTimeMSec = 
                                VolumetricThresholds[i].SuckBackWaitingTimeMSec * value / oldValue;
                }
                catch (Exception err) { throw err; }
            }
        }
        public bool RoundSuckBackAtDrop { get { return _RoundSuckBackAtDrop; } set { _RoundSuckBackAtDrop = value; } }
        public double OneDropSteps
        {
            get { return _OneDropSteps; }
            set 
            {
                // Zero and negative values are ignored silently, so the previous value stays.
                if (value > 0.0) 
                    _OneDropSteps = value; 
            }
        }
        public double OneDropMl
        {
            get { return _OneDropMl; }
            set
            {
                // Same rule as OneDropSteps: only positive volumes replace the current one.
                if (value > 0.0)
                    _OneDropMl = value;
            }
        }
        /// <summary>
        /// Settings of the circuit-level gravimetric calibration; CloneInfoFrom points its Parent
        /// back at this instance.
        /// </summary>
        public PCPGravimentricCalibrationData GravimetricCalibrationData { get { return _GravimetricCalibrationData; } set { _GravimetricCalibrationData = value; } }
        public double DropCalibrationSpeedPerc { get { return _DropCalibrationSpeedPerc; } set { _DropCalibrationSpeedPerc = value; } }
        #endregion
        

        /// <summary>
        /// A missing file counts as success and keeps the current values. A deserialisation error
        /// is swallowed and leaves res false, but ValidateData still runs, so the defaults get
        /// clamped either way. Only an exception from ValidateData reaches the outer catch.
        /// </summary>
        public override bool Load()
        {
            bool res = false;
            try
            {
                try
                {
                    if (System.IO.File.Exists(GetXmlFullFileName()))
                    {
                        System.Xml.Serialization.XmlSerializer deserializer = new System.Xml.Serialization.XmlSerializer(typeof(GARDENIACalibrationData));
                        System.IO.TextReader tr = new System.IO.StreamReader(GetXmlFullFileName());
                        GARDENIACalibrationData tmp = (GARDENIACalibrationData)deserializer.Deserialize(tr);
                        tr.Close();
                        // Values are copied into this instance rather than the instance being
                        // replaced; the deserialised object is discarded afterwards.
                        this.CloneInfoFrom(tmp);
                        tmp = null;
                        res = true;
                    }
                    else
                    {
                        res = true;
                    }
                }
                catch
                {
                }
                ValidateData();
            }
            catch
            {
                res = false;
            }
            return res;
        }
        public override bool Save()
        {
            bool res = false;
            System.IO.TextWriter tw = null;
            try
            {
                if (_Parent != null)
                    if (_Parent.CalibrationPath != "")
                    {
                        try
                        {
                            string destFileName = GetXmlFullFileName();
                            string tmpFileName = destFileName + ".tmp";
                            if (!System.IO.Directory.Exists(_Parent.CalibrationPath)) System.IO.Directory.CreateDirectory(_Parent.CalibrationPath);
                            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(GARDENIACalibrationData));
                            tw = new System.IO.StreamWriter(tmpFileName);
                            serializer.Serialize(tw, this);
                            tw.Close();
                            // File.Move fails when the destination exists, so the old file is
                            // deleted first.
                            if (System.IO.File.Exists(destFileName))
                                System.IO.File.Delete(destFileName);

                            // Busy-waits until the deletion is visible, bounded by a check against
                            // 250 ms. The move runs afterwards in any case, and its failure lands
                            // in the inner catch with res false.
                            DateTime DT = System.DateTime.Now;
                            while (System.IO.File.Exists(destFileName))
                                if ((System.DateTime.Now - DT).Milliseconds >= 250)
                                    break;

                            System.IO.File.Move(tmpFileName, destFileName);
                            res = true;
                        }
                        catch
                        {
                            res = false;
                        }
                    }
            }
            catch
            {
                res = false;

                // The outer catch closes the writer, if one was opened, ignoring any error while
                // doing so.
                try
                {
                    if (tw != null)
                    {
                        tw.Close();
                        tw.Dispose();
                        tw = null;
                    }
                }
                catch { }
            }
            
            return res;
        }
        /// <summary>
        /// The cast throws if the stored parent is another list type.
        /// </summary>
        public GARDENIACalibrationDataList GetParent() { return (GARDENIACalibrationDataList)_Parent; }
        public void SetParent(GARDENIACalibrationDataList pParent) { _Parent = pParent; }
        /// <summary>
        /// Copies the calibration values from pSource but not the circuit number or the parent, so
        /// a loaded file cannot rebind this object to another circuit. Any error is rethrown to the
        /// caller; Load catches it.
        /// </summary>
        public void CloneInfoFrom(GARDENIACalibrationData pSource)
        {
            try
            {
                _GravimetricVolumetricSecurityPerc = pSource.GravimetricVolumetricSecurityPerc;
                _GravimetricAutoCalibrationThrG = pSource.GravimetricAutoCalibrationThrG;
                _GravimetricAutocalibrationTolerance = pSource.GravimetricAutocalibrationTolerance;
                _VolumetricMinML = pSource.VolumetricMinML;
                _VolumetricThresholds = pSource.VolumetricThresholds;

                _MaximumTolerance = pSource.MaximumTolerance;
                _AdviseTolerance = pSource.AdviseTolerance;
                _OneDropMl = pSource.OneDropMl;
                _OneDropSteps = pSource._OneDropSteps;
                _SuckBackSpeedPerc = pSource.SuckBackSpeedPerc;
                _SuckBackSteps = pSource.SuckBackSteps;
                _RoundSuckBackAtDrop = pSource.RoundSuckBackAtDrop;
                _GravimetricCalibrationData = pSource._GravimetricCalibrationData;
                // The copied gravimetric data is linked back to this object instead of the
                // deserialised source.
                _GravimetricCalibrationData.Parent = this;
                _DropCalibrationSpeedPerc = pSource._DropCalibrationSpeedPerc;
                
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        
        /// <summary>
        /// Replaces out-of-range values with fixed defaults, then lets the nested tolerance,
        /// threshold and gravimetric objects validate themselves. A null nested object makes this
        /// throw, and Load turns that into a false result.
        /// </summary>
        public override void ValidateData()
        {
            try
            {
                if (_SuckBackSpeedPerc < 0) _SuckBackSpeedPerc = 0;
                // Zero suck-back steps are accepted; only a negative count is reset to 25.
                if (_SuckBackSteps < 0) _SuckBackSteps = 25;
                if (_OneDropMl <= 0.0) _OneDropMl = 0.02;
                if (_OneDropSteps <= 0.0) _OneDropSteps = 5.0;

                if (_GravimetricVolumetricSecurityPerc < 0) _GravimetricVolumetricSecurityPerc = 10;
                if (_GravimetricAutoCalibrationThrG < 0) _GravimetricAutoCalibrationThrG = 10;
                _GravimetricAutocalibrationTolerance.ValidateData();
                
                // A non-positive minimum volume becomes 0.078 ml.
                if (_VolumetricMinML <= 0) _VolumetricMinML = 0.078;
                _VolumetricThresholds.ValidateData();

                _MaximumTolerance.ValidateData(1.0, 0.5, 0.02);
                _AdviseTolerance.ValidateData(1.0, 0.5, 0.02);

                _GravimetricCalibrationData.ValidateData();
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// Imports the settings for this circuit from a folder whose last component must be named
        /// CAL (any case); for any other folder it returns false and changes nothing. Once the
        /// folder is accepted, a missing Circuit.cal skips straight to the INI section and still
        /// returns true. Any parse or file error in the main section leaves res false and skips
        /// ValidateData.
        /// </summary>
        public bool ImportFromTintWise(string pTintWiseDataPath)
        {
            bool res = false;

            try
            {
                System.IO.StreamReader fsr;
                // A cloned current-culture format with "." as decimal separator, combined with
                // replacing commas below, makes "0,02" and "0.02" both parse as 0.02 on any
                // machine culture.
                System.Globalization.NumberFormatInfo numformat = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                numformat.NumberDecimalSeparator = ".";

                // Example: circuit 3 gives <path>\C3\Circuit.cal.
                string fnCal = pTintWiseDataPath + "\\C" + _Circuit.ToString() + "\\Circuit.cal";
                if (new System.IO.DirectoryInfo(pTintWiseDataPath).Name.Equals("CAL", System.StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        if (System.IO.File.Exists(fnCal))
                        {
                            // Existing thresholds are discarded only when Circuit.cal exists, and
                            // before any of it is read.
                            VolumetricThresholds.Clear();
                            fsr = new System.IO.StreamReader(fnCal);
                            double AntiDropTimes = 0;
                            int NThresholds = 0;
                            while (!fsr.EndOfStream)
                            {
                                string linea = fsr.ReadLine();
                                // Lines without '=' are ignored. The key is trimmed and
                                // upper-cased and the value is trimmed. Lines with an empty side,
                                // or an unknown key, are skipped. A value that does not parse
                                // throws, ending the import.
                                int i = linea.IndexOf('=');
                                if (i >= 0)
                                {
                                    string LeftValue = linea.Substring(0, i).Trim().ToUpper();
                                    string RightValue = linea.Substring(i + 1, linea.Length - (i + 1)).Trim();

                                    if (LeftValue != "" && RightValue != "")
                                        switch (LeftValue)
                                        {
                                            case "DROPML": _OneDropMl = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                            case "ANTIDROPTIMES": AntiDropTimes = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                            case "DROPSTEPS": _OneDropSteps = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                            case "MINML": _VolumetricMinML = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                            case "NTHRESHOLDS": NThresholds = int.Parse(RightValue.Replace(',', '.'), numformat); break;
                                        }
                                }
                            }
                            fsr.Close();

                            // Suck-back steps are the drop count times the steps per drop,
                            // truncated. Example: ANTIDROPTIMES 2.5 and DROPSTEPS 5 give 12.
                            // Because of this, DROPSTEPS is applied before the multiplication,
                            // wherever its line appears in the file. A missing or zero value keeps
                            // the current suck-back steps.
                            if (AntiDropTimes > 0.0)
                                _SuckBackSteps = (int)(AntiDropTimes * _OneDropSteps);

                            // Threshold files are numbered from 1 (Threshold1.CAL, Threshold2.CAL,
                            // …). A missing file is skipped, leaving fewer thresholds than
                            // NTHRESHOLDS.
                            for (int k = 0; k < NThresholds; k++)
                            {
                                string fnThr = pTintWiseDataPath + "\\C" + _Circuit.ToString() + "\\Threshold" + (k + 1).ToString() + ".CAL";
                                if (System.IO.File.Exists(fnThr))
                                {
                                    GARDENIAVolumetricThresholdData thr = new GARDENIAVolumetricThresholdData();
                                    fsr = new System.IO.StreamReader(fnThr);
                                    // -1 stands for a file with no EKIND line, which loads no
                                    // calibration points.
                                    int EKind = -1;
                                    while (!fsr.EndOfStream)
                                    {
                                        string linea = fsr.ReadLine();
                                        int i = linea.IndexOf('=');
                                        if (i >= 0)
                                        {
                                            string LeftValue = linea.Substring(0, i).Trim().ToUpper();
                                            string RightValue = linea.Substring(i + 1, linea.Length - (i + 1)).Trim();

                                            if (LeftValue != "" && RightValue != "")
                                                switch (LeftValue)
                                                {
                                                    case "ANTIDROPWAITTIME": thr.SuckBackWaitingTimeMSec = int.Parse(RightValue.Replace(',', '.'), numformat); break;
                                                    case "EKIND": EKind = int.Parse(RightValue.Replace(',', '.'), numformat); break;
                                                    case "FACTOR": thr.Factor = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                                    case "ML": thr.ML = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                                    case "SPEED": thr.SpeedPerc = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                                    case "TOLLPERC": thr.TolerancePerc = double.Parse(RightValue.Replace(',', '.'), numformat); break;
                                                }
                                        }
                                    }
                                    fsr.Close();
                                    // A missing or non-positive FACTOR becomes 1.0.
                                    if (thr.Factor <= 0.0)
                                        thr.Factor = 1.0;

                                    // Only EKIND 1 or 2 loads calibration points, from Cal.mdb in
                                    // the same circuit folder; a missing database leaves the
                                    // threshold without points.
                                    switch (EKind)
                                    {
                                        case 1:
                                        case 2:
                                            string fn = pTintWiseDataPath + "\\C" + _Circuit.ToString() + "\\Cal.mdb";
                                            if (System.IO.File.Exists(fn))
                                            {
                                                System.Data.OleDb.OleDbConnection Conn = new System.Data.OleDb.OleDbConnection();
                                                Conn.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fn + ";Jet OLEDB:Database Password=YOUR_DATABASE_PASSWORD";
                                                Conn.Open();
                                                System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand();
                                                cmd.Connection = Conn;
                                                // The threshold speed percentage is converted to
                                                // board units. The query keeps rows whose Speed lies
                                                // strictly between that value −1 and +1, ordered by
                                                // volume. Example: with a MaxSpeed of 1000 and 50 %,
                                                // rows with Speed 500.
                                                int idealspeed = (int)(thr.SpeedPerc * GARDENIADefault.MaxSpeed / 100.0);
                                                cmd.CommandText = "Select * from Volumetric where Speed > " + (idealspeed - 1).ToString() + " and Speed < " + (idealspeed + 1).ToString() + " order by Volume";
                                                // CloseConnection makes closing the reader also
                                                // close the database connection.
                                                System.Data.OleDb.OleDbDataReader reader = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                                                while (reader.Read())
                                                {
                                                    // Column 1 is read as a step count and column 2 as a
                                                    // volume. A failed read keeps the defaults -1 and 1,
                                                    // and the check below drops rows with non-positive
                                                    // steps or negative volume.
                                                    int SAETNBras = -1;
                                                    float ML = 1;
                                                    try { SAETNBras = reader.GetInt32(1); }
                                                    catch { }
                                                    try { ML = reader.GetFloat(2); }
                                                    catch { }
                                                    if (SAETNBras > 0 && ML >= 0)
                                                        thr.Points.Add(new VolumetricCalibrationPoint(ML, SAETNBras));
                                                }
                                                reader.Close();
                                            }
                                            break;
                                    }
                                    // HasPoints mirrors whether any database row was accepted.
                                    thr.HasPoints = thr.Points.Count > 0;
                                    // Only the first threshold rounds its calibration at the drop.
                                    if (k == 0) thr.RoundCalibrationAtDrop = true;
                                    VolumetricThresholds.Add(thr);
                                }
                            }
                        }

                        try
                        {
                            // FileInfo resolves the "..", so <root>\CAL maps to
                            // <root>\Settings\NIT_MLArchimede.INI.
                            string fnINI = new System.IO.FileInfo(pTintWiseDataPath + "\\..\\Settings\\NIT_MLArchimede.INI").FullName;
                            if (System.IO.File.Exists(fnINI))
                            {
                                string vstr = "";
                                vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravimetricDose", "").Trim();
                                // The gravimetric values are read only when GravimetricDose is
                                // present and not "0". Each key that is absent keeps its current
                                // value.
                                if (vstr != "" && vstr != "0")
                                {
                                    vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravDoseTollAbs", "").Trim().Replace(',','.');
                                    if (vstr != "") MaximumTolerance.Absolute = double.Parse(vstr, numformat);
                                    vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravDoseTollPerc", "").Trim().Replace(',', '.');
                                    if (vstr != "") MaximumTolerance.Percent = double.Parse(vstr, numformat);
                                    vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravDoseThreshold", "").Trim().Replace(',', '.');
                                    if (vstr != "") GravimetricAutoCalibrationThrG = double.Parse(vstr, numformat);
                                    vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravDoseMaxCalDevPerc", "").Trim().Replace(',', '.');
                                    if (vstr != "") GravimetricAutocalibrationTolerance.Percent = double.Parse(vstr, numformat);
                                    vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravDoseMaxCalDevAbs", "").Trim().Replace(',', '.');
                                    if (vstr != "") GravimetricAutocalibrationTolerance.Absolute = double.Parse(vstr, numformat);
                                    vstr = SelbeBex.Statics.INIFile.ReadINIValue(fnINI, "Parameters", "GravDoseSecurity", "").Trim().Replace(',', '.');
                                    if (vstr != "") GravimetricVolumetricSecurityPerc = double.Parse(vstr, numformat);
                                }
                            }
                        }
                        catch
                        {
                        }

                        // Brings imported values back into range before reporting success.
                        ValidateData();
                        res = true;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Calibrates the drop size by weighing 400 motor steps of liquid and asking the operator
        /// how many drops they formed. pSW converts volume to weight (grams = ml × pSW), as in
        /// SingleVolumetricDispensing. Returns false if the dispenser is not ready, the tare or
        /// weighing fails, the operator cancels, or any step throws.
        /// </summary>
        public override bool CalibrateDrop(double pSW)
        {
            bool res = false;
            try
            {
                // A negative weight factor is replaced with 1.0.
                if (pSW < 0.0) pSW = 1.0;
                bool Err = false;
                // The dispenser is the parent list's parent; without a parent this throws, and the
                // catch returns false.
                GARDENIADispenser disp = (GARDENIADispenser)_Parent.Parent;
                if (disp.IsReadyToDispense(true))
                {
                    // The abort flag is cleared so that only an abort during this calibration
                    // stops it.
                    disp._AbortSent = false;
                    GARDENIABoardIndexCircuits bic = new GARDENIABoardIndexCircuits(Circuit);
                    SteadyWeightRequestEventArgs swe;

                    GARDENIAStartDispensingCommands a = new GARDENIAStartDispensingCommands(disp, bic.BoardIndex);

                    GARDENIAWriteVolumetricDispenseDataArgs v = new GARDENIAWriteVolumetricDispenseDataArgs(bic.BoardIndex);
                    v.NumberOfComponents = 1;
                    v.SuckBackSpeed[0] = (int)(SuckBackSpeedPerc * GARDENIADefault.MaxSpeed / 100.0);
                    v.CompControlWord[0].Speed = (int)(_DropCalibrationSpeedPerc * GARDENIADefault.MaxSpeed / 100.0);
                    v.CompControlWord[0].Circuit = Circuit;
                    v.CompControlWord[0].Direction = E_GARDENIAMotorDirection.Forward;
                    v.BoardIndex = v.CompControlWord[0].BoardIndex;
                    // First dispense: SuckBackSteps steps forward with suck-back off. It runs
                    // before the scale is tared, so its liquid is not part of the measurement.
                    v.Steps[0] = SuckBackSteps;
                    v.SuckBackSteps[0] = 0;
                    v.SuckBackWaitingTime[0] = 0;

                    GARDENIACmdResult bRes = disp.BoardCmdDrv.WriteVolumetricDispenseData(v);
                    if (bRes.eResult == E_MessageResult.Successful)
                    {
                        bRes = a.StartDispense();
                        if (bRes.eResult == E_MessageResult.Successful && !disp._AbortSent)
                        {
                            // A 200 ms pause follows the start command before standby is awaited.
                            // If standby is never reached, an abort is attempted and its errors
                            // ignored.
                            System.Threading.Thread.Sleep(200);
                            Err = !disp.WaitForStandBy();
                            if (Err)
                            {
                                try { disp.Abort(); }
                                catch { }
                            }
                        }
                        // EndOfDispense runs whether or not the start succeeded.
                        a.EndOfDispense();

                        if (!Err && !disp._AbortSent)
                        {
                            OnDropsCalbrationStart();
                            SteadyWeightRequestEventArgs te = new SteadyWeightRequestEventArgs();
                            // The scale is tared after the unweighed dispense, so only the 400
                            // steps below are weighed.
                            OnTareScaleRequest(te, disp);
                            if (te.eventResult.Succesful)
                            {
                                // The same argument object is reused; only the step count and
                                // suck-back values change for the measured dispense.
                                v.Steps[0] = 400;
                                v.SuckBackSteps[0] = 0;
                                v.SuckBackWaitingTime[0] = 0;
                                bRes = disp.BoardCmdDrv.WriteVolumetricDispenseData(v);
                                if (bRes.eResult == E_MessageResult.Successful)
                                {
                                    bRes = a.StartDispense();
                                    if (bRes.eResult == E_MessageResult.Successful && !disp._AbortSent)
                                    {
                                        System.Threading.Thread.Sleep(200);
                                        Err = !disp.WaitForStandBy();
                                        if (Err)
                                        {
                                            try { disp.Abort(); }
                                            catch { }
                                        }
                                    }
                                    a.EndOfDispense();
                                    if (!Err && !disp._AbortSent)
                                    {
                                        swe = new SteadyWeightRequestEventArgs();
                                        OnSteadyWeightRequest(swe, disp);
                                        // The weight must be both steady and positive for the drop
                                        // count to be requested.
                                        if (swe.eventResult.Succesful && swe.eventResult.Weight > 0)
                                        {
                                            DropsNumberRequestEventArgs rn = new DropsNumberRequestEventArgs();
                                            OnDropsNumberRequest(rn);
                                            // The operator is asked again until the reply gives a
                                            // positive count or is cancelled.
                                            while (rn.DropsNumber <= 0 && rn.Succesful)
                                                OnDropsNumberRequest(rn);
                                            if (rn.Succesful)
                                            {
                                                // Example: 0.40 g weighed, pSW 1.0, 20 drops → 0.40
                                                // / 1.0 / 20 = 0.02 ml per drop and 400 / 20 = 20
                                                // steps per drop. The maximum physical tolerance
                                                // becomes half a drop in grams: 0.02 / 2 × 1.0 =
                                                // 0.01. The advise tolerance is raised to at least
                                                // that.
                                                _OneDropMl = swe.eventResult.Weight / pSW / rn.DropsNumber;
                                                _OneDropSteps = 400.0 / rn.DropsNumber;
                                                _MaximumTolerance.Physical = _OneDropMl / 2.0 * pSW;
                                                if (_AdviseTolerance.Physical < _MaximumTolerance.Physical)
                                                    _AdviseTolerance.Physical = _MaximumTolerance.Physical;

                                                // The result is fixed here; the closing dispense
                                                // below does not change it unless it throws, and
                                                // then the catch returns false.
                                                res = _OneDropMl > 0.0 && _OneDropSteps > 0.0;

                                                // Closing dispense: 1000 steps at 10 % speed with
                                                // the normal suck-back. It reads the first
                                                // threshold's waiting time, so an empty thresholds
                                                // list throws here.
                                                v.Steps[0] = 1000;
                                                v.CompControlWord[0].Speed = (10 * GARDENIADefault.MaxSpeed / 100);
                                                v.SuckBackSteps[0] = SuckBackSteps;
                                                v.SuckBackWaitingTime[0] = VolumetricThresholds[0].SuckBackWaitingTimeMSec;
                                                v.SuckBackSpeed[0] = (int)SuckBackSpeedPerc * GARDENIADefault.MaxSpeed / 100;
                                                bRes = disp.BoardCmdDrv.WriteVolumetricDispenseData(v);
                                                if (bRes.eResult == E_MessageResult.Successful)
                                                {
                                                    System.Threading.Thread.Sleep(200);
                                                    bRes = a.StartDispense();
                                                    if (bRes.eResult == E_MessageResult.Successful && !disp._AbortSent)
                                                    {
                                                        Err = !disp.WaitForStandBy();
                                                        if (Err)
                                                        {
                                                            try { disp.Abort(); }
                                                            catch { }
                                                        }
                                                    }
                                                    a.EndOfDispense();
                                                }
                                            }
                                        }
                                    }                                    
                                }
                            }
                            else
                                res = false;
                        }
                    }
                }
                else
                    res = false;
            }
            catch
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Looks up the threshold by position; an out-of-range index is caught and returns false.
        /// </summary>
        public bool CalibrateGravimetricThr(int pIndex, double pSW)
        {
            bool res = false;
            try
            {
                res = CalibrateGravimetricThr(VolumetricThresholds[pIndex], pSW);
            }
            catch
            {
                res = false;
            }
            return res;
        }
        /// <summary>
        /// Calibrates the tail of one threshold's gravimetric dispense: dispenses the threshold's
        /// calibration quantity gravimetrically, then stores the grams reported beyond the expected
        /// weight as Tail. Returns true only when the board report is read.
        /// </summary>
        public bool CalibrateGravimetricThr(GARDENIAVolumetricThresholdData pThr, double pSW)
        {
            bool res = false;
            try
            {
                bool Err = false;
                GARDENIADispenser disp = (GARDENIADispenser)_Parent.Parent;
                if (disp.IsReadyToDispense(true))
                {
                    GARDENIACmdResult bRes = null;

                    // The board data for this weight factor is obtained before any scale checks.
                    PCPGetGravimetricCalibrationResult GetRes = pThr.GravimetricCalibrationData.GetDataForCalibration(pSW);

                    // The scale must pass the start check and tare successfully; otherwise nothing
                    // is dispensed and the result is false.
                    Err = !disp.CheckForStartScale();
                    if (!Err)
                        Err = disp.ScaleDrv.Tare() != hDefaultScalePCL.E_TareResult.Successful;

                    if (!Err)
                    {
                        // Suck-back data is written only after the dispense data was accepted.
                        bRes = disp.BoardCmdDrv.WriteGravimetricDispenseData(GetRes.GravimetricDispenseData);
                        if (bRes.eResult == E_MessageResult.Successful)
                            bRes = disp.BoardCmdDrv.WriteGravimetricSuckBackData(GetRes.SuckBackData);
                        else
                            Err = true;

                        if (!Err)
                        {
                            GARDENIAStartDispensingCommands a = new GARDENIAStartDispensingCommands(disp, GetRes.GravimetricDispenseData.BoardIndex, E_DispensingType.Gravimetric);

                            Err = bRes.eResult != E_MessageResult.Successful;
                            disp._AbortSent = false;
                            if (!Err)
                            {
                                bRes = a.StartDispense();
                                Err = bRes.eResult != E_MessageResult.Successful;

                                // Polls the machine status until it is no longer Unknown, until it
                                // has been Unknown for more than 200 ms, or until a refresh fails.
                                // This runs even when the start command failed.
                                DateTime UT = DateTime.Now;
                                bool Cont = true;
                                while (Cont)
                                    if (disp.RefreshStatus())
                                    {
                                        if (disp.Status.StatusEnum != GARDENIAMachineStatusEnum.Unknown)
                                            Cont = false;
                                        else if ((DateTime.Now - UT).TotalMilliseconds > 200)
                                            Cont = false;
                                    }
                                    else
                                        Cont = false;

                                if (!Err)
                                {
                                    Err = !disp.WaitForStandBy();
                                    // After an abort the method waits the suck-back time and
                                    // treats the run as failed.
                                    if (disp._AbortSent)
                                    {
                                        Err = true;
                                        System.Threading.Thread.Sleep(GetRes.SuckBackData.SuckBackWaitingTime);
                                    }

                                    bool askMustStopAsked = true;
                                    PCPGetGravimetricReportResult GRes = null;
                                    if (!Err)
                                    {
                                        GRes = disp.BoardCmdDrv.GetGravimetricReport(GetRes.GravimetricDispenseData.BoardIndex);
                                        if (GRes.eResult == E_MessageResult.Successful)
                                        {
                                            askMustStopAsked = false;
                                            // Example: a report of 10.35 g for a 10 ml calibration
                                            // quantity at pSW 1.0 gives a tail of 0.35. A result
                                            // below one scale digit is raised to it: -0.1 with 2
                                            // scale digits becomes 0.01. The result is rounded to
                                            // 5 decimals.
                                            double expG = GARDENIADefault.ConvertTELREVEXDeviceWeightToGrams(GRes.WeightTotal);
                                            expG -= pThr.GravimetricCalibrationData.CalQuantityML * pSW;
                                            expG = Math.Round(Math.Max(expG, Math.Pow(10, -disp.ScaleDrv.ScaleDigits)),5);
                                            pThr.GravimetricCalibrationData.Tail = expG;
                                            res = true;
                                        }
                                    }									
                                    // When no report was read, a steady weight is still requested
                                    // and its value discarded.
                                    if (askMustStopAsked)
                                        disp.ScaleDrv.GetSteadyWeight();
                                }
                                // EndOfDispense runs after every start attempt, successful or not.
                                a.EndOfDispense();
                            }
                        }
                    }
                }
            }
            catch
            {
                res = false;
            }
            return res;
        }
        
        #region Volumetric dispensing

        /// <summary>
        /// Dispenses pData.Steps on one circuit, weighs the result, and reports the mean volume and
        /// whether it lies within tolerance. With pAllowMoreTime, an out-of-tolerance result starts
        /// another round with proportionally corrected steps, up to four rounds in all. A failed
        /// tare or weighing returns false at once, without setting RecalculatedSteps.
        /// </summary>
        public override bool SingleVolumetricDispensing(SingleVolumetricDispensingArgs pData, bool pAllowMoreTime)
        {
            bool res = false;
            try
            {
                GARDENIADispenser disp = (GARDENIADispenser)_Parent.Parent;
                GARDENIAVolumetricThresholdData thr = (GARDENIAVolumetricThresholdData)pData.ThrData;
                SteadyWeightRequestEventArgs swe;
                GARDENIAStartDispensingCommands a;

                #region Parametri comuni
                int osteps = pData.Steps;
                // The starting step count is kept so RecalculatedSteps can show whether correction
                // changed it.
                pData.OriginalSteps = osteps;
                int Retries = 0;
                bool Cont = true;
                List<double> ll = new List<double>();
                List<int> ls = new List<int>();
                int GravSample = 1;
                bool Err = false;
                
                // Smaller volumes are dispensed several times into one weighing and then averaged:
                // under 0.1 ml → 4 repeats, up to 0.3 → 3, up to 1 → 2, above → 1.
                if (pData.ExpML < 0.1) GravSample = 4;
                else if (pData.ExpML <= 0.3) GravSample = 3;
                else if (pData.ExpML <= 1) GravSample = 2;
                else GravSample = 1;

                // A non-positive weight factor becomes 1 and is written back into pData.
                if (pData.SW <= 0) pData.SW = 1;
                int idealSpeed = (int)thr.SpeedPerc * GARDENIADefault.MaxSpeed / 100;
                // Tolerance is a percentage of the target but never below the physical maximum.
                // Example: 0.5 ml at 5 % gives 0.025, so the range is 0.475–0.525 ml, and twice
                // that in grams at SW 2.
                double tol = pData.ExpML * pData.ThrData.TolerancePerc / 100.0;
                if (tol < _MaximumTolerance.Physical)
                    tol = _MaximumTolerance.Physical;
                CalibrationStartEventArgs cData = new CalibrationStartEventArgs();
                cData.CalibrationType = E_DispensingType.Volumetric;
                cData.MinML = pData.ExpML - tol;
                cData.MaxML = pData.ExpML + tol;
                cData.MinG = cData.MinML * pData.SW;
                cData.MaxG = cData.MaxML * pData.SW;

                #region Scrittura dati di dispensazione
                GARDENIAWriteVolumetricDispenseDataArgs writeVolumetricDispenseData = new GARDENIAWriteVolumetricDispenseDataArgs();
                writeVolumetricDispenseData.NumberOfComponents = 1;
                writeVolumetricDispenseData.Steps[0] = pData.Steps;
                writeVolumetricDispenseData.SuckBackSpeed[0] = (int)SuckBackSpeedPerc * GARDENIADefault.MaxSpeed / 100;
                writeVolumetricDispenseData.SuckBackSteps[0] = SuckBackSteps;
                writeVolumetricDispenseData.SuckBackWaitingTime[0] = thr.SuckBackWaitingTimeMSec;
                writeVolumetricDispenseData.CompControlWord[0].Speed = idealSpeed;
                writeVolumetricDispenseData.CompControlWord[0].Circuit = Circuit;
                writeVolumetricDispenseData.CompControlWord[0].Direction = E_GARDENIAMotorDirection.Forward;
                writeVolumetricDispenseData.BoardIndex = writeVolumetricDispenseData.CompControlWord[0].BoardIndex;
                a = new GARDENIAStartDispensingCommands(disp, writeVolumetricDispenseData.BoardIndex);
                // With an abort already pending, the loop never runs and the result is false.
                Cont = !disp._AbortSent;

                #endregion

                #endregion

                while (Cont)
                {
                    res = false;
                    Retries++;

                    // Room for the worst case of all repeats (MaxML × GravSample) is reserved in
                    // the can. A refusal ends the loop with false.
                    if (ControlPail(cData.MaxML * GravSample))
                    {
                        swe = new SteadyWeightRequestEventArgs();
                        OnTareScaleRequest(swe, disp);
                        if (swe.eventResult.Succesful)
                        {
                            base.OnCalibrationStart(cData);
                            
                            #region Bucle di campionamento

                            // The step count is taken from pData on each pass because correction
                            // may have changed it between rounds. Err is never reset, so a failure
                            // ends the current and every later round.
                            for (int i = 0; i < GravSample && !Err; i++)
                            {
                                writeVolumetricDispenseData.Steps[0] = pData.Steps;
                                GARDENIACmdResult bRes = disp.BoardCmdDrv.WriteVolumetricDispenseData(writeVolumetricDispenseData);
                                if (bRes.eResult == E_MessageResult.Successful)
                                {
                                    bRes = a.StartDispense();
                                    if (bRes.eResult == E_MessageResult.Successful && !disp._AbortSent)
                                    {
                                        System.Threading.Thread.Sleep(200);
                                        Err = !disp.WaitForStandBy();
                                        if (Err)
                                        {
                                            try { disp.Abort(); }
                                            catch { }
                                        }
                                    }
                                    a.EndOfDispense();
                                }
                            }
                            Err = Err || disp._AbortSent;
                            #endregion

                            #region Picking dati alla fine
                            swe = new SteadyWeightRequestEventArgs();
                            OnSteadyWeightRequest(swe, disp);
                            GetSteadyWeightResult swes = swe.eventResult;
                            if (swes.Succesful)
                            {
                                // In demo mode with a non-manual scale, the expected volume
                                // replaces the reading, so each repeat counts as exactly on
                                // target.
                                if (disp.DemoMode && !(disp.ScaleDrv is ZalbeTro.Scales.ManualScale))
                                    swes.Weight = pData.ExpML * GravSample;
                                // The total weight is divided by the repeat count, then converted
                                // to ml with SW.
                                pData.DetG = swes.Weight / (double)GravSample;
                                pData.DetML = pData.DetG / pData.SW;

                                OnCalibrationStop(new CalibrationStopEventArgs(pData.DetML, pData.DetG, cData));
                                if (swes.Weight >= 0.0)
                                {
                                    // Any non-negative reading is added to the dispensed total,
                                    // even when the round failed, since liquid was dispensed.
                                    _DispensedML += swes.Weight / pData.SW;
                                    if (!Err)
                                    {
                                        pData.DetInTolerance = pData.DetML <= cData.MaxML && pData.DetML >= cData.MinML;
                                        ll.Add(pData.DetML);
                                        ls.Add(pData.Steps);
                                        res = true;
                                    }
                                }
                            }
                            else
                                return false;
                            #endregion

                            // The loop stops on success in tolerance, on a failed round, on an
                            // abort, or when further attempts are not allowed.
                            if (pData.DetInTolerance) Cont = false;
                            else
                                if (!res || disp._AbortSent || !pAllowMoreTime)
                                    Cont = false;
                                else // Tentativo di correzione dei parametri
                                {
                                    // Among all rounds so far, the one closest to the target with
                                    // a positive volume is chosen.
                                    int minSelected = -1;
                                    double Dif;
                                    double MinDif = double.MaxValue;
                                    double MaxDif = double.MinValue;
                                    for (int i = 0; i < ll.Count; i++)
                                    {
                                        Dif = Math.Abs(ll[i] - pData.ExpML);
                                        if (Dif < MinDif && ll[i] > 0.0)
                                        {
                                            MinDif = Dif;
                                            minSelected = i;
                                        }
                                        if (Dif > MaxDif)
                                            MaxDif = Dif;
                                    }
                                    int s = pData.Steps;
                                    if (minSelected >= 0)
                                    {
                                        pData.Steps = ls[minSelected];
                                        pData.DetML = ll[minSelected];
                                        // Steps are scaled by target over measured from the
                                        // closest round. Example: 100 steps gave 0.45 ml for a 0.5
                                        // ml target → round(100 × 0.5 / 0.45) = 111.
                                        s = (int)Math.Round((decimal)(pData.Steps * pData.ExpML / pData.DetML), 0);
                                    }
                                    else if (pData.DetML == 0.0)
                                    {
                                        // With no positive reading and a zero result, the step
                                        // count is nudged up by 2. A negative reading keeps it
                                        // unchanged.
                                        s = pData.Steps + 2;
                                    }
                                    // Retries counts rounds, so the loop stops after the fourth
                                    // round.
                                    if (Retries > 3)
                                        Cont = false;
                                    else
                                    {
                                        pData.Steps = s;
                                        Cont = true;
                                    }
                                }
                        }
                        else
                            return false;
                    }
                    else
                        Cont = false;
                }
                // The flag is true whenever correction left a step count different from the
                // starting one.
                pData.RecalculatedSteps = pData.Steps != osteps ? true : false;
            }
            catch
            {
                res = false;
            }
            return res;
        }
        #endregion
        
        public override double MaxSpeed { get { return GARDENIADefault.MaxSpeed; } }
        public override double DefaultVolumetricCalibration { get { return GARDENIADefault.DefaultVolumetricCalibration; } }
        
        #region GUI Events

            #region Events handlers dichiaration
                /// <summary>
                /// A handler fills in DropsNumber and Succesful. CalibrateDrop keeps asking while
                /// the count is not positive and the reply is successful.
                /// </summary>
                public event DropsNumberRequestEventHandler DropsNumberRequest;
                public event EventHandler DropsCalibrationStart;
            #endregion

        #region Methods
        public void OnDropsNumberRequest(DropsNumberRequestEventArgs e)
        {
            // Raised only when a handler is attached; without one the arguments are left as they
            // were.
            if (DropsNumberRequest != null) DropsNumberRequest(this, e);
        }
        public void OnDropsCalbrationStart()
        {
            if (DropsCalibrationStart != null) DropsCalibrationStart(this, new System.EventArgs());
        }
        /// <summary>
        /// With the scale enabled, the dispenser's scale is tared directly, and success reflects
        /// the tare result together with the current weight. Otherwise the request goes to the base
        /// class.
        /// </summary>
        void OnTareScaleRequest(SteadyWeightRequestEventArgs pTareRequest, GARDENIADispenser pDrv)
        {
            try
            {
                if (pDrv.Settings.ScaleEnable)
                {
                    hDefaultScalePCL.E_TareResult res = pDrv.ScaleDrv.Tare();
                    pTareRequest.eventResult = new GetSteadyWeightResult(pDrv.ScaleDrv.CurrentWeight.PCWeight);
                    pTareRequest.eventResult.Succesful = res == hDefaultScalePCL.E_TareResult.Successful;
                }
                else
                {
                    base.OnTareScaleRequest(pTareRequest);
                }
            }
            catch (Exception err) { throw err; }
        }
        /// <summary>
        /// With the scale enabled, success means the driver reported a steady reading, and the
        /// weight carries the PC weight of that reading. Otherwise the base class answers.
        /// </summary>
        void OnSteadyWeightRequest(SteadyWeightRequestEventArgs pWeightRequest, GARDENIADispenser pDrv)
        {
            try
            {
                if (pDrv.Settings.ScaleEnable)
                {
                    SteadyWeight sw = pDrv.ScaleDrv.GetSteadyWeight();
                    pWeightRequest.eventResult = new GetSteadyWeightResult(sw.PCWeight);
                    pWeightRequest.eventResult.Succesful = sw.IsSteady;
                }
                else
                {
                    base.OnSteadyWeightRequest(pWeightRequest);
                }
            }
            catch (Exception err) { throw err; }
        }
        #endregion

        #endregion
    }
}
