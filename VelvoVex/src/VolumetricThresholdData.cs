/*
 * Holds one volumetric threshold band (an ml bound, speed and tolerance percentages, a dividing
 * factor and optional calibration points) and turns a requested volume into motor steps.
 * CalculateSteps sorts the points by ascending ML, finds the first point at or above the request
 * and interpolates from the point before it. Past the last point it extrapolates only under a
 * spacing rule; otherwise it multiplies by DefaultVolumetricCalibration, then divides by Factor
 * and rounds. The static comparers order bands by ML for the owning list's sort, and Parent is
 * left out of XML and set again by that list's Add and Insert.
 */
using System;
using hDispenserInterfaces;

using HERO_UnitText;
using Microsoft.VisualBasic;
using System.Windows.Forms;

using System.Xml.Serialization;


namespace VelvoVex
{
    [Serializable]
    public partial class VolumetricThresholdData : IVolumetricThresholdData
    {
        /// <summary>
        /// _ML is the band's upper bound: the owning list's GetIndexFromML picks the first band
        /// whose ML is at or above a requested amount.
        /// </summary>
        protected double _ML;
        /// <summary>
        /// CalculateSteps uses _Points only when this flag is true, so points stored while it is
        /// false are ignored.
        /// </summary>
        protected bool _HasPoints;
        protected IVolumetricThresholdDataList _Parent;

        /// <summary>
        /// Defaults used by the parameterless constructor: speed 50%, tolerance 1%, factor 1.
        /// </summary>
        protected double _SpeedPerc = 50;
        protected double _TolerancePerc = 1;
        protected double _Factor = 1.0;

        /// <summary>
        /// Each instance starts with its own empty list; the Points setter replaces the whole list
        /// rather than copying into it.
        /// </summary>
        protected VolumetricCalibrationPointList _Points = new VolumetricCalibrationPointList();


        public VolumetricThresholdData()
        {
            // OnInitialize runs last in both constructors, so an override sees the values already
            // assigned.
            OnInitialize();
        }

        public VolumetricThresholdData(double pML, double pSpeedPerc, double pTolerancePerc, double pFactor, bool pHasPoints)
        {
            _ML = pML;
            _SpeedPerc = pSpeedPerc;
            _TolerancePerc = pTolerancePerc;
            _Factor = pFactor;
            _HasPoints = pHasPoints;

            OnInitialize();
        }

        protected virtual void OnInitialize()
        {

        }

        public virtual double ML
        {
            get
            {
                return _ML;
            }
            set
            {
                _ML = value;
            }
        }

        public virtual double SpeedPerc
        {
            get
            {
                return _SpeedPerc;
            }
            set
            {
                _SpeedPerc = value;
            }
        }

        public virtual double TolerancePerc
        {
            get
            {
                return _TolerancePerc;
            }
            set
            {
                _TolerancePerc = value;
            }
        }

        public virtual double Factor
        {
            get
            {
                return _Factor;
            }
            set
            {
                _Factor = value;
            }
        }

        public virtual bool HasPoints
        {
            get
            {
                return _HasPoints;
            }
            set
            {
                _HasPoints = value;
            }
        }

        public virtual VolumetricCalibrationPointList Points
        {
            get
            {
                return _Points;
            }
            set
            {
                _Points = value;
            }
        }

