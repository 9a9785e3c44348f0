/*
 * Holds one pump's motion settings (acceleration and deceleration ramps, boost time, start/stop
 * speed and motor power percentages) with change notification, and saves or loads them as XML.
 * Setters raise OnPropertyChanged only when the stored value actually changes. Derived views such
 * as seconds, milliseconds and percentages convert from a single backing field, so one write
 * notifies every view built on it. Speed and percentage inputs pass through TELREVEXDefault
 * validation before storage. ToXElement and FromXElement use the same element names, so a saved
 * element can be read back.
 */
using System;
using System.Xml.Linq;
using velveVex;
using hStorageManagementPCL;
using syriRo.Protocol;
using hDispenserInterfaces;


namespace syriRo.Dispenser
{
  /// <summary>
  /// Configurazione di una pompa
  /// </summary>
  public class TELREVEXPumpItemConfiguration : hSynchronizableBaseItem, IXElementSerializableItem
    {
      /// <summary>
      /// Assigned only by the constructor; Parent has no setter, so the circuit cannot change after
      /// construction.
      /// </summary>
      private ICircuit _Parent;  
        /// <summary>
        /// The parameterless constructor leaves the parent circuit null.
        /// </summary>
        public TELREVEXPumpItemConfiguration() : this(null) { }
        public TELREVEXPumpItemConfiguration(ICircuit pParent)
        {
            _Parent=pParent;
        }

        /// <summary>
        /// Circuito parent
        /// </summary>
        public ICircuit Parent
        {
            get
            {
                return _Parent;
            }
        }



        /// <summary>
        /// Acceleration ramp value
        /// </summary>
        private short _AccelerationRamp=800;
        public short AccelerationRamp
        {
            get
            {
                return _AccelerationRamp;
            }
            set
            {
                if (_AccelerationRamp != value)
                {
                    _AccelerationRamp = value;
                    OnPropertyChanged(@"AccelerationRamp");
                }
            }
        }


        /// <summary>
        /// Deceleration ramp value
        /// </summary>
        private short _DecelerationRamp=2500;
        public short DecelerationRamp
        {
            get
            {
                return _DecelerationRamp;
            }
            set
            {
                if (_DecelerationRamp != value)
                {
                    _DecelerationRamp = value;
                    OnPropertyChanged(@"DecelerationRamp");
                }
            }
        }

        /// <summary>
        /// Boost time expressed in decimal seconds
        /// </summary>
        private int _BoostTimeDsec=10;
        public int BoostTimeDsec
        {
            get
            {
                return _BoostTimeDsec;
            }
            // BoostTimeSec and BoostTimeMSec are computed from this field, so their notifications
            // are raised here too.
            set
            {
                if (_BoostTimeDsec!=value)
                {
                    _BoostTimeDsec=value;
                    OnPropertyChanged(@"BoostTimeDsec");
                    OnPropertyChanged(@"BoostTimeSec");
                    OnPropertyChanged(@"BoostTimeMSec");
                }
            }
        }

    /// <summary>
    /// Boost time expressed in seconds
    /// </summary>
        public double BoostTimeSec
        {
            get
            {
              return _BoostTimeDsec / 10.0;
            }
            set
            {
                // Truncates toward zero: 1.25 s becomes 12.5 and is stored as 12, so it reads back
                // as 1.2 s.
                BoostTimeDsec = (int)(value * 10.0);
            }
        }

    /// <summary>
    /// Boost time expressed in milliseconds
    /// </summary>
        public int BoostTimeMSec
        {
            get
            {
                // Deciseconds times 100; the default of 10 gives 1000 ms.
                return (int)(_BoostTimeDsec * 100.0);
            }
            set
            {
                // Truncates as well: 1050 ms stores 10 and reads back as 1000, and any value under
                // 100 ms stores 0.
                BoostTimeDsec = (int)(value / 100.0);
            }
        }

  

        /// <summary>
        /// Velocità di avvio e di arresto
        /// </summary>
        private short _StartStopSpeedRpm = 50;


        /// <summary>
        /// Velocità di avvio e di arresto in rpm
        /// </summary>
        public short StartStopSpeedRpm
        {
            get
            {
                return _StartStopSpeedRpm;
            }
            set
            {
              // Validation runs before the comparison, so change detection and storage both use
              // the validated value, narrowed to short.
              value = (short)TELREVEXDefault.ValidateRpmValue(value);
                if (_StartStopSpeedRpm != value)
                {
                    
                    _StartStopSpeedRpm = value;
                    OnPropertyChanged(@"StartStopSpeedRpm");
                    OnPropertyChanged(@"StartStopSpeedPerc");
                    // Both percentage properties are derived from the rpm value, so they are
                    // notified whenever it changes.
                    OnPropertyChanged(@"BindedSpeedPerc"); 
                }
            }
        }


        /// <summary>
        /// Velocità di avvio e di arresto in percentuale
        /// </summary>
        public double StartStopSpeedPerc
        {
            get
            {
              return TELREVEXDefault.GetSpeedPercFromRpm(StartStopSpeedRpm);
            }
          set
          {
            value=TELREVEXDefault.ValidatePercValue(value);
            // The percentage itself is never stored: it is converted to rpm here, and the getter
            // converts back from rpm.
            StartStopSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value);
          }
        }

