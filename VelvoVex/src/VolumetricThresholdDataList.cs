/*
 * Keeps a circuit's volumetric thresholds, each with a volume and a factor, and finds the
 * threshold that covers a requested volume. Every lookup first sorts the list ascending by ML, so
 * reading a threshold reorders the list. The threshold that covers FastCalibrationML acts as the
 * global one: changing its factor rescales every other factor by the same ratio. Items added
 * through this type's Add or Insert get this list as their Parent.
 */
using System;
using hDispenserInterfaces;
using System.Collections.Generic;

using System.Xml.Serialization;


using HERO_UnitText;
using LorleTor;

namespace VelvoVex
{
    [Serializable]
    public class VolumetricThresholdDataList : List<IVolumetricThresholdData>, IVolumetricThresholdDataList
    {

        protected IVolumetricCalibrationData _Parent;
        /// <summary>
        /// The volume in millilitres used to pick the global threshold. Its default is 50.
        /// </summary>
        protected double _FastCalibrationML = 50.0;


        public VolumetricThresholdDataList(IVolumetricCalibrationData pParent)
        {
            _Parent = pParent;
        }


        public virtual bool OrderByML(E_SortingMode pSortingMode)
        {
            bool result = false;

            try
            {
                if (pSortingMode == E_SortingMode.Ascendent)
                {
                    this.Sort(VolumetricThresholdData.CompareByMLASC);
                }
                else if (pSortingMode == E_SortingMode.Descendent)
                {
                    this.Sort(VolumetricThresholdData.CompareByMLDESC);
                }
                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Hides List.Add rather than overriding it, so Parent is set only when the call goes
        /// through this type. The same holds for Insert.
        /// </summary>
        public virtual new void Add(IVolumetricThresholdData item)
        {
            item.Parent = this;
            base.Add(item);
        }

        public virtual new void Insert(int index, IVolumetricThresholdData item)
        {
            item.Parent = this;
            base.Insert(index, item);
        }

        [XmlIgnore]
        public virtual IVolumetricCalibrationData Parent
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

        [XmlIgnore]
        /// <summary>Maximum pump speed and default steps per ml, from the circuit calibration.</summary>
        public virtual double MaxSpeed
        {
            // Returns 0 when no parent calibration is attached.
            get { return (_Parent != null) ? _Parent.MaxSpeed : 0; }
        }

        public virtual double DefaultVolumetricCalibration
        {
            get { return (_Parent != null) ? _Parent.DefaultVolumetricCalibration : 0; }
        }

        public virtual double FastCalibrationML
        {
            get
            {
                return _FastCalibrationML;
            }
            set
            {
                _FastCalibrationML = value;
            }
        }


        [XmlIgnore]
        public virtual IVolumetricThresholdData GlobalThreshold
        {
            get
            {
                // When the list is empty, a new default threshold is returned but not stored, so
                // changes made to it are lost.
                int index = this.GetIndexFromML(_FastCalibrationML);
                if (index >= 0)
                {
                    return this[index];
                }
                else
                {
                    return new VolumetricThresholdData();
                }
            }
        }


        /// <summary>
        /// Rescales the other factors by the ratio new/old. For example, a global factor changed
        /// from 2 to 3 gives a ratio of 1.5, so another threshold at 0.8 becomes 1.2. An empty list
        /// is left unchanged. The ratio needs a non-zero old factor; ValidateData replaces factors
        /// at or below zero with 1.
        /// </summary>
        public virtual void SetGlobalFactor(double pGlobalFactor)
        {
            try
            {

                int index = this.GetIndexFromML(_FastCalibrationML);
                if (index >= 0)
                {
                    double oldfactor = this[index].Factor;
                    this[index].Factor = pGlobalFactor;

                    double daux = pGlobalFactor / oldfactor;

                    for (int i = 0; i < Count; i++)
                    {
                        if (i != index)
                        {
                            this[i].Factor = this[i].Factor * daux;
                        }
                    }

                }


            }
            catch (Exception e)
            {
                throw e;
            }

        }


        /// <summary>
        /// Returns the first threshold whose ML is at or above pML, or the last threshold when pML
        /// is above them all. It returns -1 only when the list is empty or sorting fails. With
        /// thresholds at 1, 10 and 100: 0.5 gives index 0, 5 gives 1, 10 gives 1, 50 gives 2 and
        /// 500 gives 2.
        /// </summary>
        public virtual int GetIndexFromML(double pML)
        {
            int result = -1;
            try
            {
                if (Count > 0)
                {
                    // Sorts the list in place on every call; the range tests below depend on
                    // ascending order.
                    OrderByML(E_SortingMode.Ascendent);
                    for (int i = 0; i < Count && result < 0; i++)
                    {
                        if (i == 0)
                        {
                            if (pML <= this[i].ML || Count == 1)
                            {
                                result = i;
                            }
                        }
                        else if (i > 0 && i < Count - 1)
                        {
                            if (pML > this[i - 1].ML && pML <= this[i].ML)
                            {
                                result = i;
                            }
                        }
                        else if (i == (Count - 1))
                        {
                            result = i;
                        }


                    }
                }

            }
            catch
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Uses the same fallback as GlobalThreshold: an unstored default object when the list is
        /// empty.
        /// </summary>
        public virtual IVolumetricThresholdData GetThresholdFromML(double pML)
        {
            try
            {
                int index = this.GetIndexFromML(pML);
                if (index >= 0)
                {
                    return this[index];
                }
                else
                {
                    return new VolumetricThresholdData();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Walks the list backwards so that removals do not skip items. Factors at or below zero
        /// become 1, and thresholds with ML at or below zero are removed. If nothing remains, or
        /// every remaining threshold has a factor of 1 and no points, the list is cleared and
        /// refilled with three defaults.
        /// </summary>
        public virtual void ValidateData()
        {
            try
            {

                for (int i = Count - 1; i >= 0; i--)
                {
                    if (this[i].Factor <= 0)
                    {
                        this[i].Factor = 1;
                    }

                    if (this[i].ML <= 0)
                    {
                        RemoveAt(i);
                    }
                }

                bool bResetDefault = false;

                if (Count == 0)
                {
                    bResetDefault = true;
                }
                else
                {
                    bResetDefault = true;
                    for (int i = 0; i < Count && bResetDefault; i++)
                    {
                        if (this[i].Factor != 1 || this[i].HasPoints)
                        {
                            bResetDefault = false;
                        }
                    }

                    if (bResetDefault)
                    {
                        Clear();
                    }
                }


                if (bResetDefault)
                {
                    // These defaults go through this type's Add, so each one gets this list as its
                    // Parent.
                    Add(new VolumetricThresholdData(1, 8, 10, 1, false));
                    Add(new VolumetricThresholdData(10, 30, 5, 1, false));
                    Add(new VolumetricThresholdData(100, 80, 1, 1, false));
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

}
