/*
 * Declares the contract for a weighing scale driver: connecting and disconnecting, taring, reading
 * a steady weight, and reporting weights and status through events and property-change
 * notifications. Each operation comes as a blocking call and as a Task-returning twin with the
 * same result type. Tare and steady-weight reads also have overloads that take tolerances and
 * counts per call, named like the calibration properties.
 */
using System.Threading.Tasks;
using System.ComponentModel;

namespace hDefaultScalePCL
{
    #region Event Delegates
    public delegate void WeightReceivedSimpleEventHandler(object sender, double pWeightG);
    /// <summary>
    /// The status and weight events carry their own argument classes, while BaseWeightReceived
    /// passes only a bare double.
    /// </summary>
    public delegate void ScaleWeightChangedEventHandler(object sender, hDefaultScalePCL.ScaleWeightChangedEventArgs pArgs);
    public delegate void ScaleStatusChangedEventHandler(object sender, hDefaultScalePCL.ScaleStatusChangedArgs pStatus);
    #endregion

    public interface IDefaultScale : INotifyPropertyChanged
    {
        #region Properties

        //Scale Infos
        double CurrentScaleWeight { get; }
        bool IsSteady { get;}
        E_ScaleStatus ScaleStatus { get; set; }

        //Scale configuration
        string ScaleCode { get; }
        string ScaleInfo { get; }
        E_ScaleMode ScaleMode { get; set; }

        //Scale Calibration parameters
        int ScaleDigits { get; set; }
        double TareToleranceWeight { get; set; }
        double SteadyToleranceWeight { get; set; }
        int DefaultSteadyMinTime { get; set; }
        int DefaultSteadyMinCount { get; set; }
        int SteadyInformationFromScaleMinCount { get; set; }
        bool AutodetectScaleDigits { get; set; }

        #endregion

        #region Methods

        //Connect
        bool Connect();
        Task<bool> ConnectAsync();

        //Disconnect
        bool Disconnect();
        Task<bool> DisconnectAsync();

        //Tare
        E_TareResult Tare();
        /// <summary>
        /// Arguments follow the order TareToleranceWeight, SteadyToleranceWeight,
        /// DefaultSteadyMinTime, DefaultSteadyMinCount, SteadyInformationFromScaleMinCount, so a
        /// caller can pass the configured properties straight through.
        /// </summary>
        E_TareResult Tare(double pTareTolerance, double pSteadyTolerance, int pSteadyMinTime, int pSteadyMinCount, int pSteadyInformationFromScaleMinCount);
        Task<E_TareResult> TareAsync();
        Task<E_TareResult> TareAsync(double pTareTolerance, double pSteadyTolerance, int pSteadyMinTime, int pSteadyMinCount, int pSteadyInformationFromScaleMinCount);

        //Gets the steady weight
        IGetSteadyWeightResult GetCurrentSteadyWeight();
        /// <summary>
        /// Same arguments as the tare overload but without the tare tolerance; the result holds the
        /// weight and whether it counted as steady.
        /// </summary>
        IGetSteadyWeightResult GetCurrentSteadyWeight(double pSteadyTolerance, int pSteadyMinTime, int pSteadyMinCount, int pSteadyInformationFromScaleMinCount);
        Task<IGetSteadyWeightResult> GetCurrentSteadyWeightAsync();
        Task<IGetSteadyWeightResult> GetCurrentSteadyWeightAsync(double pSteadyTolerance, int pSteadyMinTime, int pSteadyMinCount, int pSteadyInformationFromScaleMinCount);

        #endregion

        #region Events

        event WeightReceivedSimpleEventHandler BaseWeightReceived;
        event ScaleStatusChangedEventHandler ScaleStatusChanged;
        event ScaleWeightChangedEventHandler ScaleWeightChanged;

        #endregion
    }
}
