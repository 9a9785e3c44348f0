/*
 * Stores how a canister fill-up picks its default amount (a fixed amount or the previous amount),
 * the default amount, and a percentage and absolute automatic reduction. The values round-trip
 * through an XML element named after ClassName. Changing the behaviour also re-announces the two
 * derived Is…Selected flags, so bound views stay consistent.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    public class hCanisterFillUpSettings : hSynchronizableBaseItem, ICanisterFillUpSettings
    {
        /// <summary>
        /// Defaults to FixedAmount, which FromXElement keeps when the stored behaviour text cannot
        /// be parsed.
        /// </summary>
        private E_CanisterFillUpDefaultAmountBehaviour _DefaultAmountBehaviour = E_CanisterFillUpDefaultAmountBehaviour.FixedAmount;

        public E_CanisterFillUpDefaultAmountBehaviour DefaultAmountBehaviour
        {
            get
            {
                return _DefaultAmountBehaviour;
            }
            set
            {
                if (_DefaultAmountBehaviour != value)
                {
                    _DefaultAmountBehaviour = value;
                    OnPropertyChanged("DefaultAmountBehaviour");
                    OnPropertyChanged("IsFixedAmountSelected");
                    OnPropertyChanged("IsPreviousAmountSelected");
                }
            }
        }

        /// <summary>
        /// These flags are derived from DefaultAmountBehaviour and have no storage of their own,
        /// which is why its setter announces them.
        /// </summary>
        public bool IsFixedAmountSelected { get { return _DefaultAmountBehaviour == E_CanisterFillUpDefaultAmountBehaviour.FixedAmount; } }
        public bool IsPreviousAmountSelected { get { return _DefaultAmountBehaviour == E_CanisterFillUpDefaultAmountBehaviour.PreviousAmount; } }

        private double _DefaultAmount;
        public double DefaultAmount
        {
            get
            {
                return _DefaultAmount;
            }
            set
            {
                if (_DefaultAmount != value)
                {
                    _DefaultAmount = value;
                    OnPropertyChanged("DefaultAmount");
                }
            }
        }
        /// <summary>
        /// The value is kept in the range 0–100 by the setter.
        /// </summary>
        private double _AutomaticReductionPerc;
        public double AutomaticReductionPerc
        {
            get
            {
                return _AutomaticReductionPerc;
            }
            set
            {
                // The check compares the raw input, then clamps it. For example, 150 is stored as
                // 100 and -5 as 0; setting 150 when the value is already 100 still raises a
                // notification.
                if (_AutomaticReductionPerc != value)
                {
                    _AutomaticReductionPerc = value;
                    if (_AutomaticReductionPerc < 0)
                    {
                        _AutomaticReductionPerc = 0;
                    }
                    else if (_AutomaticReductionPerc > 100)
                    {
                        _AutomaticReductionPerc = 100;
                    }
                    OnPropertyChanged("AutomaticReductionPerc");
                }
            }
        }
        /// <summary>
        /// Unlike the percentage, this value is not clamped.
        /// </summary>
        private double _AutomaticReduction;
        public double AutomaticReduction
        {
            get
            {
                return _AutomaticReduction;
            }
            set
            {
                if (_AutomaticReduction != value)
                {
                    _AutomaticReduction = value;
                    OnPropertyChanged("AutomaticReduction");
                }
            }
        }

        public bool FromXElement(XElement pArgs)
        {
            bool result = false;
            try
            {
                XElement lContentForLocalName = pArgs;
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    lContentForLocalName = pArgs.Element(ClassName);
                }
                try
                {
                    // Enum.Parse expects the enum member name, which is what ToXElement writes,
                    // and matches case-sensitively. Text that cannot be parsed logs a warning and
                    // leaves the current behaviour in place.
                    DefaultAmountBehaviour = (E_CanisterFillUpDefaultAmountBehaviour)Enum.Parse(typeof(E_CanisterFillUpDefaultAmountBehaviour), lContentForLocalName.Element("DefaultAmountBehaviour").Value);
                }
                catch
                {
                    _Log.WarnFormat("DefaultAmountBehaviour: {0}", lContentForLocalName.Element("DefaultAmountBehaviour").Value);
                }
                // The double casts throw on a missing element, and the method then returns false
                // with the earlier fields already set.
                DefaultAmount = (double)lContentForLocalName.Element("DefaultAmount");
                AutomaticReductionPerc = (double)lContentForLocalName.Element("AutomaticReductionPerc");
                AutomaticReduction = (double)lContentForLocalName.Element("AutomaticReduction");
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }

        /// <summary>
        /// The enum is written as its member name, so FromXElement can parse it back. The method
        /// returns null if construction fails.
        /// </summary>
        public XElement ToXElement()
        {
            XElement xSerializedObject = null;
            try
            {
                xSerializedObject =

                    new XElement(ClassName,

                        new XElement("DefaultAmountBehaviour", DefaultAmountBehaviour),

                        new XElement("DefaultAmount", DefaultAmount),
                        new XElement("AutomaticReductionPerc", AutomaticReductionPerc),
                        new XElement("AutomaticReduction", AutomaticReduction)

                    );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                xSerializedObject = null;
            }
            return xSerializedObject;

        }
    }
}
