using System;
using hDispenserInterfaces;

namespace syriRo.Protocol
{
    /// <summary>
    /// One component of a volumetric dispense (15 bytes of the volumetric dispense data area):
    /// pump, steps, speed and direction, wait before suck-back, suck-back steps, speed and
    /// direction; and, while it runs, the steps the board reports as done.
    /// </summary>
    public class TELREVEXVolumetricCompControlWord : TELREVEXBoardIndexCircuits
    {
        private uint _DispensedSteps;
        private uint _SuckBackDispensedSteps;

        public TELREVEXVolumetricCompControlWord() : base()
        {
        }

        public IDispensingCanItemCircuit RelatedDispensingCanItemCircuit { get; set; }

        public bool IsRecirculation { get; set; }

        public uint DispenseSteps { get; set; }

        /// <summary>
        /// The steps the board is asked to dispense.
        /// </summary>
        public uint TotalSteps
        {
            get { return DispenseSteps; }
            set { DispenseSteps = value; }
        }

        public E_TELREVEXMotorDirection DispenseDirection { get; set; }

        public Int16 DispenseSpeedRpm { get; set; }

        public double DispenseSpeedPerc
        {
            get { return TELREVEXDefault.GetSpeedPercFromRpm(DispenseSpeedRpm); }
            set { DispenseSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value); }
        }

        /// <summary>
        /// Speed with the direction as its sign: reverse is negative.
        /// </summary>
        public Int16 DispenseSpeedRpmAndDirection
        {
            get { return GetSignedSpeed(DispenseSpeedRpm, DispenseDirection); }
        }

        public int WaitingTimeBeforeSuckBackDsec { get; set; }

        public uint SuckBackSteps { get; set; }

        public E_TELREVEXMotorDirection SuckBackDirection { get; set; } = E_TELREVEXMotorDirection.Reverse;

        public Int16 SuckBackSpeedRpm { get; set; }

        public double SuckBackSpeedPerc
        {
            get { return TELREVEXDefault.GetSpeedPercFromRpm(SuckBackSpeedRpm); }
            set { SuckBackSpeedRpm = TELREVEXDefault.GetSpeedRpmFromPerc(value); }
        }

        public Int16 SuckBackSpeedRpmAndDirection
        {
            get { return GetSignedSpeed(SuckBackSpeedRpm, SuckBackDirection); }
        }

        public E_DispensingCompStatus DispensingStatus { get; set; }

        public E_DispensingCompStatus SuckBackStatus { get; set; }

        /// <summary>
        /// Steps done as the board reports them. The status follows, and the related can item
        /// circuit's dispensed amount is the required amount in the same proportion.
        /// </summary>
        public uint DispensedSteps
        {
            get { return _DispensedSteps; }
            set
            {
                _DispensedSteps = value;
                if (value > 0)
                {
                    DispensingStatus = value >= TotalSteps ? E_DispensingCompStatus.Complete : E_DispensingCompStatus.InProgress;
                }

                IDispensingAmount myAmount = RelatedDispensingCanItemCircuit?.Amount;
                if (myAmount?.RequiredAmount != null && myAmount.DispensedAmount != null && TotalSteps > 0)
                {
                    myAmount.DispensedAmount.Ml = myAmount.RequiredAmount.Ml * Math.Min(value, TotalSteps) / TotalSteps;
                }
            }
        }

        public uint SuckBackDispensedSteps
        {
            get { return _SuckBackDispensedSteps; }
            set
            {
                _SuckBackDispensedSteps = value;
                if (value >= SuckBackSteps)
                {
                    SuckBackStatus = E_DispensingCompStatus.Complete;
                }
                else if (value > 0)
                {
                    SuckBackStatus = E_DispensingCompStatus.InProgress;
                }
            }
        }

        /// <summary>
        /// Steps that left the nozzle: the dispensed steps less those sucked back.
        /// </summary>
        public uint RealAmountDispensedSteps
        {
            get { return DispensedSteps > SuckBackDispensedSteps ? DispensedSteps - SuckBackDispensedSteps : 0u; }
        }

        public object Clone()
        {
            return MemberwiseClone();
        }

        private static Int16 GetSignedSpeed(Int16 pSpeedRpm, E_TELREVEXMotorDirection pDirection)
        {
            return (Int16)(pDirection == E_TELREVEXMotorDirection.Reverse ? -Math.Abs((int)pSpeedRpm) : Math.Abs((int)pSpeedRpm));
        }
    }
}
