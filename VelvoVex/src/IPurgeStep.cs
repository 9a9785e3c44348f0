/*
 * One cloneable purge step: an Ml volume at a speed percentage, a Times count, and optional fixed
 * forward and reverse step counts, convertible to a DispensingFormulaComp.
 */
using System;
using System.Xml.Serialization;

namespace VelvoVex{
    public interface IPurgeStep : ICloneable {
        double Ml { get; set; }
        double SpeedPerc { get; set; }
        [XmlIgnore]
        IPurgeStepList Parent { get; set; }

        string Name { get; set; }
        int Times { get; set; }
        bool UseFixedSteps { get; set; }
        int FixedStepsForward { get; set; }
        int FixedStepsReverse { get; set; }
        DispensingFormulaComp GetDispensingFormulaComp();
    }
}