        /// <summary>
        /// Velocità di lavoro a nastri legati in percentuale
        /// </summary>
        public double BindedSpeedPerc
        {
          get
          {
            // Chained derivation: rpm to percentage, then percentage to the reduced bound-belt
            // speed.
            return TELREVEXDefault.GetReducedSpeedPercFromSpeedPerc(StartStopSpeedPerc);
          }
          set
          {
            value=TELREVEXDefault.ValidatePercValue(value);
            // Maps the reduced value back to a full percentage and stores it through the
            // StartStopSpeedPerc setter, which converts it to rpm.
            StartStopSpeedPerc = TELREVEXDefault.GetSpeedPercFromReducedSpeedPercValue(value);
          }
        }



    private double _PumpMotorPowerInBoostModePerc = 77d;
    /// <summary>
    /// Potenza fornita al motore della pompa nella fase di boost in percentuale
    /// </summary>
    public double PumpMotorPowerInBoostModePerc
    {
      get { return _PumpMotorPowerInBoostModePerc; }
      set
      {
        // The equality check uses the raw input; validation runs only when that input differs from
        // the stored value.
        if (_PumpMotorPowerInBoostModePerc != value)
        {
          value=TELREVEXDefault.ValidatePercValue(value);
          _PumpMotorPowerInBoostModePerc = value;
          OnPropertyChanged("PumpMotorPowerInBoostModePerc");
        }
      }
    }

    private double _PumpMotorPowerInDispenseModePerc = 48d;
    /// <summary>
    /// Potenza fornita al motore della pompa nella fase di dispensing in percentuale
    /// </summary>
    public double PumpMotorPowerInDispenseModePerc
    {
      get { return _PumpMotorPowerInDispenseModePerc; }
      set
      {
        if (_PumpMotorPowerInDispenseModePerc != value)
        {
          value=TELREVEXDefault.ValidatePercValue(value);
          _PumpMotorPowerInDispenseModePerc = value;
          OnPropertyChanged("PumpMotorPowerInDispenseModePerc");
        }
      }
    }



    /// <summary>
    /// Scrive su questo oggetto le impostazioni di configurazione contenute in un xElement
    /// </summary>
    /// <param name="pArgs"></param>
    /// <returns></returns>
    public bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool Result = false;
            try
            {
              XElement iElement = pArgs;
              // Accepts either the element named ClassName itself or a parent element that
              // contains it.
              if (!pArgs.Name.LocalName.Equals(ClassName))
              {
                iElement = pArgs.Element(ClassName);
              }

              // The explicit XElement-to-int conversion throws when the element is missing. The
              // exception is caught below, and the method then returns false.
              AccelerationRamp = (Int16)(int)iElement.Element(@"AccelerationRamp");
              DecelerationRamp = (Int16)(int)iElement.Element(@"DecelerationRamp");
              StartStopSpeedRpm = (Int16)(int)iElement.Element(@"StartStopSpeedRpm");
              BoostTimeDsec = (int)iElement.Element(@"BoostTimeDsec");
              // The two power elements are optional; when absent, the same 48 and 77 used as field
              // defaults are applied.
              PumpMotorPowerInDispenseModePerc = (iElement.Element(@"PumpMotorPowerInDispenseModePerc")!=null) ? (Double)iElement.Element(@"PumpMotorPowerInDispenseModePerc") : 48.0;
              PumpMotorPowerInBoostModePerc = (iElement.Element(@"PumpMotorPowerInBoostModePerc")!=null) ? (Double)iElement.Element(@"PumpMotorPowerInBoostModePerc") : 77.0;

              Result = true;
            }
            catch (Exception iEx)
            {
                // Properties assigned before the failing element keep their new values; nothing is
                // rolled back.
                Result = false;
                _Log.Error(@"Runtime error", iEx);
            }
            return Result;
        }

        /// <summary>
        /// Genera un elemento XML con le impostazioni di questa pompa
        /// </summary>
        /// <returns></returns>
        public System.Xml.Linq.XElement ToXElement()
        {
            try
            {
                // Element names match those read by FromXElement, so the output loads back through
                // it.
                XElement iResult = new XElement(
                    ClassName,
                    new XElement(@"AccelerationRamp", AccelerationRamp),
                    new XElement(@"DecelerationRamp", DecelerationRamp),
                    new XElement(@"StartStopSpeedRpm", StartStopSpeedRpm),
                    new XElement(@"BoostTimeDsec", BoostTimeDsec),
                    new XElement(@"PumpMotorPowerInBoostModePerc", PumpMotorPowerInBoostModePerc),
                    new XElement(@"PumpMotorPowerInDispenseModePerc", PumpMotorPowerInDispenseModePerc)
                    );

                return iResult;
            }
            catch (Exception iEx)
            {
                _Log.Error(@"Runtime error", iEx);
                // Rethrows after logging, whereas FromXElement swallows its exceptions and returns
                // false.
                throw;
            }
        }

    }
}