        /// <summary>
        /// Not serialized; VolumetricThresholdDataList.Add and Insert set it, so an item built or
        /// loaded elsewhere has a null Parent until then.
        /// </summary>
        [XmlIgnore]
        public virtual IVolumetricThresholdDataList Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                _Parent = value;
            }
        }
        public static int CompareByMLASC(IVolumetricThresholdData x, IVolumetricThresholdData y)
        {
            try
            {
                int result = 0;
                // A NaN ML fails both comparisons and so compares as equal to anything.
                if (x.ML < y.ML)
                {
                    result = -1;
                }
                else if (x.ML > y.ML)
                {
                    result = 1;
                }
                else
                {
                    result = 0;
                }

                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static int CompareByMLDESC(IVolumetricThresholdData x, IVolumetricThresholdData y)
        {
            // Negating is safe because CompareByMLASC only returns -1, 0 or 1.
            return -CompareByMLASC(x, y);
        }
        /// <summary>
        /// Turns a millilitre request into motor steps, interpolating between calibration points
        /// when there are any.
        /// </summary>
        public virtual int CalculateSteps(double pReqML)
        {
            try
            {
                double result = 0;
                if (_HasPoints && _Points.Count > 0)
                {

                    bool bFounded = false;
                    // Sorts the shared point list in place; the search below needs ascending ML.
                    _Points.OrderByML(E_SortingMode.Ascendent);

                    // When the first point already covers the request, pt1 stays at the origin, so
                    // interpolation runs from 0 ml and 0 steps.
                    VolumetricCalibrationPoint pt1 = new VolumetricCalibrationPoint(0, 0);
                    VolumetricCalibrationPoint pt2 = new VolumetricCalibrationPoint(0, 0);

                    // The loop stops at the first point whose ML reaches the request, so with
                    // duplicate ML values the earliest one after sorting wins.
                    for (int i = 0; i < _Points.Count && !bFounded; i++)
                    {
                        if (_Points[i].ML >= pReqML)
                        {
                            bFounded = true;
                            pt2 = _Points[i];
                            if (i != 0)
                            {
                                pt1 = _Points[i - 1];
                            }
                        }
                    }

                    // The swap works on copies, so the stored points keep their steps.
                    if (pt1.Steps > pt2.Steps)
                    {
                        VolumetricCalibrationPoint temp = new VolumetricCalibrationPoint(pt1.ML, pt2.Steps);
                        pt2 = new VolumetricCalibrationPoint(pt2.ML, pt1.Steps);
                        pt1 = temp;
                    }


                    // Equal ML on both points would divide by zero in the interpolation, so the
                    // upper point's steps are taken directly; an exact match on pt2 also skips
                    // interpolation.
                    if ((bFounded && pt2.ML == pt1.ML) || pReqML == pt2.ML)
                    {
                        result = pt2.Steps;
                    }
                    else if (bFounded)
                    {
                        // Linear interpolation. Example: points (10 ml, 1000) and (20 ml, 2100),
                        // request 15 ml gives 1550 steps before the factor.
                        result = (((pt2.Steps - pt1.Steps) / (pt2.ML - pt1.ML)) * (pReqML - pt1.ML)) + pt1.Steps;
                    }
                    else
                    {
                        // Reaching here means every point's ML is below the request; a single
                        // point gives no slope, so it falls back to the default rate.
                        if (_Points.Count > 1)
                        {
                            if (pReqML > _Points[_Points.Count - 1].ML)
                            {
                                pt2 = _Points[_Points.Count - 1];
                                pt1 = _Points[_Points.Count - 2];

                                // Extrapolation beyond the last point is only used when the last
                                // two points are more than 10 ml apart and the second-to-last is
                                // above a third of the last.
                                bFounded = ((pt2.ML - pt1.ML) > 10.0) && (pt1.ML > pt2.ML/3.0);
                            }

                            if (bFounded)
                            {
                                result = (((pt2.Steps - pt1.Steps) / (pt2.ML - pt1.ML)) * (pReqML - pt1.ML)) + pt1.Steps;
                            }
                            else
                            {
                                // Example: a default of 200 steps per ml and a 2.5 ml request give
                                // 500 steps before the factor.
                                result = DefaultVolumetricCalibration * pReqML;
                            }
                        }
                        else
                        {
                            result = DefaultVolumetricCalibration * pReqML;
                        }
                    }




                }
                else
                {
                    // Without HasPoints or with an empty point list, the default rate is used.
                    result = DefaultVolumetricCalibration * pReqML;
                }

                // A factor of zero or less is ignored, not divided by.
                if (_Factor>0)
                {
                    result = result / _Factor;
                }
                // Math.Round with no mode rounds halves to even, so 2.5 steps gives 2.
                return (int)(Math.Round(result, 0));

            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
