/*
 * Stores shared unit objects and the language code. A change to any of the five unit properties
 * raises SynchUnitsRequired, and a change of LanguageID raises LanguageChanged. Both events carry
 * EventArgs.Empty and do not say which value changed, so handlers must re-read the properties they
 * need.
 */
using System;

namespace BelvaNo
{
    public class POSSharedSettings : IPOSSharedSettings 
    {

        #region "Interface IPOSSharedSettings"

        public event EventHandler LanguageChanged;
        public event EventHandler SynchUnitsRequired;

        /// <summary>
        /// Every unit property starts null until assigned.
        /// </summary>
        private object _CanisterLevelUnit = null;
        public object CanisterLevelUnit 
        {
            get { return _CanisterLevelUnit; }
            set 
            {
                // The fields are typed object, so != compares references. Assigning a newly boxed
                // 5 over a stored boxed 5 counts as a change and raises SynchUnitsRequired, while
                // assigning the same instance again does not.
                if (_CanisterLevelUnit!=value)
                {
                    _CanisterLevelUnit = value;
                    OnSynchUnitsRequired();
                }
            }
        }

        private object _ColorantsUnit = null;
        public object ColorantsUnit
        {
            get { return _ColorantsUnit; }
            set
            {
                if (_ColorantsUnit != value)
                {
                    _ColorantsUnit = value;
                    OnSynchUnitsRequired();
                }
            }
        }

        private object _BaseUnit = null;
        public object BaseUnit
        {
            get { return _BaseUnit; }
            set
            {
                if (_BaseUnit != value)
                {
                    _BaseUnit = value;
                    OnSynchUnitsRequired();
                }
            }
        }

        private object _FillUnit = null;
        public object FillUnit
        {
            get { return _FillUnit; }
            set
            {
                if (_FillUnit != value)
                {
                    _FillUnit = value;
                    OnSynchUnitsRequired();
                }
            }
        }

        private object _CanistersCapacityUnit = null;
        public object CanistersCapacityUnit
        {
            get { return _CanistersCapacityUnit; }
            set
            {
                if (_CanistersCapacityUnit != value)
                {
                    _CanistersCapacityUnit = value;
                    OnSynchUnitsRequired();
                }
            }
        }

        /// <summary>
        /// Defaults to "en" until changed.
        /// </summary>
        private string _LanguageID="en";
        public string LanguageID
        {
            get { return _LanguageID; }
            set 
            {
                // String != compares by value and case, so assigning "en" again raises nothing,
                // but "EN" counts as a change.
                if (_LanguageID != value)
                {
                    _LanguageID = value;
                    OnLanguageChanged();
                }
            }
        }
        #endregion

        #region "Event Methods"

        #region "Private methods"
        private void OnLanguageChanged()
        {
            // An exception thrown by a handler is discarded and stops any later subscribers from
            // running. The setter still completes with the new value stored.
            try
            {
                if (LanguageChanged != null)
                    LanguageChanged(this, EventArgs.Empty);
            }
            catch
            { }
        }
        /// <summary>
        /// Shared by all five unit setters. Each one raises this only after storing its new value.
        /// </summary>
        private void OnSynchUnitsRequired()
        {
            try
            {
                if (SynchUnitsRequired != null)
                    SynchUnitsRequired(this, EventArgs.Empty);
            }
            catch
            { }
        }
        #endregion

        #endregion
    }
}
