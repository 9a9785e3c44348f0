/*
 * Holds one circuit's calibration settings and stores them as XML built by hand, with numbers
 * written in the invariant culture so files read back the same on any locale. If no file exists,
 * Load writes the validated defaults. Otherwise it reads each numeric element, taking 0 when the
 * element is absent, and ends with ValidateData. A calibration run starts with PrepareToCalibrate,
 * leaves the device work to the virtual Calibrate methods, which return false here, and ends with
 * EndOfCalibration saving. Weight, tare and calibration notices arrive through the explicit
 * ComCalibrationDataEvents methods and are raised again as this object's events.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using hDispenserInterfaces;

namespace VelvoVex
{
    /// <summary>One volumetric dispense made while calibrating: the expected ml and the steps sent.</summary>
    public class SingleVolumetricDispensingArgs
    {
        public IVolumetricThresholdData ThrData;
        public double ExpML;
        /// <summary>
        /// At 1.0, grams and ml are equal when no specific weight is given.
        /// </summary>
        public double SW = 1.0;
        public int Steps;
        public int OriginalSteps;
        public double DetG;
        public double DetML;
        public bool DetInTolerance;
        public bool RecalculatedSteps;
    }

    /// <summary>
    /// Calibration of one circuit: tolerances, gravimetric limits and the volumetric thresholds
    /// (steps per ml). Kept as CAL\C&lt;circuit&gt;.xml under the dispenser's data path. The
    /// dispensing itself (Calibrate*) belongs to each driver.
    /// </summary>
    public class VolumetricCalibrationData : IVolumetricCalibrationData, ComCalibrationDataEvents
    {
        /// <summary>
        /// Supplies the calibration folder. Without it, the file name has no directory.
        /// </summary>
        protected IVolumetricCalibrationDataList _Parent;
        protected int _Circuit;
        protected DispensingTolerance _MaximumTolerance;
        protected DispensingTolerance _AdviseTolerance;
        protected DispensingTolerance _GravimetricAutocalibrationTolerance;
        protected double _VolumetricMinML = 0;
        protected int _VolumetricMinSteps = 0;
        protected IVolumetricThresholdDataList _VolumetricThresholds;
        protected double _GravimetricVolumetricSecurityPerc = 0;
        protected double _GravimetricAutoCalibrationThrG = 0;
        protected double _CanCapacityML = 0;
        /// <summary>
        /// ResetCalibrationDispensed zeroes it at the start of a calibration run, and Save stores
        /// it with the other settings.
        /// </summary>
        protected double _DispensedML = 0;
        protected SharedComponentDispensingRules _SharedComponentRules = new SharedComponentDispensingRules();
        /// <summary>
        /// PrepareToCalibrate clears it, so each run starts without an abort pending.
        /// </summary>
        protected bool _AbortSent = false;

        public event CalibrationCanEventHandler CalibrationCan;
        public event CalibrationStartEventHandler CalibrationStart;
        public event CalibrationStopEventHandler CalibrationStop;
        public event SteadyWeightRequestEventHandler SteadyWeightRequest;
        public event SteadyWeightRequestEventHandler TareScaleRequest;

        public VolumetricCalibrationData()
        {
            OnInizialize();
        }

        public VolumetricCalibrationData(IVolumetricCalibrationDataList pParent, int pCircuit)
        {
            // OnInizialize runs before _Parent and _Circuit are set, so an override sees Circuit 0
            // and no parent. Because it is a virtual call from the base constructor, it also runs
            // before a derived constructor's body.
            OnInizialize();
            _Parent = pParent;
            _Circuit = pCircuit;
        }

        protected virtual void OnInizialize()
        {
            // Thresholds are created with this object as owner. Load and CloneInfoFrom refill this
            // same list instead of replacing it.
            _VolumetricThresholds = new VolumetricThresholdDataList(this);
            _MaximumTolerance = new DispensingTolerance();
            _AdviseTolerance = new DispensingTolerance();
            _GravimetricAutocalibrationTolerance = new DispensingTolerance();
        }

        public virtual void SetParent(IVolumetricCalibrationDataList pParent) { _Parent = pParent; }
        public virtual IVolumetricCalibrationDataList Parent { get { return _Parent; } }

        public virtual int Circuit { get { return _Circuit; } set { _Circuit = value; } }
        public virtual DispensingTolerance MaximumTolerance { get { return _MaximumTolerance; } set { _MaximumTolerance = value; } }
        public virtual DispensingTolerance AdviseTolerance { get { return _AdviseTolerance; } set { _AdviseTolerance = value; } }
        public virtual double VolumetricMinML { get { return _VolumetricMinML; } set { _VolumetricMinML = value; } }
        /// <summary>
        /// XmlSerializer skips this property, and Save and Load write the thresholds by hand.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public virtual IVolumetricThresholdDataList VolumetricThresholds { get { return _VolumetricThresholds; } set { _VolumetricThresholds = value; } }
        public virtual double GravimetricVolumetricSecurityPerc { get { return _GravimetricVolumetricSecurityPerc; } set { _GravimetricVolumetricSecurityPerc = value; } }
        public virtual double GravimetricAutoCalibrationThrG { get { return _GravimetricAutoCalibrationThrG; } set { _GravimetricAutoCalibrationThrG = value; } }
        public virtual DispensingTolerance GravimetricAutocalibrationTolerance { get { return _GravimetricAutocalibrationTolerance; } set { _GravimetricAutocalibrationTolerance = value; } }
        public virtual int VolumetricMinSteps { get { return _VolumetricMinSteps; } set { _VolumetricMinSteps = value; } }
        public virtual double CanCapacityML { get { return _CanCapacityML; } set { _CanCapacityML = value; } }
        public virtual double DispensedML { get { return _DispensedML; } set { _DispensedML = value; } }
        public virtual SharedComponentDispensingRules SharedComponentRules { get { return _SharedComponentRules; } set { _SharedComponentRules = value; } }

        /// <summary>Each driver knows its pump: the base has no speed and one step per ml.</summary>
        public virtual double MaxSpeed { get { return 0; } }
        public virtual double DefaultVolumetricCalibration { get { return 1.0; } }

        public virtual string GetXmlFullFileName()
        {
            // A missing parent or a null CalibrationPath gives a bare name, which resolves against
            // the current directory: circuit 12 becomes C12.xml.
            string path = (_Parent != null) ? _Parent.CalibrationPath : "";
            return Path.Combine(path ?? "", "C" + _Circuit.ToString() + ".xml");
        }

        /// <summary>
        /// The round-trip format R in the invariant culture writes a double that parses back to the
        /// same value, with a dot as the decimal separator on any locale.
        /// </summary>
        private static string D(double v) { return v.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// An absent element reads as 0. Text that does not parse throws, and Load's catch turns
        /// that into false.
        /// </summary>
        private static double D(XElement e, string n) { XElement c = e.Element(n); return c == null ? 0 : double.Parse(c.Value, CultureInfo.InvariantCulture); }
        private static XElement Tol(string n, DispensingTolerance t)
        {
            // The bool flags are written as XElement content, which gives the text true or false.
            return new XElement(n, new XElement("Absolute", D(t.Absolute)), new XElement("AbsoluteByWeight", t.AbsoluteByWeight),
                new XElement("Physical", D(t.Physical)), new XElement("PhysicalByWeight", t.PhysicalByWeight), new XElement("Percent", D(t.Percent)));
        }
        private static DispensingTolerance Tol(XElement e, DispensingTolerance def)
        {
            if (e == null) return def;
            // An absent tolerance element keeps def. A present one needs both flag elements,
            // because XElement's explicit bool conversion throws on a null element.
            return new DispensingTolerance(D(e, "Absolute"), (bool)e.Element("AbsoluteByWeight"), D(e, "Physical"), (bool)e.Element("PhysicalByWeight"), D(e, "Percent"));
        }

        public virtual bool Load()
        {
            try
            {
                string file = GetXmlFullFileName();
                // On the first run for a circuit, the in-memory defaults are validated and written
                // out, and Save's result is returned.
                if (!File.Exists(file))
                {
                    ValidateData();
                    return Save();
                }
                XElement x = XElement.Load(file);
                // Fields are assigned one at a time, so an exception part way through leaves the
                // earlier fields loaded and the later ones unchanged, and Load returns false.
                _VolumetricMinML = D(x, "VolumetricMinML");
                // The value is read as a double and truncated by the cast, so 12.9 becomes 12.
                _VolumetricMinSteps = (int)D(x, "VolumetricMinSteps");
                _GravimetricVolumetricSecurityPerc = D(x, "GravimetricVolumetricSecurityPerc");
                _GravimetricAutoCalibrationThrG = D(x, "GravimetricAutoCalibrationThrG");
                _CanCapacityML = D(x, "CanCapacityML");
                _DispensedML = D(x, "DispensedML");
                _MaximumTolerance = Tol(x.Element("MaximumTolerance"), _MaximumTolerance);
                _AdviseTolerance = Tol(x.Element("AdviseTolerance"), _AdviseTolerance);
                _GravimetricAutocalibrationTolerance = Tol(x.Element("GravimetricAutocalibrationTolerance"), _GravimetricAutocalibrationTolerance);
                XElement thrs = x.Element("VolumetricThresholds");
                if (thrs != null)
                {
                    _VolumetricThresholds.FastCalibrationML = D(thrs, "FastCalibrationML");
                    // The list is cleared only when the element exists, so a file without
                    // thresholds keeps the current ones.
                    _VolumetricThresholds.Clear();
                    foreach (XElement t in thrs.Elements("Threshold"))
                    {
                        VolumetricThresholdData d = new VolumetricThresholdData(D(t, "ML"), D(t, "SpeedPerc"), D(t, "TolerancePerc"), D(t, "Factor"), (bool)t.Element("HasPoints"));
                        foreach (XElement p in t.Elements("Point")) d.Points.Add(new VolumetricCalibrationPoint(D(p, "ML"), D(p, "Steps")));
                        // Parent is set before Add, so each threshold refers to this list.
                        d.Parent = _VolumetricThresholds;
                        _VolumetricThresholds.Add(d);
                    }
                }
                // Brings values from the file back into range, for example a negative
                // VolumetricMinML becomes 0.
                ValidateData();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual bool Save()
        {
            try
            {
                // The whole tree is built before the file is touched, so a failure while building
                // it leaves the existing file as it was.
                XElement thrs = new XElement("VolumetricThresholds", new XElement("FastCalibrationML", D(_VolumetricThresholds.FastCalibrationML)));
                foreach (IVolumetricThresholdData t in _VolumetricThresholds)
                {
                    XElement te = new XElement("Threshold", new XElement("ML", D(t.ML)), new XElement("SpeedPerc", D(t.SpeedPerc)),
                        new XElement("TolerancePerc", D(t.TolerancePerc)), new XElement("Factor", D(t.Factor)), new XElement("HasPoints", t.HasPoints));
                    foreach (VolumetricCalibrationPoint p in t.Points) te.Add(new XElement("Point", new XElement("ML", D(p.ML)), new XElement("Steps", D(p.Steps))));
                    thrs.Add(te);
                }
                // Circuit is written but Load does not read it back; the file name already ties
                // the file to its circuit.
                XElement x = new XElement("VolumetricCalibrationData",
                    new XElement("Circuit", _Circuit),
                    new XElement("VolumetricMinML", D(_VolumetricMinML)),
                    new XElement("VolumetricMinSteps", _VolumetricMinSteps),
                    new XElement("GravimetricVolumetricSecurityPerc", D(_GravimetricVolumetricSecurityPerc)),
                    new XElement("GravimetricAutoCalibrationThrG", D(_GravimetricAutoCalibrationThrG)),
                    new XElement("CanCapacityML", D(_CanCapacityML)),
                    new XElement("DispensedML", D(_DispensedML)),
                    Tol("MaximumTolerance", _MaximumTolerance), Tol("AdviseTolerance", _AdviseTolerance),
                    Tol("GravimetricAutocalibrationTolerance", _GravimetricAutocalibrationTolerance), thrs);
                string file = GetXmlFullFileName();
                // GetFullPath turns a bare file name into an absolute path, so GetDirectoryName
                // returns a folder to create and not an empty string.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                x.Save(file);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public virtual void CloneInfoFrom(IVolumetricCalibrationData pSource)
        {
            // Needs non-null tolerances and thresholds on pSource. Circuit, Parent and the file
            // location stay this object's own.
            _MaximumTolerance = (DispensingTolerance)pSource.MaximumTolerance.Clone();
            _AdviseTolerance = (DispensingTolerance)pSource.AdviseTolerance.Clone();
            _GravimetricAutocalibrationTolerance = (DispensingTolerance)pSource.GravimetricAutocalibrationTolerance.Clone();
            _VolumetricMinML = pSource.VolumetricMinML;
            _VolumetricMinSteps = pSource.VolumetricMinSteps;
            _GravimetricVolumetricSecurityPerc = pSource.GravimetricVolumetricSecurityPerc;
            _GravimetricAutoCalibrationThrG = pSource.GravimetricAutoCalibrationThrG;
            _CanCapacityML = pSource.CanCapacityML;
            _DispensedML = pSource.DispensedML;
            // Clears the list first, then rebuilds each threshold and point as new objects, so
            // later edits here never reach pSource.
            _VolumetricThresholds.Clear();
            _VolumetricThresholds.FastCalibrationML = pSource.VolumetricThresholds.FastCalibrationML;
            foreach (IVolumetricThresholdData t in pSource.VolumetricThresholds)
            {
                VolumetricThresholdData d = new VolumetricThresholdData(t.ML, t.SpeedPerc, t.TolerancePerc, t.Factor, t.HasPoints);
                foreach (VolumetricCalibrationPoint p in t.Points) d.Points.Add(new VolumetricCalibrationPoint(p.ML, p.Steps));
                d.Parent = _VolumetricThresholds;
                _VolumetricThresholds.Add(d);
            }
        }

        public virtual void ValidateData()
        {
            // Null tolerances are replaced before their own checks run, so the ValidateData calls
            // below always have an object.
            if (_MaximumTolerance == null) _MaximumTolerance = new DispensingTolerance();
            if (_AdviseTolerance == null) _AdviseTolerance = new DispensingTolerance();
            if (_GravimetricAutocalibrationTolerance == null) _GravimetricAutocalibrationTolerance = new DispensingTolerance();
            _MaximumTolerance.ValidateData();
            _AdviseTolerance.ValidateData();
            _GravimetricAutocalibrationTolerance.ValidateData();
            if (_VolumetricMinML < 0) _VolumetricMinML = 0;
            if (_VolumetricMinSteps < 0) _VolumetricMinSteps = 0;
            _VolumetricThresholds.ValidateData();
        }

        public virtual void PrepareToCalibrate()
        {
            // Call this before each calibration run: it clears the abort flag and the millilitres
            // counted so far.
            _AbortSent = false;
            ResetCalibrationDispensed();
        }

        public virtual void EndOfCalibration()
        {
            // Save's result is ignored, so a failed write leaves the calibration only in memory.
            Save();
        }

        public virtual void ResetCalibrationDispensed()
        {
            _DispensedML = 0;
        }

        /// <summary>Calibration dispenses on the device: each driver does it; the base cannot.</summary>
        public virtual bool CalibrateFastVolumetric(double pSW) { return false; }
        public virtual bool CalibrateDrop(double pSW) { return false; }
        public virtual bool CalibrateVolumetricThr(int pIndex, double pSW)
        {
            // An out-of-range index returns false without touching the device. A valid index goes
            // to the object overload, so a driver that overrides that overload handles both entry
            // points.
            if (pIndex < 0 || pIndex >= _VolumetricThresholds.Count) return false;
            return CalibrateVolumetricThr(_VolumetricThresholds[pIndex], pSW);
        }
        public virtual bool CalibrateVolumetricThr(IVolumetricThresholdData pData, double pSW) { return false; }
        public virtual bool SingleVolumetricDispensing(SingleVolumetricDispensingArgs pData, bool pAllowMoreTime) { return false; }

        protected virtual void OnCalibrationCan(CalibrationCanEventArgs e) { if (CalibrationCan != null) CalibrationCan(this, e); }
        protected virtual void OnCalibrationStart(CalibrationStartEventArgs e) { if (CalibrationStart != null) CalibrationStart(this, e); }
        protected virtual void OnCalibrationStop(CalibrationStopEventArgs e) { if (CalibrationStop != null) CalibrationStop(this, e); }

        /// <summary>Without a handler the request times out with no weight.</summary>
        protected virtual void OnSteadyWeightRequest(SteadyWeightRequestEventArgs e)
        {
            // Resets the result first so nothing from a reused args object survives. With no
            // handler, the request ends as a timeout with weight 0 and Succesful false.
            e.eventResult.Succesful = false; e.eventResult.IsInTimeOut = false; e.eventResult.Weight = 0; e.eventResult.SteadyTime = 0;
            if (SteadyWeightRequest != null) SteadyWeightRequest(this, e);
            else e.eventResult.IsInTimeOut = true;
        }

        protected virtual void OnTareScaleRequest(SteadyWeightRequestEventArgs e)
        {
            // Same contract as the steady-weight request, applied to the tare event.
            e.eventResult.Succesful = false; e.eventResult.IsInTimeOut = false; e.eventResult.Weight = 0; e.eventResult.SteadyTime = 0;
            if (TareScaleRequest != null) TareScaleRequest(this, e);
            else e.eventResult.IsInTimeOut = true;
        }

        /// <summary>
        /// These explicit implementations ignore sender and go through the virtual On methods, so
        /// the event raised again has this object as sender and derived classes can intercept it.
        /// </summary>
        void ComCalibrationDataEvents.CalibrationCan(object sender, CalibrationCanEventArgs e) { OnCalibrationCan(e); }
        void ComCalibrationDataEvents.CalibrationStart(object sender, CalibrationStartEventArgs e) { OnCalibrationStart(e); }
        void ComCalibrationDataEvents.CalibrationStop(object sender, CalibrationStopEventArgs e) { OnCalibrationStop(e); }
        void ComCalibrationDataEvents.SteadyWeightRequest(object sender, SteadyWeightRequestEventArgs e) { OnSteadyWeightRequest(e); }
        void ComCalibrationDataEvents.TareScaleRequest(object sender, SteadyWeightRequestEventArgs e) { OnTareScaleRequest(e); }
    }
}
