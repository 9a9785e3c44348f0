/*
 * An amount is stored both in millilitres and in grams. Setting one side recomputes the other
 * through ColorantSW, when that is positive. Amount reads or writes grams or millilitres, as
 * IsAmountByWeight says. With InheritChildsAmount on and children present, Ml and G read as the
 * sums over the children, and the stored fields are ignored.
 */
using System;
using System.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    /// <summary>
    /// An amount in ml and g; the two are kept in step through the colorant specific weight.
    /// With InheritChildsAmount the amount is the sum of its children.
    /// </summary>
    public class hAmount : AbstractWithChildsClass<IAmount>, IAmount
    {
        private IDispensingAmount _Parent;
        private bool _IsAmountByWeight;
        private double _ColorantSW;
        private double _Ml;
        private double _G;
        private bool _InheritChildsAmount;

        public hAmount() : base() { }

        public IDispensingAmount Parent
        {
            get { return _Parent; }
            set { if (value != _Parent) { _Parent = value; OnPropertyChanged("Parent"); } }
        }

        public double Amount
        {
            get { return _IsAmountByWeight ? G : Ml; }
            set { if (_IsAmountByWeight) G = value; else Ml = value; }
        }

        public bool IsAmountByWeight
        {
            get { return _IsAmountByWeight; }
            set { if (value != _IsAmountByWeight) { _IsAmountByWeight = value; OnPropertyChanged("IsAmountByWeight"); OnPropertyChanged("Amount"); } }
        }

        /// <summary>
        /// The parent's specific weight when there is a parent, else this amount's own.
        /// </summary>
        public double ColorantSW
        {
            // The getter prefers the parent's value, but the setter writes only the own field, so
            // while a Parent is set, assigning here does not change what is read.
            get { return _Parent != null ? _Parent.ColorantSW : _ColorantSW; }
            set { if (value != _ColorantSW) { _ColorantSW = value; OnPropertyChanged("ColorantSW"); } }
        }

        public double Ml
        {
            // For example, with InheritChildsAmount on and children holding 2 ml and 3 ml, Ml
            // reads 5 whatever _Ml holds.
            get { return _InheritChildsAmount && HasChilds ? Childs.Sum(item => item.Ml) : _Ml; }
            set
            {
                _Ml = value;
                // With ColorantSW 1.2, setting Ml to 10 gives _G = 12. With a weight of zero or
                // less, _G keeps its old value.
                if (ColorantSW > 0) _G = value * ColorantSW;
                OnPropertyChanged("Ml"); OnPropertyChanged("G"); OnPropertyChanged("Amount");
            }
        }

        public double G
        {
            get { return _InheritChildsAmount && HasChilds ? Childs.Sum(item => item.G) : _G; }
            set
            {
                _G = value;
                // The reverse conversion: with ColorantSW 1.2, setting G to 12 gives _Ml = 10.
                if (ColorantSW > 0) _Ml = value / ColorantSW;
                OnPropertyChanged("G"); OnPropertyChanged("Ml"); OnPropertyChanged("Amount");
            }
        }

        public bool InheritChildsAmount
        {
            get { return _InheritChildsAmount; }
            set { if (value != _InheritChildsAmount) { _InheritChildsAmount = value; OnPropertyChanged("InheritChildsAmount"); } }
        }

        /// <summary>
        /// Copies the raw fields without recomputing and without raising notices for
        /// IsAmountByWeight or ColorantSW. The source's getters are read, so its parent's weight or
        /// its children's sums are what get copied. A null source does nothing.
        /// </summary>
        public void FromAmount(IAmount pAmount)
        {
            if (pAmount == null) return;
            _IsAmountByWeight = pAmount.IsAmountByWeight;
            _ColorantSW = pAmount.ColorantSW;
            _Ml = pAmount.Ml;
            _G = pAmount.G;
            OnPropertyChanged("Ml"); OnPropertyChanged("G"); OnPropertyChanged("Amount");
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy: reference fields, including Parent and the
            // base class's, are shared with the original.
            return this.MemberwiseClone();
        }
    }
}
