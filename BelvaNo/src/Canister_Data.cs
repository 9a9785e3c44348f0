/*
 * Plain data holders behind the colorant and canister interfaces, plus the event argument type
 * used to ask for a label print. A Canister only groups three parts, its local level, its colorant
 * association and its settings, each held through its interface type. None of these classes checks
 * or links values, so keeping them consistent with each other is left to the code that fills them.
 */
using System;

namespace BelvaNo
{
    /// <summary>
    /// Handlers get the can that led to the label request through PrintLabelRequiredEventArgs.
    /// </summary>
    public delegate void PrintLabelRequiredEventHandler(object sender, PrintLabelRequiredEventArgs e);

    public class PrintLabelRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// There is no default, so it stays null unless the raiser of the event sets it.
        /// </summary>
        public IDispensedCan LastDispensedCan { get; set; }
    }

    public class AvailableColorant : IAvailableColorant
    {
        /// <summary>
        /// Strings start as empty rather than null so readers can use them without a null check;
        /// the numeric members keep their default of zero.
        /// </summary>
        public AvailableColorant()
        {
            ColorantCode = "";
            ColorantDescription = "";
            ExternalCode = "";
        }

        #region IAvailableColorant Members

        public int ColorantID { get; set; }
        public string ColorantCode { get; set; }
        public string ColorantDescription { get; set; }
        public double ColorantSW { get; set; }
        public int ColorantColorARGB { get; set; }
        public string ExternalCode { get; set; }

        #endregion IAvailableColorant Members
    }

    public class CanisterLocalData : ICanisterLocalData
    {
        #region ICanisterLocalData Members

        public double CurrentLevelMl { get; set; }

        #endregion ICanisterLocalData Members
    }

    public class CanisterAssociation : ICanisterAssociation
    {
        #region ICanisterAssociation Members

        public int ColorantID { get; set; }
        public string ColorantCode { get; set; }
        public double SpecificWeight { get; set; }

        #endregion ICanisterAssociation Members
    }

    public class CanisterSettings : ICanisterSettings
    {
        #region ICanisterSettings Members

        public double Capacity { get; set; }
        public double AdviseLevel { get; set; }
        public double MinimumLevel { get; set; }
        public int PumpNumber { get; set; }

        #endregion ICanisterSettings Members
    }

    /// <summary>
    /// No constructor sets the three parts, so each one is null until the caller assigns it.
    /// </summary>
    public class Canister : ICanister
    {
        #region ICanister Members

        public ICanisterLocalData LocalData { get; set; }
        public ICanisterAssociation Association { get; set; }
        public ICanisterSettings Settings { get; set; }

        #endregion ICanister Members
    }
}
