/*
 * Per-circuit purge configuration: a cloneable list of IPurgeStepList items that also serves as
 * its own comparer for Sort and links back to an IPurgeSettingsList owner. Items are found by
 * name, by a last-dispense time given as DateTime or as an OA date double, or as the actual item.
 * Alarm checks take the same two time forms or no argument. Load, Save and GetXmlFullFileName tie
 * it to an XML file. The Purge and GetDispensingFormula overloads optionally take an index and a
 * control-formula flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelvoVex{
    public interface IPurgeSettings : IList<IPurgeStepList>, IComparer<IPurgeStepList>, ICloneable {
        /// <summary>
        /// XmlIgnore keeps the owner link and the get-only Circuit out of XmlSerializer output.
        /// </summary>
        [XmlIgnore]
        IPurgeSettingsList Parent { get; set; }
        [XmlIgnore]
        int Circuit { get; }

        IPurgeStepList GetItemFromName(string pName);
        bool ExistName(string pName);
        int GetIndexFromDateTime(DateTime pLastDispenseDateTime);
        int GetIndexFromOADateTime(double pLastDispenseOADateTime);
        int GetActualIndex();
        int GetActualIndex(bool pReturnFirstIfNotInAlarm);
        IPurgeStepList GetItemFromDateTime(DateTime pLastDispenseDateTime);
        IPurgeStepList GetItemFromDateOATime(double pLastDispenseOADateTime);
        IPurgeStepList GetActualItem();
        bool IsInAlarm(DateTime pLastDispenseDateTime);
        bool IsInAlarm(double pLastDispenseOADateTime);
        bool IsInAlarm();
        void Sort();

        bool Load();
        bool Save();
        string GetXmlFullFileName();


        void CloneInfoFrom(IPurgeSettings pSource);
        void ValidateData();
        DispensingFormula GetDispensingFormula();
        DispensingFormula GetDispensingFormula(int Index);
        bool Purge();
        bool Purge(int Index);
        bool Purge(bool pControlFormula);
        bool Purge(bool pControlFormula, int pIndex);
    }
}
