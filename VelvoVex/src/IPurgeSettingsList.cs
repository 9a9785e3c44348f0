/*
 * Collection of IPurgeSettings looked up by circuit, owned by a VDispenser and stored under
 * PurgeSettingsPath. LoadAll, InitPurgeSettings and SaveAll manage the whole set, and three of
 * their overloads take a canister count. Purge targets are chosen by alarm state, by a colorant
 * ID, code or description, or by lists of canisters or colorants. Each purge overload has a twin
 * that adds a trailing pControlFormula flag, and GetInAlarmList returns integer identifiers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelvoVex {
    public interface IPurgeSettingsList : IList<IPurgeSettings> {
        /// <summary>
        /// XmlIgnore keeps the owning VDispenser out of XmlSerializer output, and PurgeSettingsPath
        /// below is get-only.
        /// </summary>
        [XmlIgnore]
        VDispenser Parent { get; set; }

        [XmlIgnore]
        string PurgeSettingsPath { get; }
        bool LoadAll();
        bool LoadAll(int pNumberOfCanisters);
        bool InitPurgeSettings(int pNumberOfCanisters);
        bool InitPurgeSettings(int pNumberOfCanisters, bool pSave);

        bool SaveAll();
        IPurgeSettings GetItemFromCircuit(int pCircuit);
        List<int> GetInAlarmList();
        DispensingFormula GetDispensingFormula(bool pOnlyInAlarm);
        bool PurgeAll(bool pOnlyInAlarm);
        bool PurgeAll(bool pOnlyInAlarm, bool pControlFormula);
        bool PurgeColorant(string pColorantCode);
        bool PurgeColorant(string pColorantCode, bool pControlFormula);
        bool PurgeColorant(int pColorantID);
        bool PurgeColorant(int pColorantID, bool pControlFormula);
        bool PurgeColorant(string pColorantCodeDescription, bool pSearchByCode, bool pSearchByDescription);
        bool PurgeColorant(string pColorantCodeDescription, bool pSearchByCode, bool pSearchByDescription, bool pControlFormula);
        bool PurgeCanisterList(List<int> pCanisters);
        bool PurgeCanisterList(List<int> pCanisters, bool pControlFormula);
        bool PurgeColorantList(List<int> pColorantIDs);
        bool PurgeColorantList(List<int> pColorantIDs, bool pControlFormula);
        bool PurgeColorantList(List<string> pColorantCodes, bool pSearchByCode, bool pSearchByDescription);
        bool PurgeColorantList(List<string> pColorantCodes, bool pSearchByCode, bool pSearchByDescription, bool pControlFormula);
    }
}
