/*
 * Holds one volumetric calibration entry per circuit, where circuit n sits at index n-1, together
 * with the multi-canister settings, and loads or saves them as one group. The parent dispenser's
 * DataPath is the base of CalibrationPath. The parent is excluded from serialization, so after
 * deserialization SetParent has to be called before CalibrationPath returns anything other than an
 * empty string.
 */
using System;
using System.Collections.Generic;

using HERO_UnitText;

using System.Xml.Serialization;

namespace VelvoVex
{
    [Serializable]
    public class VolumetricCalibrationDataList : List<IVolumetricCalibrationData>, IVolumetricCalibrationDataList
    {

        [NonSerialized]
        protected VDispenser _Parent;

        protected MultiCanisterSettings _MultiCanister;


        public VolumetricCalibrationDataList()
        {
            // In both constructors the settings receive this list as their owner.
            _MultiCanister = new VelvoVex.MultiCanisterSettings(this);
        }

        public VolumetricCalibrationDataList(VDispenser pParent)
        {
            _Parent = pParent;
            _MultiCanister = new VelvoVex.MultiCanisterSettings(this);
        }

        public virtual string CalibrationPath
        {
            get
            {
                if (_Parent != null)
                {
                    // For example, a DataPath of "Data" gives "Data\\CAL".
                    return _Parent.DataPath + "\\" + "CAL";
                }
                else
                {
                    return "";
                }
            }
        }

        public virtual MultiCanisterSettings MultiCanister
        {
            get
            {
                return _MultiCanister;
            }
            set
            {
                _MultiCanister = value;
            }
        }

        [XmlIgnore]
        public virtual VDispenser Parent
        {
            get
            {
                return _Parent;
            }
        }

        public virtual void SetParent(VDispenser pParent)
        {
            _Parent = pParent;
        }

        /// <summary>
        /// Delegates to the overload with 24. Any exception from that call is turned into false.
        /// </summary>
        public virtual bool LoadAll()
        {
            bool result = false;
            try
            {
                result = LoadAll(24);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Clears the list first, so a failed load leaves a partly filled list behind. A count
        /// below 24 is raised to 24: asking for 16 still creates entries for circuits 1 to 24.
        /// Every entry is attempted even after one fails. The multi-canister settings are loaded
        /// only when all entries loaded.
        /// </summary>
        public virtual bool LoadAll(int pNumberOfCanisters)
        {
            bool result = false;

            try
            {
                Clear();

                result = true;
                pNumberOfCanisters = Math.Max(24, pNumberOfCanisters);
                for (int i = 0; i < pNumberOfCanisters; i++)
                {
                    Add(new VolumetricCalibrationData(this, (i + 1)));
                    if (!this[i].Load())
                    {
                        result = false;
                    }
                }

                if (result)
                {
                    result = _MultiCanister.Load();
                }


            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Tries to save every entry and carries on past failures. The multi-canister settings are
        /// saved only when every entry saved. An exception gives false.
        /// </summary>
        public virtual bool SaveAll()
        {
            bool result = false;
            try
            {
                result = true;
                for (int i = 0; i < Count; i++)
                {
                    if (!this[i].Save())
                    {
                        result = false;
                    }
                }

                if (result)
                {
                    result = _MultiCanister.Save();
                }


            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>Maximum pump speed and default steps per ml of the driver's calibration.</summary>
        public virtual double MaxSpeed
        {
            // Read from the first circuit's entry. Returns 0 when the list is empty.
            get { return (Count > 0) ? this[0].MaxSpeed : 0; }
        }

        public virtual double DefaultVolumetricCalibration
        {
            // Follows the same first-entry rule as MaxSpeed and returns 0 when the list is empty.
            get { return (Count > 0) ? this[0].DefaultVolumetricCalibration : 0; }
        }

        /// <summary>
        /// Circuit numbers start at 1. A circuit outside 1..Count makes the list indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual IVolumetricCalibrationData GetItemFromCircuit(int pCircuit)
        {
            try
            {
                return this[pCircuit - 1];
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
