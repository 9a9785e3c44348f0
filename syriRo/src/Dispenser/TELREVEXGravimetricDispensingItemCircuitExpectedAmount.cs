/*
 * Converts a scale weight into the amount one circuit has dispensed, using weight-fraction points
 * that give the fraction of each weight range that counts toward the amount. StartingPointG is the
 * lowest starting point. GetDispensedAmountG sums the fractions from that point up to the current
 * weight, which it can first cap at ExpectedStopPointG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velveVex;
using System.ComponentModel;

namespace syriRo.Dispenser
{
    public class TELREVEXGravimetricDispensingItemCircuitExpectedAmount : INotifyPropertyChanged
    {
        #region VARIABLES
        private ILog _Log = null;
        #endregion
        #region CONSTRUCTOR
        public TELREVEXGravimetricDispensingItemCircuitExpectedAmount()
        {
            _Log = LogManager.GetLogger(this.GetType().Name);
        }
        #endregion
        #region PROPERTIES
        /// <summary>
        /// The lowest StartingPointG among the points, or 0 when the list is null or empty; for a
        /// weight at or below this value, GetDispensedAmountG returns 0.
        /// </summary>
        public double StartingPointG
        {
            get
            {
                try
                {
                    double myRet = 0.0;
                    if (WeightFractionPoints != null && WeightFractionPoints.Count > 0)
                    {
                        myRet = WeightFractionPoints.Min(item => item.StartingPointG);
                    }
                    return myRet;
                }
                catch (Exception ex)
                {
                    _Log.Error("Runtime error", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// GetDispensedAmountG reads this only when StopRefreshAfterStopPoint is true, using it as
        /// an upper limit on the weight.
        /// </summary>
        private double _ExpectedStopPointG = 0.0;
        public double ExpectedStopPointG
        {
            get
            {
                return _ExpectedStopPointG;
            }
            set
            {
                if (_ExpectedStopPointG != value)
                {
                    _ExpectedStopPointG = value;
                    OnPropertyChanged("ExpectedStopPointG");
                }
            }
        }

        /// <summary>
        /// Points may be in any order, because GetDispensedAmountG sorts them by StartingPointG.
        /// Each point's WeightFraction applies from its own StartingPointG up to the next point's.
        /// </summary>
        private List<TELREVEXGravimetricDispensingCircuitWeightFractionPoint> _WeightFractionPoints = new List<TELREVEXGravimetricDispensingCircuitWeightFractionPoint>();
        public List<TELREVEXGravimetricDispensingCircuitWeightFractionPoint> WeightFractionPoints
        {
            get
            {
                return _WeightFractionPoints;
            }
            set
            {
                if (_WeightFractionPoints != value)
                {
                    _WeightFractionPoints = value;
                    OnPropertyChanged("WeightFractionPoints");
                }
            }
        }

        /// <summary>
        /// When true, GetDispensedAmountG caps the weight at ExpectedStopPointG, so the amount
        /// stops growing once the scale passes the stop point.
        /// </summary>
        private bool _StopRefreshAfterStopPoint = false;
        public bool StopRefreshAfterStopPoint
        {
            get
            {
                return _StopRefreshAfterStopPoint;
            }
            set
            {
                if (_StopRefreshAfterStopPoint != value)
                {
                    _StopRefreshAfterStopPoint = value;
                    OnPropertyChanged("StopRefreshAfterStopPoint");
                }
            }
        }

        private bool _StopSendWeightAfterStopPoint = false;
        public bool StopSendWeightAfterStopPoint
        {
            get
            {
                return _StopSendWeightAfterStopPoint;
            }
            set
            {
                if (_StopSendWeightAfterStopPoint != value)
                {
                    _StopSendWeightAfterStopPoint = value;
                    OnPropertyChanged("StopSendWeightAfterStopPoint");
                }
            }
        }

        private int _ScaleWeightDigits = 2;
        public int ScaleWeightDigits
        {
            get
            {
                return _ScaleWeightDigits;
            }
            set
            {
                if (_ScaleWeightDigits != value)
                {
                    _ScaleWeightDigits = value;
                    OnPropertyChanged("ScaleWeightDigits");
                }
            }
        }
        #endregion
        #region PUBLIC METHODS
        /// <summary>
        /// Each selected point contributes the width of its range times its WeightFraction, and the
        /// last range ends at the weight itself. With points (0 g, 0.5) and (10 g, 0.8), a weight
        /// of 15 g gives 10 × 0.5 + 5 × 0.8 = 9 g. With the cap on and a stop point of 12 g, the
        /// result is 10 × 0.5 + 2 × 0.8 = 6.6 g.
        /// </summary>
        public double GetDispensedAmountG(double pScaleWeightG)
        {
            try
            {
                double myConfrontedDispensedG = 0.0;
                double myWeight = pScaleWeightG;
                if (myWeight > StartingPointG)
                {
                    if (StopRefreshAfterStopPoint)
                    {//considero il punto di stop per misurare la quantità erogata
                        if (myWeight > ExpectedStopPointG)
                        {
                            myWeight = ExpectedStopPointG;
                        }
                    }

                    // The comparison is strict, so a point whose StartingPointG equals the weight
                    // is left out. The query is deferred, so each Count, ElementAt and Last
                    // enumerates and sorts it again.
                    var myWeightFractionPointSelected = WeightFractionPoints.Where(item => myWeight > item.StartingPointG).OrderBy(item => item.StartingPointG);
                    if (myWeightFractionPointSelected != null && myWeightFractionPointSelected.Count() > 0)
                    {//ho trovato più linee sotto la curva del peso fatto
                        myConfrontedDispensedG = 0.0;
                        for (int i = 0; i < myWeightFractionPointSelected.Count() - 1; i++)
                        {//ciclo su tutte le linee trovate tranne l'ultima
                            // Sums the ranges between consecutive selected points; with a single
                            // selected point the loop does nothing and only the last range counts.
                            myConfrontedDispensedG += (myWeightFractionPointSelected.ElementAt(i + 1).StartingPointG - myWeightFractionPointSelected.ElementAt(i).StartingPointG) * myWeightFractionPointSelected.ElementAt(i).WeightFraction;
                        }
                        //considero l'ultima linea trovata
                        myConfrontedDispensedG += (myWeight - myWeightFractionPointSelected.Last().StartingPointG) * myWeightFractionPointSelected.Last().WeightFraction;
                    }
                }

                return myConfrontedDispensedG;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion
        #region EVENT HANDLERS
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
