using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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

        /// <summary>
        /// One test of a canister: pCount dispenses of pMl of its colorant, each prepared and
        /// dispensed by the dispenser as a can, kept as a group of the canister's results.
        /// </summary>
        public async Task<DispenseTestResultGroup> DispenseAsync(ICanister pCanister, double pMl, int pCount)
        {
            CanisterDispensesTestResults myResults = Results.FirstOrDefault(item => item.Canister == pCanister);
            if (myResults == null)
            {
                myResults = new CanisterDispensesTestResults(pCanister);
                Results.Add(myResults);
            }
            DispenseTestResultGroup myGroup = new DispenseTestResultGroup(myResults);
            myResults.Add(myGroup);
            for (int i = 1; i <= pCount; i++)
            {
                hDispensingCan myCan = new hDispensingCan();
                hDispensingCanItem myItem = new hDispensingCanItem { DispensingType = E_DispensingType.VolumetricLimitedToCan };
                myItem.ComponentInfo.ColorantID = pCanister.Association.ColorantID;
                myItem.ComponentInfo.ColorantCode = pCanister.Association.ColorantCode;
                myItem.Amount.RequiredAmount.Ml = pMl;
                myCan.Add(myItem);
                DispenseTestResultItem myResult = new DispenseTestResultItem(E_DispenseTestResultType.Dispense, myGroup) { CurrentDispenseNumber = i, TotalDispenseNumber = pCount, StartDT = DateTime.Now };
                myGroup.Add(myResult);
                if (_Parent.PrepareCanToDispense(myCan) == E_PrepareCanToDispenseResult.Ok)
                {
                    await _Parent.Commands.DispenseCanAsync(myCan);
                }
                myResult.DispensingCanItem = myItem;
                myResult.EndDT = DateTime.Now;
            }
            return myGroup;
        }

        /// <summary>
        /// Asks the host to write one canister's results in this folder, named by the canister and
        /// the time its tests started.
        /// </summary>
        public void SaveOnFiles(CanisterDispensesTestResults pResults)
        {
            string myName = Path.Combine(FilePath ?? "", "DispensesTest_" + pResults.CanisterName + "_" + pResults.StartingDT.ToString("yyyyMMdd_HHmmss"));
            _Parent.OnSaveDispensesTestResultsOnFileRequired(new SaveCanisterDispensesTestOnFilesEventArgs()
            {
                CanisterTestResults = pResults,
                InvolvedCanister = pResults.Canister,
                TxtFilePath = myName + ".txt",
                ExcelFilePath = myName + ".csv",
                ExcelOnCsvStandard = true,
            });
        }

        public void Dispose()
        {
            AvailableCanisters.Clear();
            Results.Clear();
        }
    }
}
