/*
 * Holds the parameters of one gravimetric dispense and reports every change through
 * INotifyPropertyChanged. The gram thresholds (ramp start, ramp stop, drops start, wait for steady
 * weight) each expose a companion TotTailG value, computed as TargetG minus that threshold.
 * ExpectedResultG works out the weight the dispense should reach from the start mode, the
 * primary/secondary role and the low-speed tail. Clone copies the object and gives the copy its
 * own speed-info objects.
 */
using velveVex;
using hStorageManagementPCL;
using System;
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXGetGravimetricDispenseDataResult : INotifyPropertyChanged
    {
        /// <summary>
        /// Logger named after the runtime type name, used by ExpectedResultG and Clone to record an
        /// error before rethrowing it.
        /// </summary>
        private ILog _Log;

        private TELREVEXGravimetricSpeedInfo _HighSpeedInfo;
        private TELREVEXGravimetricSpeedInfo _LowSpeedInfo;
        private double _StartRampG;
        private double _StopRampG;
        private double _StartDropsG;
        private double _StartWaitForSteadyWeightG;
        private int _DropsSteps;
        private int _DropsWaitingTimeDSec;
        private double _DropsSpeedPerc;
        private double _TargetG;
        private double _ToleratedG;
        private E_GravimetricDispenseStartMode _StartMode;
        private bool _IsSecondary;
        /// <summary>
        /// Starts true, so a new secondary dispense is expected to end at the ramp-stop threshold
        /// unless this is changed.
        /// </summary>
        private bool _StopSecondaryAfterRamp = true;
        private TELREVEXGravimetricCalibrationData _ParentCalibration;

        /// <summary>
        /// The constructor only sets up the logger; every dispense parameter keeps its default
        /// until a setter assigns it.
        /// </summary>
        public TELREVEXGetGravimetricDispenseDataResult()
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        public TELREVEXGravimetricSpeedInfo HighSpeedInfo { get { return _HighSpeedInfo; } set { if (_HighSpeedInfo != value) { _HighSpeedInfo = value; OnPropertyChanged("HighSpeedInfo"); } } }
        public TELREVEXGravimetricSpeedInfo LowSpeedInfo { get { return _LowSpeedInfo; } set { if (_LowSpeedInfo != value) { _LowSpeedInfo = value; OnPropertyChanged("LowSpeedInfo"); } } }
        /// <summary>
        /// Each threshold setter also raises the notification for its TotTailG companion, because
        /// that value is computed from the threshold.
        /// </summary>
        public double StartRampG { get { return _StartRampG; } set { if (_StartRampG != value) { _StartRampG = value; OnPropertyChanged("StartRampG"); OnPropertyChanged("StartRampTotTailG"); } } }
        /// <summary>
        /// Example: TargetG 50 and StartRampG 45 give a remaining 5 g.
        /// </summary>
        public double StartRampTotTailG { get { return (TargetG - StartRampG); } }
        public double StopRampG { get { return _StopRampG; } set { if (_StopRampG != value) { _StopRampG = value; OnPropertyChanged("StopRampG"); OnPropertyChanged("StopRampTotTailG"); } } }
        public double StopRampTotTailG { get { return (TargetG - StopRampG); } }
        public double StartDropsG { get { return _StartDropsG; } set { if (_StartDropsG != value) { _StartDropsG = value; OnPropertyChanged("StartDropsG"); OnPropertyChanged("StartDropsTotTailG"); } } }
        public double StartDropsTotTailG { get { return (TargetG - StartDropsG); } }
        public double StartWaitForSteadyWeightG { get { return _StartWaitForSteadyWeightG; } set { if (_StartWaitForSteadyWeightG != value) { _StartWaitForSteadyWeightG = value; OnPropertyChanged("StartWaitForSteadyWeightG"); OnPropertyChanged("StartWaitForSteadyWeightTotTailG"); } } }
        public double StartWaitForSteadyWeightTotTailG { get { return (TargetG - StartWaitForSteadyWeightG); } }
        public int DropsSteps { get { return _DropsSteps; } set { if (_DropsSteps != value) { _DropsSteps = value; OnPropertyChanged("DropsSteps"); } } }
        public int DropsWaitingTimeDSec { get { return _DropsWaitingTimeDSec; } set { if (_DropsWaitingTimeDSec != value) { _DropsWaitingTimeDSec = value; OnPropertyChanged("DropsWaitingTimeDSec"); } } }
        public double DropsSpeedPerc { get { return _DropsSpeedPerc; } set { if (_DropsSpeedPerc != value) { _DropsSpeedPerc = value; OnPropertyChanged("DropsSpeedPerc"); } } }
        
        public double TargetG { get { return _TargetG; } set { if (_TargetG != value) { _TargetG = value; OnPropertyChanged("TargetG"); } } }
        public double ToleratedG { get { return _ToleratedG; } set { if (_ToleratedG != value) { _ToleratedG = value; OnPropertyChanged("ToleratedG"); } } }
        
        /// <summary>
        /// The result is 0 in AlreadyInTolerance mode and TargetG for a primary. A secondary ends
        /// at StopRampG or StartDropsG, depending on StopSecondaryAfterRamp, plus the low-speed
        /// tail.
        /// </summary>
        public double ExpectedResultG 
        {
            get
            {
                try
                {
                    double xExpectedResultG = 0;
                    if (StartMode != E_GravimetricDispenseStartMode.AlreadyInTolerance)
                    {
                        if (IsPrimary) xExpectedResultG = TargetG;
                        else
                        {
                            double? xTailG = LowSpeedInfo?.TailG;
                            // A missing or negative tail counts as zero, so it never lowers the
                            // threshold. Example: StopRampG 10 with TailG 0.4 gives 10.4, and with
                            // TailG -0.2 gives 10.
                            if ((xTailG == null) || (xTailG < 0)) xTailG = 0;

                            if (StopSecondaryAfterRamp) xExpectedResultG = StopRampG + (double)xTailG;
                            else xExpectedResultG = StartDropsG + (double)xTailG;
                        }
                    }

                    return xExpectedResultG;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }


        public E_GravimetricDispenseStartMode StartMode { get { return _StartMode; } set { if (_StartMode != value) { _StartMode = value; OnPropertyChanged("StartMode"); } } }


        public bool IsSecondary { get { return _IsSecondary; } set { if (_IsSecondary != value) { _IsSecondary = value; OnPropertyChanged("IsSecondary"); OnPropertyChanged("IsPrimary"); } } }
        public bool StopSecondaryAfterRamp { get { return _StopSecondaryAfterRamp; } set { if (_StopSecondaryAfterRamp != value) { _StopSecondaryAfterRamp = value; OnPropertyChanged("StopSecondaryAfterRamp"); } } }
        /// <summary>
        /// Setting IsPrimary goes through IsSecondary, so both change notifications are raised.
        /// </summary>
        public bool IsPrimary { get { return !IsSecondary; } set { IsSecondary = !value; } }


        public TELREVEXGravimetricCalibrationData ParentCalibration { get { return _ParentCalibration; } set { if (_ParentCalibration != value) { _ParentCalibration = value; OnPropertyChanged("ParentCalibration"); } } }

        public object Clone()
        {
            try
            {
                // MemberwiseClone copies every field as it stands, so ParentCalibration and the
                // logger still point to the same objects as in the source.
                TELREVEXGetGravimetricDispenseDataResult xTELREVEXGetGravimetricDispenseDataResult = (TELREVEXGetGravimetricDispenseDataResult)MemberwiseClone();
                // The speed infos are replaced with their own clones, so the copy can edit them
                // without changing this instance; a null source stays null.
                xTELREVEXGetGravimetricDispenseDataResult.HighSpeedInfo = this.HighSpeedInfo?.Clone() as TELREVEXGravimetricSpeedInfo;
                xTELREVEXGetGravimetricDispenseDataResult.LowSpeedInfo = this.LowSpeedInfo?.Clone() as TELREVEXGravimetricSpeedInfo;

                return xTELREVEXGetGravimetricDispenseDataResult;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            // The null-conditional call makes this a no-op when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }
    }
}
