using System;
using System.Collections.ObjectModel;
using hDispenserInterfaces;

namespace syriRo.Dispenser
{
    /// <summary>
    /// The canisters a dispense test can run on.
    /// </summary>
    public class TELREVEXDispenseTestAvailableCanisters : ObservableCollection<TELREVEXDispenseTestAvailableCanister>
    {
    }

    /// <summary>
    /// Dispense test data of the dispenser: the canisters it can test, the results of the tests
    /// run, and the folder their files are saved in.
    /// </summary>
    public class TELREVEXDispensesTestData : IDisposable
    {
        private readonly SAETPCPRev1Dispenser _Parent;

        public TELREVEXDispensesTestData(SAETPCPRev1Dispenser pParent)
        {
            _Parent = pParent;
        }

        public String FilePath { get; set; }

        public TELREVEXDispenseTestAvailableCanisters AvailableCanisters { get; } = new TELREVEXDispenseTestAvailableCanisters();

        public DispenseTestResults Results { get; } = new DispenseTestResults();

        /// <summary>
        /// Lists the dispenser's canisters as the ones a test can run on.
        /// </summary>
        public void Load()
        {
            AvailableCanisters.Clear();
            if (_Parent?.Canisters != null)
            {
                foreach (ICanister myCanister in _Parent.Canisters)
                {
                    AvailableCanisters.Add(new TELREVEXDispenseTestAvailableCanister(myCanister, AvailableCanisters));
                }
            }
        }

        public void Dispose()
        {
            AvailableCanisters.Clear();
            Results.Clear();
        }
    }
}
