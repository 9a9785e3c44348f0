/*
 * Named, cloneable list of IPurgeStep items linked to an IPurgeSettings parent. AlertTime
 * (TimeSpan, marked XmlIgnore) sits beside AlertTimeMinutes (int, unmarked), and the list can
 * total its Ml and build a DispensingFormula.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelvoVex{
    public interface IPurgeStepList : IList<IPurgeStep>, ICloneable {
        string Name { get; set; }

        [XmlIgnore]
        IPurgeSettings Parent { get; set; }
        [XmlIgnore]
        TimeSpan AlertTime { get; set; }
        int AlertTimeMinutes { get; set; }

        IPurgeStep GetItemFromName(string pName);
        bool ExistName(string pName);
        double GetTotalMl();
        DispensingFormula GetDispensingFormula();

    }
}
