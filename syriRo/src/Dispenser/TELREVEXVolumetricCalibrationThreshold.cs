using System;
using System.Collections.Generic;
using System.Linq;
using hStorageManagementPCL;
using hUnitConverter;
using hDispenserInterfaces;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml;
using System.Xml.Linq;
using hSharedStringsPCL;
using hSharedStringsPCL.Properties;
using syriRo.Protocol;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Dato con il quale se il volume calcolato e mesurato è dentro la percentuale tollerabile il sistema
    /// non ricalibra la nozzle
    /// </summary>
    public class TELREVEXVolumetricCalibrationThreshold : hSynchronizableBaseItem<TELREVEXVolumetricCalibrationPoint>, IXElementSerializableItem, ISynchronizableBaseItem, INotifyPropertyChanged
    {
        #region private data
        /// <summary>
        /// Parent collection; used to reach dispenser settings, suck-back, drop calibration and the
        /// global factor, so most derived values fall back to defaults while it is null.
        /// </summary>
        TELREVEXVolumetricCalibrationThresholds _Parent;
        int _WaitingTimeDsec;
        bool _RoundAtDropSteps;
        double _SpeedPerc;
        /// <summary>
        /// Starts at 1 so an unloaded threshold leaves step counts unchanged when dividing by
        /// Factor.
        /// </summary>
        double _Factor = 1;
        double _Ml;
        IUnit _MlUnit;
        IUnit _PercUnit;
        IUnit _RpmUnit;
        IUnit _DSecUnit;
        IUnit _FactorUnit;
        TELREVEXVolumetricThresholdOptions _Options;
        /// <summary>
        /// MinValue marks "no date"; the date and time strings ignore it while CalibrationType is
        /// NeverCalibrated.
        /// </summary>
        DateTime _LastCalibrationDateTime = DateTime.MinValue;
        E_VolumetricCalibrationType _CalibrationType;
        /// <summary>
        /// Absolute tolerance floor in ml; IsInTolerance uses it whenever the percentage band is
        /// narrower than this.
        /// </summary>
        double _CalibrationToleranceMl = 0.077;
        /// <summary>
        /// Percentage tolerance; with 1 percent the percentage band overtakes the 0.077 ml floor
        /// only above 7.7 ml requested.
        /// </summary>
        double _CalibrationTolerancePerc = 1;
        /// <summary>
        /// Zero means no factor detected yet; ResetLastCalibrationVolatileData puts it back to
        /// zero.
        /// </summary>
        double _LastDetectedFactor = 0;
        bool _IsLastDetectedFactorInLineWithPumpType = false;
        E_VolumetricCalibrationType _LastCalibrationType;
        double _FactorBeforeAdvancedCalibration;
        #endregion
        #region public data
        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="pParent">Riferimento padre</param>
        public TELREVEXVolumetricCalibrationThreshold(TELREVEXVolumetricCalibrationThresholds pParent)
        {
            // Units are copied once here, so a threshold created without a parent keeps null
            // units.
            Initialize(pParent);
        }
        /// <summary>
        /// Restituisce in opzioni della soglia di calibrazione
        /// </summary>
        public TELREVEXVolumetricThresholdOptions Options { get { return _Options; } }
        /// <summary>
        /// Ottiene e imposta il riferimento padre
        /// </summary>
        public TELREVEXVolumetricCalibrationThresholds Parent { get { return _Parent; } internal set { if (_Parent != value) { _Parent = value; OnPropertyChanged("Parent"); } } }
        /// <summary>
        /// Restituisce e imposta il fattore di calibrazione
        /// </summary>
        public double Factor { get { if (_Factor > 0) { return _Factor; } else { return 1; } } set { if (value != _Factor && value > 0) { _Factor = value; OnPropertyChanged("Factor"); OnPropertyChanged("BindableGlobalFactor"); OnPropertyChanged("RoundedBindableGlobalFactor"); } } }
        /// <summary>
        /// Fattore calibrazione teorico
        /// <para>non è salvato nel database</para>
        /// </summary>
        public double TheoreticalFactor
        {
            get
            {
                // Falls back to 1 when the settings chain is incomplete or the settings are of
                // another type.
                double oValue = 1;
                if (Parent?.Parent?.Parent?.Settings?.DispenserSpecificSettings != null)
                {
                    var settings = Parent.Parent.Parent.Settings.DispenserSpecificSettings as TELREVEXDispenserSpecificCircuitSettings;
                    if (settings != null) oValue = settings.ThreoreticalCalibrationFactor;
                }
                return oValue;
            }
        }
        /// <summary>
        /// Ottiene e imposta il tempo di attesa minimo prima della misura del volume
        /// </summary>
        public int WaitingTimeDsec { get { return _WaitingTimeDsec; } set { if (value != _WaitingTimeDsec) { _WaitingTimeDsec = value; OnPropertyChanged("WaitingTimeDsec"); } } }
        /// <summary>
        /// Ottiene e imposta il modo di applicare il fattore di correzione
        /// </summary>
        public bool RoundAtDropSteps { get { return _RoundAtDropSteps; } set { if (value != _RoundAtDropSteps) { _RoundAtDropSteps = value; OnPropertyChanged("RoundAtDropSteps"); } } }
        /// <summary>
        /// Ottiene e imposta la velocità di erogazione della pompa
        /// </summary>
        public double SpeedPerc { get { return _SpeedPerc; } set { if (value != _SpeedPerc) { _SpeedPerc = value; OnPropertyChanged("SpeedPerc"); OnPropertyChanged("BindedSpeedPerc"); OnPropertyChanged("BindedSpeedRpm"); } } }
        /// <summary>
        /// Ottiene e imposta la velocità di erogazione della pompa
        /// </summary>
        public double BindedSpeedPerc
        {
            get
            {
                // The stored value is SpeedPerc; this property exposes its reduced form and maps
                // writes back, so the two never drift apart.
                return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(SpeedPerc);
            }
            set
            {
                // The value is validated before conversion, so the stored SpeedPerc comes from an
                // accepted reduced value.
                value = TELREVEXDefault.ValidatePercValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
            }
        }
        /// <summary>
        /// Ottiene e imposta la velocità di erogazione della pompa
        /// </summary>
        public int BindedSpeedRpm
        {
            get
            {
                return TELREVEXDefault.GetSpeedRpmFromPerc(SpeedPerc);
            }
            set
            {
                // The value is validated before conversion, so the stored percentage comes from an
                // accepted rpm.
                value = TELREVEXDefault.ValidateRpmValue(value);
                SpeedPerc = TELREVEXDefault.GetSpeedPercFromRpm(value);
            }
        }
        /// <summary>
        /// Restituisce i passi di suckback riferiti alla calibrazione
        /// </summary>
        public uint SuckBackSteps
        {
            get
            {
                // Zero suck-back steps while the threshold is not attached to a parent chain.
                uint oSuckBacksteps = (uint)0;
                if (_Parent != null && _Parent.Parent != null)
                {
                    oSuckBacksteps = this._Parent.Parent.SuckBack.Steps;
                }
                return oSuckBacksteps;
            }
        }
        /// <summary>
        /// Restituisce i passi di erogazione per caduta goccia riferiti alla calibrazione
        /// </summary>
        public double DropSteps
        {
            get
            {
                // Defaults to 1 so that rounding to drop multiples becomes plain rounding to whole
                // steps when no drop calibration is reachable.
                double oDropSteps = 1;
                if (_Parent != null && _Parent.Parent != null && _Parent.Parent.DropCalibration != null)
                {
                    oDropSteps = this._Parent.Parent.DropCalibration.CalculatedSteps;
                }
                return oDropSteps;
            }
        }
        /// <summary>
        /// Ottiene e imposta la quantità per la quale tarare la pompa
        /// </summary>
        public double Ml { get { return _Ml; } set { if (value != _Ml) { _Ml = value; OnPropertyChanged("Ml"); } } }
        /// <summary>
        /// Restituisce true se contiene punti di calibrazione
        /// </summary>
        public bool HasPoints { get { return HasChilds; } }
        /// <summary>
        /// Ottiene o imposta i punti di calibrazione
        /// </summary>
        public ObservableCollection<TELREVEXVolumetricCalibrationPoint> Points { get { return _Childs; } set { if (Childs!=value) { _Childs = value; OnPropertyChanged("Points"); } } }
        /// <summary>
        /// Ottiene il tipo di calibrazione eseguito sulla soglia
        /// </summary>
        public E_VolumetricCalibrationType CalibrationType { get { return _CalibrationType; } set { if (_CalibrationType != value) { _CalibrationType = value; OnPropertyChanged("CalibrationType"); OnPropertyChanged("CalibrationTypeStr"); OnPropertyChanged("LastCalibrationDateTimeStr"); } } }
        /// <summary>
        /// Restituisce il tipo di calibrazione eseguito sulla soglia sotto forma di stringa
        /// </summary>
        public string CalibrationTypeStr
        {
            get
            {
                string oValue = "";
                try
                {
                    switch (_CalibrationType)
                    {
                        case E_VolumetricCalibrationType.GlobalFastCalibration:
                            oValue = Resources.GlobalFastCalibration;
                            break;
                        case E_VolumetricCalibrationType.ThresholdFastCalibration:
                            oValue = Resources.ThresholdFastCalibration;
                            break;
                        case E_VolumetricCalibrationType.ThresholdAdvancedCalibration:
                            oValue = Resources.ThresholdAdvancedCalibration;
                            break;
                        case E_VolumetricCalibrationType.NeverCalibrated:
                        default:
                            oValue = Resources.NeverCalibrated;
                            break;
                    }
                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                }
                return oValue;
            }
        }
        /// <summary>
        /// Ottiene e imposta la data e l' ora dell' ultima calibrazione effettuata
        /// <para>Rappresenta la data e l'ora localizzati per la cultura utenti</para>
        /// </summary>
        public DateTime LastCalibrationDateTime { get { return _LastCalibrationDateTime; } set { if (_LastCalibrationDateTime != value) { _LastCalibrationDateTime = value; OnPropertyChanged("LastCalibrationDateTime"); OnPropertyChanged("LastCalibrationDateStr"); OnPropertyChanged("LastCalibrationTimeStr"); try { if (_Parent != null) { _Parent.LastCalibrationDateTime = this.LastCalibrationDateTime; } } catch (Exception exc) { _Log.Error("Runtime error", exc); } } } }
        /// <summary>
        /// Ottiene la data dell' ultima calibrazione effettuata
        /// </summary>
        public string LastCalibrationDateStr
        {
            get
            {
                string oValue = " - ";
                try
                {
                    if (this.CalibrationType != E_VolumetricCalibrationType.NeverCalibrated)
                    {
                        oValue = LastCalibrationDateTime.ToString("dd/MM/yyyy");
                    }
                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                }
                return oValue;
            }
        }
        /// <summary>
        /// Ottiene l'ora dell' ultima calibrazione effettuata
        /// </summary>
        public string LastCalibrationTimeStr
        {
            get
            {
                string oValue = " - ";
                try
                {
                    if (this.CalibrationType != E_VolumetricCalibrationType.NeverCalibrated)
                    {
                        oValue = LastCalibrationDateTime.ToString("HH:mm");
                    }
                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                }
                return oValue;
            }
        }
        /// <summary>
        /// Ottiene e imposta la tolleranza calibrazione in ml entro il quale il dispenser non prende in considerazione la calibrazione da effettuare
        /// </summary>
        public double CalibrationToleranceMl
        { 
            // This value has no range check; a negative value would make the absolute band in
            // IsInTolerance empty.
            get { return _CalibrationToleranceMl; } 
            set { if (_CalibrationToleranceMl != value) { _CalibrationToleranceMl = value; OnPropertyChanged("CalibrationToleranceMl"); } } 
        }
        /// <summary>
        /// Ottiene e imposta la tolleranza calibrazione in percento entro il quale il dispenser non prende in considerazione la calibrazione da effettuare
        /// </summary>
        public double CalibrationTolerancePerc
        {
            get { return _CalibrationTolerancePerc; }
            set { if (_CalibrationTolerancePerc != value) { _CalibrationTolerancePerc = value; OnPropertyChanged("CalibrationTolerancePerc"); } }
        }
        /// <summary>
        /// Restituisce il tag
        /// </summary>
        public int Tag { get { int oValue = 0; try { if (_Parent != null) { oValue = _Parent.IndexOf(this); } } catch (Exception exc) { _Log.Error("Runtime error", exc); oValue = 0; } return oValue; } }
        /// <summary>
        /// Restituisce e imposta il fattore di calibrazione che sarà visualizzato sull'interfaccia utente
        /// </summary>
        public double BindableGlobalFactor { get { try { return Parent.GlobalThreshold.Factor; } catch (Exception exc) { _Log.Error("Runtime error", exc); throw; } } set { try { Parent.SetGlobalFactor(value); } catch (Exception exc) { _Log.Error("Runtime error", exc); throw; } } }
        /// <summary>
        /// Restituisce il fattore di calibrazione che sarà visualizzato sull'interfaccia utente in formato arrotondato
        /// </summary>
        public double RoundedBindableGlobalFactor 
        {
            get
            {
                // Read outside the try, so an exception from a missing parent reaches the caller
                // before any rounding.
                double value = BindableGlobalFactor;
                try 
                { 
                    if (Parent?.Parent?.Parent?.ParentDispenser != null && Parent.Parent.Parent.ParentDispenser is hDispenserInterfaces.hVirtualDispenser)
                    {
                        var dispenser = Parent.Parent.Parent.ParentDispenser as hDispenserInterfaces.hVirtualDispenser;
                        // Rounds to the digit count of the first block of the virtual dispenser's
                        // unit, for example 1.23456 with 3 digits gives 1.235; other dispensers
                        // get the value unrounded.
                        if (dispenser.BaseUnits?.DoubleWithoutSymbolUnit?.Blocks?.First() != null) value = Math.Round(value, dispenser.BaseUnits.DoubleWithoutSymbolUnit.Blocks.First().MaxDigits);

                    }
                }
                catch (Exception exc) 
                { 
                    _Log.Error("Runtime error", exc);
                    // On failure the unrounded global factor is returned.
                    value = BindableGlobalFactor;
                }
                return value;
            }
        }
        /// <summary>
        /// Restituisce e imposta l'ultimo fattore calibrazione individuato durante la calibrazione avanzata
        /// </summary>
        public double LastDetectedFactor { get { return _LastDetectedFactor; } set { if (value!=_LastDetectedFactor) { _LastDetectedFactor = value; } } }
        /// <summary>
        /// Restituisce e imposta l'ultimo fattore calibrazione individuato durante la calibrazione avanzata con arrotondamento a 3 numeri
        /// </summary>
        public double LastDetectedFactorRounded
        {
            get
            {
                double value = LastDetectedFactor;
                try
                {
                    // Three digits are the fallback when the factor unit is missing or not a
                    // single-block unit.
                    var zeroDigitsRounding = 3;
                    if (FactorUnit != null && FactorUnit is SingleBlockUnit && FactorUnit.Blocks.Count==1) zeroDigitsRounding = FactorUnit.Blocks[0].MaxDigits;
                   
                    value = Math.Round(value, zeroDigitsRounding);
                }
                catch (Exception exc)
                {
                    _Log.Error("Runtime error", exc);
                }
                return value;
            }
        }
        /// <summary>
        /// Restituisce e imposta se l'ultimo fattore calibrazione individuato è congruo con la tipologia di pompa utilizzata
        /// </summary>
        public bool IsLastDetectedFactorInLineWithPumpType { get { return _IsLastDetectedFactorInLineWithPumpType; } set { if (value != _IsLastDetectedFactorInLineWithPumpType) { _IsLastDetectedFactorInLineWithPumpType = value; OnPropertyChanged("IsLastDetectedFactorInLineWithPumpType"); } } }
        /// <summary>
        /// Restituisce e imposta l'ultimo tipo di calibrazione individuata durante la calibrazione avanzata
        /// </summary>
        public E_VolumetricCalibrationType LastCalibrationType { get { return _LastCalibrationType; } set { if (value != _LastCalibrationType) { _LastCalibrationType = value; OnPropertyChanged("LastCalibrationType"); } } }
        /// <summary>
        /// Restituisce e imposta il fattore calibrazione eseguito prima della calibrazione avanzata
        /// </summary>
        public double FactorBeforeAdvancedCalibration { get { return _FactorBeforeAdvancedCalibration; } set { if (value != _FactorBeforeAdvancedCalibration) { _FactorBeforeAdvancedCalibration = value; OnPropertyChanged("FactorBeforeAdvancedCalibration"); } } }
        /// <summary>
        /// Restituisce il tipo di unità di misura di riferimento per le quantità in ml
        /// </summary>
        public IUnit MlUnit{ get{ return _MlUnit; } }
        /// <summary>
        /// Restituisce il tipo di unità di misura di riferimento per le velocità in percento
        /// </summary>
        public IUnit PercUnit { get { return _PercUnit; } }
        /// <summary>
        /// Restituisce il tipo di unità di misura di riferimento per le velocità in Rpm
        /// </summary>
        public IUnit RpmUnit { get { return _RpmUnit; } }
        /// <summary>
        /// Restituisce il tipo di unità di misura di riferimento per i tempi di attesa in secondi decimali
        /// </summary>
        public IUnit DSecUnit { get { return _DSecUnit; } }
        /// <summary>
        /// Restituisce il tipo di unità di misura di riferimento per i fattori di calibrazione
        /// </summary>
        public IUnit FactorUnit { get { return _FactorUnit; } }
        /// <summary>
        /// Metodo per ordinare le soglie di calibrazione dalla più bassa a alta
        /// </summary>
        /// <param name="x">Riferimento alla prima soglia da confrontare</param>
        /// <param name="y">Riferimento alla seconda soglia da confrontare</param>
        /// <returns></returns>
        public static int CompareByMLASC(TELREVEXVolumetricCalibrationThreshold x, TELREVEXVolumetricCalibrationThreshold y)
        {
            try
            {
                int oRetVal = 0;
                // Orders by Ml only, so two thresholds with equal Ml compare as equal and their
                // relative order is not fixed.
                if (x.Ml < y.Ml) oRetVal = -1;
                else if (x.Ml > y.Ml) oRetVal = 1;
                else oRetVal = 0;
                return oRetVal;
            }
            catch (Exception exc) { throw exc; }
        }
        /// <summary>
        /// Metodo per ordinare le soglie di calibrazione dalla più alta alla più bassa
        /// </summary>
        /// <param name="x">Riferimento alla prima soglia da confrontare</param>
        /// <param name="y">Riferimento alla seconda soglia da confrontare</param>
        /// <returns></returns>
        public static int CompareByMLDESC(TELREVEXVolumetricCalibrationThreshold x, TELREVEXVolumetricCalibrationThreshold y)
        {
            // Negating the ascending result gives descending order; the ascending comparer only
            // returns -1, 0 or 1, so negation cannot overflow.
            return -CompareByMLASC(x, y);
        }
        /// <summary>
        /// Inizializza la struttura di lavoro
        /// </summary>
        /// <param name="pParent">Riferimento padre</param>
        void Initialize(TELREVEXVolumetricCalibrationThresholds pParent)
        {
            try
            {
                // Parent is set before the children are reset and the units read, because the
                // units come from the parent chain.
                this.Parent = pParent;
                this.ResetChilds();
                var baseUnits = pParent?.Parent?.BaseUnits;
                if (baseUnits != null)
                {
                    this._MlUnit = baseUnits.MillilitersUnit;
                    this._PercUnit = baseUnits.PercUnit;
                    this._RpmUnit = baseUnits.RpmUnit;
                    this._DSecUnit = baseUnits.DSecondsUnit;
                    this._FactorUnit = baseUnits.DoubleWithoutSymbolUnit;
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        #region calculating methods
        /// <summary>
        /// Metodo per calcolare i passi reali applicando le tarature
        /// </summary>
        /// <param name="pReqMl">
        /// quantità richiesta
        /// </param>
        /// <returns>
        /// passi reali
        /// </returns>
        public virtual uint CalculateActualPumpSteps(double pReqMl)
        {
            try
            {
                //DRCEROXX-1: corretto formula calibrazione con 'fattore correzione'. ottenuto calcolando passi con spese piccole e regolando isteresi e passo goccia come richiesto
                double defaultPumpSteps = CalculateDefaultPumpSteps(pReqMl) / Factor;
                // Optional snap to whole drops. For example, with 850 steps and 30 steps per drop:
                // 850/30 = 28.33, which rounds to 28, giving 840 steps.
                if (RoundAtDropSteps)
                {
                    double dropSteps = DropSteps;
                    // Skips the snap when DropSteps is zero or negative, which would otherwise
                    // divide by zero or flip the sign.
                    if (dropSteps > 0)
                    {
                        defaultPumpSteps = Math.Round(defaultPumpSteps / dropSteps, 0) * dropSteps;
                    }
                }
                // Math.Round uses banker's rounding, so 2.5 becomes 2. A negative result, from a
                // negative request, gives no defined uint.
                return (uint)Math.Round(defaultPumpSteps, 0);
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        /// <summary>
        /// Metodo per calcolare i passi di default applicando le tarature
        /// </summary>
        /// <param name="pReqMl">
        /// quantità richiesta
        /// </param>
        /// <returns>
        /// passi di default
        /// </returns>
        public virtual double CalculateDefaultPumpSteps(double pReqMl)
        {
            try
            {
                double oRetVal = 0;
                if (HasChilds)
                {
                    bool isMatching = false;
                    // Points are sorted by Ml on every call; the stored order is not relied on.
                    List<TELREVEXVolumetricCalibrationPoint> listOfChildOrdered = _Childs.OrderBy(delegate(TELREVEXVolumetricCalibrationPoint myChild)
                    {
                        return myChild.Ml;
                    }).ToList();//modificata in quanto non ordina i valori dei parametri di calibrazione, ho dovuto mettere .tolist
                    // These are fresh (0,0) points, so a request at or below the first point
                    // interpolates from the origin. For example, with a first point of 10 ml at
                    // 1000 steps, 5 ml gives 500 steps.
                    TELREVEXVolumetricCalibrationPoint referenceChild1 = new TELREVEXVolumetricCalibrationPoint(0,0);
                    TELREVEXVolumetricCalibrationPoint referenceChild2 = new TELREVEXVolumetricCalibrationPoint(0,0);
                    // Stops at the first point whose Ml is at or above the request; that point
                    // becomes the upper bound and the one before it the lower bound.
                    for (int i = 0; i < listOfChildOrdered.Count && !isMatching; i++)
                    {
                        if (listOfChildOrdered.ElementAt(i).Ml >= pReqMl)
                        {
                            isMatching = true;
                            referenceChild2 = listOfChildOrdered.ElementAt(i);
                            if (i != 0)
                            {
                                referenceChild1 = listOfChildOrdered.ElementAt(i - 1);
                            }
                        }
                    }
                    //inversione punti di calibrazione se in parte descrescente (se maggiori della media) DRC0X-Y
                    
                    if(referenceChild1.DefaultPumpSteps>referenceChild2.DefaultPumpSteps)// se vero devo invertire gli ml e i passi di default tra le variabili child
                    {
                        double t = referenceChild1.DefaultPumpSteps;
                        referenceChild1 = new TELREVEXVolumetricCalibrationPoint() { Ml = referenceChild1.Ml, DefaultPumpSteps = referenceChild2.DefaultPumpSteps };
                        referenceChild2 = new TELREVEXVolumetricCalibrationPoint() { Ml = referenceChild2.Ml, DefaultPumpSteps = t };
                    }
                    //fine inversione DRC0X-Y
                    if ((isMatching && referenceChild2.Ml == referenceChild1.Ml) || pReqMl == referenceChild2.Ml)
                    {
                        oRetVal = referenceChild2.DefaultPumpSteps;
                    }
                    else if (isMatching)
                    {
                        // Straight-line interpolation between the two points. For example, with
                        // (10 ml, 1000) and (20 ml, 1900), 15 ml gives 90 × 5 + 1000 = 1450 steps.
                        oRetVal = ((referenceChild2.DefaultPumpSteps - referenceChild1.DefaultPumpSteps) / (referenceChild2.Ml - referenceChild1.Ml)) * (pReqMl - referenceChild1.Ml) + ((double)referenceChild1.DefaultPumpSteps);
                    }
                    else if(listOfChildOrdered.Count>1)
                    {
                        if (pReqMl > listOfChildOrdered.Last().Ml)//DRC0x4: il calcolo dell'angolo prendeva sempre gli ultimi due valori
                        {
                            referenceChild2 = listOfChildOrdered.Last();
                            referenceChild1 = listOfChildOrdered.ElementAt(listOfChildOrdered.Count - 2);
                            // Extrapolates past the last point only when the last two points are
                            // more than 10 ml apart and the lower one is above a third of the
                            // upper one. Otherwise a steep or narrow last segment would be
                            // stretched too far.
                            isMatching = referenceChild2.Ml - referenceChild1.Ml > 10 && referenceChild1.Ml > referenceChild2.Ml / 3;
                        }
                        //DRC0x4: se il rapporto è troppo grande o il richiesto troppo più grande del confronto il calcolo va in overflow, in questo caso utilizzo formula base
                        if (isMatching)
                            oRetVal = ((referenceChild2.DefaultPumpSteps - referenceChild1.DefaultPumpSteps) / (referenceChild2.Ml - referenceChild1.Ml)) * (pReqMl - referenceChild1.Ml) + (double)referenceChild1.DefaultPumpSteps;
                        else
                            oRetVal = TELREVEXDefault.DefaultVolumetricCalibration * pReqMl;
                    }
                    else
                    {
                        // With a single point below the request, no slope exists, so the flat
                        // default rate per ml is used.
                        oRetVal = TELREVEXDefault.DefaultVolumetricCalibration * pReqMl;
                    }
                }
                else
                {
                    oRetVal = TELREVEXDefault.DefaultVolumetricCalibration * pReqMl;
                }
                return oRetVal;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        /// <summary>
        /// Metodo per calcolare le Ml reali applicando le tarature
        /// </summary>
        /// <param name="pReqSteps">
        /// passi richiesti
        /// </param>
        /// <returns>
        /// ml reali
        /// </returns>
        public virtual double CalculateActualPumpMl(uint pReqSteps)
        {//DRCEROXX-1 corretto calcolo per adeguamento al calcolo 1/Factor, calcolato con erogazione piccole quantità e suckbackSteps, passo goccia a 0 e richiesta attesa minima
            try
            {
                // Mirror of CalculateActualPumpSteps: multiplying by Factor undoes the division
                // there. Drop rounding is not reversed, so a round trip can differ by up to half a
                // drop.
                return CalculateDefaultPumpMl(pReqSteps * Factor);
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        /// <summary>
        /// Metodo per calcolare le Ml di default applicando le tarature
        /// </summary>
        /// <param name="pReqDefaultPumpSteps">
        /// passi richiesti
        /// </param>
        /// <returns>
        /// ml reali
        /// </returns>
        public virtual double CalculateDefaultPumpMl(double pReqDefaultPumpSteps)
        {
            try
            {
                double oRetVal = 0;
                if (HasChilds)
                {
                    bool isMatching = false;
                    // Sorted by Ml but searched by DefaultPumpSteps. This assumes steps rise with
                    // Ml; the swap below covers a single inverted pair.
                    List<TELREVEXVolumetricCalibrationPoint> listOfChildOrdered = _Childs.OrderBy(delegate (TELREVEXVolumetricCalibrationPoint myChild)
                    {
                        return myChild.Ml;
                    }).ToList();
                    // These (0,0) points make a step count below the first point interpolate from
                    // the origin.
                    TELREVEXVolumetricCalibrationPoint referenceChild1 = new TELREVEXVolumetricCalibrationPoint(0,0);
                    TELREVEXVolumetricCalibrationPoint referenceChild2 = new TELREVEXVolumetricCalibrationPoint(0,0);
                    for (int i = 0; i < listOfChildOrdered.Count && !isMatching; i++)
                    {
                        if (listOfChildOrdered.ElementAt(i).DefaultPumpSteps >= pReqDefaultPumpSteps)
                        {
                            isMatching = true;
                            referenceChild2 = listOfChildOrdered.ElementAt(i);
                            if (i != 0)
                            {
                                referenceChild1 = listOfChildOrdered.ElementAt(i - 1);
                            }
                        }
                    }
                    //DRC0x6: inserito per risolvere il problema di calibrazione che veniva interpretata in modo erroneo siccome non contavano l'isteresi di 0.3 indotta
                    if (referenceChild1.Ml > referenceChild2.Ml)
                    {
                        double t = referenceChild1.Ml;
                        referenceChild1.Ml = referenceChild2.Ml;
                        referenceChild2.Ml = t;
                    }
                    //fine DRC0x6
                    if ((isMatching && referenceChild2.DefaultPumpSteps == referenceChild1.DefaultPumpSteps) || pReqDefaultPumpSteps == referenceChild2.DefaultPumpSteps)
                    {
                        oRetVal = referenceChild2.Ml;
                    }
                    else if (isMatching)
                    {
                        oRetVal = ((referenceChild2.Ml - referenceChild1.Ml) / (referenceChild2.DefaultPumpSteps - referenceChild1.DefaultPumpSteps)) * (pReqDefaultPumpSteps - referenceChild1.DefaultPumpSteps) + referenceChild1.Ml;
                    }
                    else if(listOfChildOrdered.Count>1)
                    {
                        // This branch compares the requested steps against the last point's Ml,
                        // not its steps.
                        if (pReqDefaultPumpSteps > listOfChildOrdered.ElementAt(listOfChildOrdered.Count - 1).Ml)
                        {//DRC0x4: modificato in quanto il calcolo lineare prendeva solo gli ultimi due indici
                        referenceChild2 = listOfChildOrdered.ElementAt(listOfChildOrdered.Count - 1);
                        referenceChild1 = listOfChildOrdered.ElementAt(listOfChildOrdered.Count - 2);
                        // Same guard as the forward conversion, applied to steps: the last segment
                        // must span more than 10 steps, and the lower point must hold more than a
                        // third of the upper point's steps.
                        isMatching = referenceChild2.DefaultPumpSteps - referenceChild1.DefaultPumpSteps > 10 && referenceChild1.DefaultPumpSteps > referenceChild2.DefaultPumpSteps / 3;
                        }
                        if (isMatching)
                            oRetVal = ((referenceChild2.Ml - referenceChild1.Ml)/(referenceChild2.DefaultPumpSteps - referenceChild1.DefaultPumpSteps)) * (pReqDefaultPumpSteps - referenceChild1.DefaultPumpSteps) + referenceChild1.Ml;
                        else
                            oRetVal = pReqDefaultPumpSteps / TELREVEXDefault.DefaultVolumetricCalibration;
                    }
                    else
                    {
                        // A single point gives no slope, so the default rate converts steps back
                        // to ml.
                        oRetVal = pReqDefaultPumpSteps / TELREVEXDefault.DefaultVolumetricCalibration;
                    }
                }
                else
                {
                    oRetVal = pReqDefaultPumpSteps / TELREVEXDefault.DefaultVolumetricCalibration;
                }
                return oRetVal;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        #endregion
        /// <summary>
        /// Metodo per ordinare la lista delle soglie secondo la media erogata
        /// </summary>
        /// <param name="pSortingMode"></param>
        /// <returns></returns>
        public bool OrderByML(E_SortingMode pSortingMode)
        {
            bool oRetVal = false;
            try
            {
                // Any other sorting mode leaves this null; the foreach then throws after the
                // children were already reset, the children are lost, and the method returns
                // false.
                TELREVEXVolumetricCalibrationPoint[] orderedList = null;
                if (pSortingMode == E_SortingMode.SortAscending)
                {
                    orderedList = this.Childs.OrderBy(delegate (TELREVEXVolumetricCalibrationPoint myItem)
                    {
                        return myItem.Ml;
                    }).ToArray();
                }
                else if (pSortingMode == E_SortingMode.SortDescending)
                {
                    orderedList = this.Childs.OrderByDescending(delegate (TELREVEXVolumetricCalibrationPoint myItem)
                    {
                        return myItem.Ml;
                    }).ToArray();
                }
                // The children are re-added in the new order, so collection-changed handlers run
                // again and reassign Parent.
                this.ResetChilds();
                foreach (var item in orderedList)
                {
                    this.AddChild(item);
                }
                oRetVal = true;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                oRetVal = false;
            }
            return oRetVal;
        }
        /// <summary>
        /// Metodo per impostare le opzioni
        /// </summary>
        /// <param name="pOptions">Opzioni</param>
        public void SetOption(TELREVEXVolumetricThresholdOptions pOptions)
        {
            _Options = pOptions;
        }
        /// <summary>
        /// Metodo per ottenere i dati da un' istanza
        /// </summary>
        /// <param name="pSource">Sorgente</param>
        public void GetDataFrom(TELREVEXVolumetricCalibrationThreshold pSource)
        {
            try
            {
                this.Ml = pSource.Ml;
                this.CalibrationToleranceMl = pSource.CalibrationToleranceMl;
                this.CalibrationTolerancePerc = pSource.CalibrationTolerancePerc;
                this.CalibrationType = pSource.CalibrationType;
                // The Factor setter ignores zero or negative values, so a source holding one
                // leaves this Factor unchanged.
                this.Factor = pSource.Factor;
                this.RoundAtDropSteps = pSource.RoundAtDropSteps;
                this.SpeedPerc = pSource.SpeedPerc;
                this.WaitingTimeDsec = pSource.WaitingTimeDsec;
                // Points are deep-copied so the two thresholds do not share point instances.
                // Options, the date and the volatile last-detection fields are not copied.
                this.Points.Clear();
                foreach (var child in pSource.Points)
                {
                    this.Points.Add(new TELREVEXVolumetricCalibrationPoint() { Parent = this, DefaultPumpSteps = child.DefaultPumpSteps, ActualPumpSteps = child.ActualPumpSteps, Ml = child.Ml });
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }
        /// <summary>
        /// Metodo per verificare se il volume calcolato è dentro la percentuale tollerabile
        /// </summary>
        /// <param name="pDispensedMl"></param>
        /// <param name="pRequiredMl"></param>
        /// <returns></returns>
        public bool IsInTolerance(double pDispensedMl, double pRequiredMl)
        {
            bool oRetVal = false;
            try
            {
                // The band is the wider of the percentage and the absolute floor. For example, 20
                // ml at 1 percent gives 0.2 ml, which is above 0.077, so 19.8 to 20.2 passes; 5 ml
                // gives 0.05, so the 0.077 floor is used.
                double percMl = pRequiredMl * this.CalibrationTolerancePerc / 100;
                if (percMl > this.CalibrationToleranceMl)
                {
                    oRetVal = pRequiredMl - percMl <= pDispensedMl && pRequiredMl + percMl >= pDispensedMl;
                }
                else
                {
                    oRetVal = pRequiredMl - this.CalibrationToleranceMl <= pDispensedMl && pRequiredMl + this.CalibrationToleranceMl >= pDispensedMl;
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                oRetVal = false;
            }
            return oRetVal;
        }
        /// <summary>
        /// Metodo per azzerare i dati dell' ultima calibrazione
        /// </summary>
        public void ResetLastCalibrationVolatileData()
        {
            try
            {
                // These fields are runtime-only; ChangeStatusToModifiedRequiredForThisProperty
                // keeps them from marking the item as modified.
                this.IsLastDetectedFactorInLineWithPumpType = false;
                this.LastDetectedFactor = 0;
                this.LastCalibrationType = E_VolumetricCalibrationType.NeverCalibrated;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }
        /// <summary>
        /// Metodo per liberare le risorse
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_Childs != null)
                {
                    _Childs = null;
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }
        }
        #endregion
        /// <summary>
        /// Restituisce se le modifiche degli item vanno propagate al padre
        /// </summary>
        public override bool PropagateChildsPropertyChanged
        {
            get
            {
                return base.PropagateChildsPropertyChanged;
            }
        }
        /// <summary>
        /// Sovrascrive il metodo per propagare le modifiche dei figli
        /// </summary>
        public override void OnChilds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The base runs first, then every added point is reattached to this threshold,
            // including points added directly through Points.
            base.OnChilds_CollectionChanged(sender, e);
            try
            {
                if (e.NewItems != null)
                {
                    foreach (TELREVEXVolumetricCalibrationPoint item in e.NewItems)
                    {
                        item.Parent = this;
                    }
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                throw;
            }
        }
        /// <summary>
        /// Metodo per determinare se recepire o meno la modifica della proprietà
        /// </summary>
        /// <param name="pPropertyName">
        /// nome della proprietà
        /// </param>
        /// <returns>
        /// True se va aggiornato lo stato dell' istanza, false altrimenti
        /// </returns>
        public override bool ChangeStatusToModifiedRequiredForThisProperty(string pPropertyName)
        {
            bool oRetVal = false;
            try
            {
                oRetVal = base.ChangeStatusToModifiedRequiredForThisProperty(pPropertyName);
                if (oRetVal)
                {
                    // The last-detection results are excluded so that recording them does not mark
                    // the threshold as needing to be saved.
                    if (pPropertyName.Equals("IsLastDetectedFactorInLineWithPumpType") || pPropertyName.Equals("LastDetectedFactor") || pPropertyName.Equals("LastCalibrationType"))
                    {
                        oRetVal = false;
                    }
                }
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                oRetVal = false;
            }
            return oRetVal;
        }
        /// <summary>
        /// Metodo per deserializzare
        /// </summary>
        /// <param name="pArgs">
        /// XElement di stringa
        /// </param>
        /// <returns>
        /// True se è andato tutto a buon fine, false altrimenti
        /// </returns>
        public bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool oRetVal = false;
            try
            {
                if (pArgs != null)
                {
                    System.Xml.Linq.XElement actualContainer = pArgs;
                    // Accepts either this element itself or a container holding it by class name.
                    if (!pArgs.Name.LocalName.Equals(ClassName))
                    {
                        actualContainer = pArgs.Element(ClassName);
                    }
                    // The explicit casts throw when an element is missing, so the method stops
                    // partway, returns false, and keeps any fields already assigned.
                    this.Ml = (double)actualContainer.Element("Ml");
                    // A stored zero or negative factor is ignored by the setter and the previous
                    // value stays.
                    this.Factor = (double)actualContainer.Element("Factor");
                    this.RoundAtDropSteps = (bool)actualContainer.Element("RoundAtDropSteps");
                    this.SpeedPerc = (double)actualContainer.Element("SpeedPerc");
                    // Caps a loaded speed whose reduced form exceeds 100 percent.
                    if (this.BindedSpeedPerc > 100) this.BindedSpeedPerc = 100;
                    this.WaitingTimeDsec = (int)actualContainer.Element("WaitingTimeDsec");
                    // Setting the date also pushes it to the parent collection.
                    this.LastCalibrationDateTime = (DateTime)actualContainer.Element("LastCalibrationDateTime");
                    this.CalibrationToleranceMl = (double)actualContainer.Element("CalibrationToleranceMl");
                    this.CalibrationTolerancePerc = (double)actualContainer.Element("CalibrationTolerancePerc");
                    // An unknown calibration type is only logged; the previous type is kept and
                    // loading continues.
                    try { this.CalibrationType = (E_VolumetricCalibrationType)Enum.Parse(typeof(E_VolumetricCalibrationType), actualContainer.Element("CalibrationType").Value); } 
                    catch { _Log.WarnFormat("CalibrationType not recognized: {0}", actualContainer.Element("CalibrationType").Value); }
                    var childsElement = actualContainer.Element("Points");
                    // Existing points are cleared even when the XML has no Points element, so
                    // loading always replaces them.
                    this.ResetChilds();
                    if (childsElement != null)
                    {
                        List<TELREVEXVolumetricCalibrationPoint> temp = new List<TELREVEXVolumetricCalibrationPoint>();
                        foreach (var itemElement in childsElement.Elements())
                        {
                            temp.Add(new TELREVEXVolumetricCalibrationPoint() { Parent = this });
                            temp.Last().FromXElement(itemElement);
                        }
                        // Points are added in Ml order, matching the order that ToXElement writes.
                        foreach (var item in temp.OrderBy(delegate(TELREVEXVolumetricCalibrationPoint myPoint) { return myPoint.Ml; }))
                        {
                            this.AddChild(item);
                        }
                    }
                }
                // Also true for null input, where nothing is loaded.
                oRetVal = true;
            }
            catch (Exception exc)
            {
                oRetVal = false;
                _Log.Error("Runtime error", exc);
            }
            return oRetVal;
        }
        /// <summary>
        /// Metodo per serializzare
        /// </summary>
        /// <returns>
        /// XElement di stringa
        /// </returns>
        public System.Xml.Linq.XElement ToXElement()
        {
            XElement oRetVal = null;
            try
            {
                // Element names must match those read back by FromXElement. Options and the
                // volatile last-detection fields are not saved.
                oRetVal = new XElement(ClassName,
                    new XElement("Ml", Ml),
                    new XElement("Factor", Factor),
                    new XElement("RoundAtDropSteps", RoundAtDropSteps),
                    new XElement("SpeedPerc", SpeedPerc),
                    new XElement("WaitingTimeDsec", WaitingTimeDsec),
                    new XElement("LastCalibrationDateTime", LastCalibrationDateTime),
                    new XElement("CalibrationToleranceMl", CalibrationToleranceMl),
                    new XElement("CalibrationTolerancePerc", CalibrationTolerancePerc),
                    new XElement("CalibrationType", CalibrationType)
                    );
                if (HasChilds) oRetVal.Add(new XElement("Points", from item in Childs orderby item.Ml select item.ToXElement()));
                else oRetVal.Add(new XElement("Points",""));
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                // A null return signals failure; callers must check for it.
                oRetVal = null;
            }
            return oRetVal;
        }
    }
}
