using System.IO.Ports;
using System.ComponentModel;
using System.Timers;
using HERO_UnitText;
using SelbeBex.Statics;

namespace ZalbeTro
{
    /// <summary>
    /// Raised with each new weight reading.
    /// </summary>
    public delegate void WeightReceivedEventHandler(object sender, WeightReceivedArgs pWeight);

    public interface IScale : hDefaultScalePCL.IDefaultScale, INotifyPropertyChanged
    {
        #region Scale tolerance properties

        Weight TareTolerance { get; set; }

        int TareTimeOut { get; set; }

        int TareReSendInterval { get; set; }

        int TareWaitingTimeAfterSent { get; set; }

        string TareCommand { get; set; }

        #endregion

        #region Virtual Tare management

        /// <summary>
        /// If this is set true each time we read a weight the value is stored in _LastReadValue and on Tare call, this value is read and stored into _TareWeight then
        /// next values are readed minus TareWeight.
        /// If this is set true CurrentWeight are modified also by setting TareWeight.Ex. If current weight = 5 and we tare, CurrentWeight.ScaleWeight become 0 and set
        /// TareWeight = 5, after the new scale weight 16, CurrentWeight.ScaleWeight become 16-5=11
        /// </summary>
        bool VirtualTareManagementEnabled { get; set; }

        #endregion

        #region Read-only informations

        SteadyWeight CurrentWeight { get; }

        #endregion

        #region SteadyTolerance

        Weight DefaultSteadyTolerance { get; set; }

        Weight SteadyInformationFromScaleNecessaryThreshold { get; set; }

        bool SteadyInformationFromScaleAlwaysEnough { get; set; }

        int SteadyInformationFromScaleCounter { get; set; }

        int SteadyTimeOut { get; set; }

        #endregion

        #region Read-only informations based on current ScaleMode and CurrentTareMode

        Weight CurrentSteadyTolerance { get; }

        int CurrentSteadyMinTime { get; }

        int CurrentSteadyMinCount { get; }

        #endregion

        int DefaultGetSteadyWeightInitialWaiting { get; set; }

        #region Measure Unit Management

        Unit ScaleUnit { get; set; }

        Unit PCUnit { get; set; }

        Unit DeviceUnit { get; set; }

        #endregion

        #region Error management

        int CommunicationTimeOut { get; set; }

        int ConnectionTimeOut { get; set; }

        int MaxAllowedDataErrors { get; set; }

        int ConnectionMinDataOkCount { get; set; }

        /// <summary>
        /// Counter for data errors
        /// </summary>
        int DataErrorsCounter { get; set; }

        int DataOkCounter { get; set; }

        #endregion

        #region Flow Rate read-only properties

        double CurrentScaleUnitPerMinuteFlowRate { get; }

        double CurrentPCUnitPerMinuteFlowRate { get; }

        double CurrentDeviceUnitPerMinuteFlowRate { get; }

        double KgPerMinuteFlowRate { get; }

        #endregion

        #region Modes

        /// <summary>
        /// Tare Mode: it is possible that a scale does not contain the tare function. In this case we want to trick it adding an event to the label on scale display,
        /// so we read a value each time scale answer and save this value as a virtual tare with all functions based on a tare.
        /// </summary>
        E_TareMode TareMode { get; set; }

        #endregion

        #region Read-only

        SteadyWeight CurrentTareWeight { get; }

        Weight CurrentTotalWeight { get; }

        #endregion

        #region Steady Flow Rate Detection

        bool IsDetectingSteadyFlowRate { get; }

        DetectedFlowRates DetectedSteadyFlowRate { get; }

        double FlowRateLtPerMinutesToleranceAbs { get; set; }

        double FlowRateLtPerMinutesTolerancePerc { get; set; }

        double FlowRateSteadyMinTime { get; set; }

        int FlowRateSteadyAverageItemCount { get; set; }

        #endregion

        #region Methods

        SteadyWeight GetSteadyWeight();

        SteadyWeight GetSteadyWeight(Weight pSteadyTolerance);

        SteadyWeight GetSteadyWeight(Weight pSteadyTolerance, int pSteadyMinTime, int pSteadyMinCount);

        bool IsFromScaleSteady();

        double GetLtPerMinuteFlowRate(double pSw);

        void ResetCurrentTareWeight();

        void StartDetectSteadyFlowRate(double pSw);

        void StartDetectSteadyFlowRate(double pFlowRateLtPerMinutesToleranceAbs, double pFlowRateLtPerMinutesTolerancePerc, double pFlowRateSteadyMinTime, double pSw);

        bool StopDetectSteadyFlowRate();

        #endregion

        #region Events

        event WeightReceivedEventHandler WeightReceived;

        #endregion
    }

    /// <summary>
    /// Adds the serial port and line terminator that the serial drivers use to frame readings.
    /// </summary>
    public interface IVSerialScale : IScale
    {
        #region Scale Port

        /// <summary>
        /// Port for connection
        /// </summary>
        SerialPort Port { get; set; }

        /// <summary>
        /// Information that marks the end of each line of scale (the string between two consecutive lines), always contains
        /// two bytes: 13 and 10
        /// </summary>
        string EndInformationString { get; set; }

        #endregion
    }

    /// <summary>
    /// Real sends a tare command to the scale; Virtual keeps the tare in software.
    /// </summary>
    public enum E_TareMode
    {
        Real,
        Virtual
    };
}
