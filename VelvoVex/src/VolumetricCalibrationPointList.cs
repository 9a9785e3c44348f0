/*
 * A COM-visible list of calibration points. Its methods wrap the list's own add, get, set and
 * remove operations under interface names, and OrderByML sorts the points by volume using the
 * comparers on VolumetricCalibrationPoint.
 */
using System;
using hDispenserInterfaces;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Serializable, Guid("1D53A3C8-E51A-69C7-944E-E7262123F128"), ClassInterface(ClassInterfaceType.None)]
    public class VolumetricCalibrationPointList : List<VolumetricCalibrationPoint>, ComVolumetricCalibrationPointListInterface
    {

        /// <summary>
        /// Hides List.Clear and Count with members of the same name, which the COM interface
        /// exposes. The behaviour is the same as the base members.
        /// </summary>
        public void Clear()
        {
            base.Clear();
        }

        public int Count
        {
            get
            {
                return base.Count;
            }
        }

        /// <summary>
        /// Out-of-range indexes throw from the list indexer.
        /// </summary>
        public VolumetricCalibrationPoint GetItem(int pIndex)
        {
            return this[pIndex];
        }

        public void SetItem(VolumetricCalibrationPoint pComp, int pIndex)
        {
            this[pIndex] = pComp;
        }

        public void AddItem(VolumetricCalibrationPoint pComp)
        {
            Add(pComp);
        }

        /// <summary>
        /// The step count arrives as an int and is widened to double when stored.
        /// </summary>
        public void AddItemValues(double pML, int pSteps)
        {
            try
            {
                VolumetricCalibrationPoint pt = new VolumetricCalibrationPoint(pML, pSteps);
                Add(pt);
                pt = null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void RemoveItem(int pIndex)
        {
            this.RemoveAt(pIndex);
        }


        /// <summary>
        /// A mode other than Ascendent or Descendent leaves the order unchanged and still returns
        /// true. The method returns false only if sorting throws, for example when a point is null.
        /// </summary>
        public bool OrderByML(E_SortingMode pSortingMode)
        {
            bool result = false;

            try
            {
                if (pSortingMode == E_SortingMode.Ascendent)
                {
                    Sort(VolumetricCalibrationPoint.CompareByMLASC);
                }
                else if (pSortingMode == E_SortingMode.Descendent)
                {
                    Sort(VolumetricCalibrationPoint.CompareByMLDESC);
                }
                result = true;
            }
            catch
            {
                result = false;
            }

            return result;
        }


    }
}
