namespace ZalbeTro
{
    using HERO_UnitText;
    using System;

    /// <summary>
    /// A weight as read from the scale, in the scale unit, with its value in the PC and device units.
    /// With a parent scale the units are the scale's current ones; otherwise the units given.
    /// </summary>
    public class Weight
    {
        private IScale _Parent;
        private Unit _ScaleUnit;
        private Unit _PCUnit;
        private Unit _DeviceUnit;
        private double _ScaleWeight;
        private DateTime _ReceivedDateTime = DateTime.Now;

        public Weight()
        {
        }

        public Weight(IScale pParent)
        {
            _Parent = pParent;
        }

        public Weight(IScale pParent, double pScaleWeight)
            : this(pParent)
        {
            _ScaleWeight = pScaleWeight;
        }

        public Weight(Unit pScaleUnit, Unit pPCUnit, Unit pDeviceUnit)
        {
            _ScaleUnit = pScaleUnit;
            _PCUnit = pPCUnit;
            _DeviceUnit = pDeviceUnit;
        }

        public Weight(Unit pScaleUnit, Unit pPCUnit, Unit pDeviceUnit, double pScaleWeight)
            : this(pScaleUnit, pPCUnit, pDeviceUnit)
        {
            _ScaleWeight = pScaleWeight;
        }

        public Unit ScaleUnit { get { return _Parent != null ? _Parent.ScaleUnit : _ScaleUnit; } }

        public Unit PCUnit { get { return _Parent != null ? _Parent.PCUnit : _PCUnit; } }

        public Unit DeviceUnit { get { return _Parent != null ? _Parent.DeviceUnit : _DeviceUnit; } }

        /// <summary>
        /// Weight in the scale unit, as read.
        /// </summary>
        public double ScaleWeight
        {
            get { return _ScaleWeight; }
            set { _ScaleWeight = value; }
        }

        public double PCWeight { get { return ConvertWeight(_ScaleWeight, ScaleUnit, PCUnit); } }

        public double DeviceWeight { get { return ConvertWeight(_ScaleWeight, ScaleUnit, DeviceUnit); } }

        /// <summary>
        /// When the weight was read: its creation time unless set.
        /// </summary>
        public DateTime ReceivedDateTime
        {
            get { return _ReceivedDateTime; }
            set { _ReceivedDateTime = value; }
        }

        public static double ConvertWeight(double pWeight, Unit pFromUnit, Unit pToUnit)
        {
            return DetectedFlowRates.ConvertWeight(pWeight, pFromUnit, pToUnit);
        }

        public static Unit GetGramsUnit()
        {
            return DetectedFlowRates.GetGramsUnit();
        }

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
