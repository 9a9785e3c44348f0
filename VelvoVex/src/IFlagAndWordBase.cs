/*
 * Contract for a flag set exposed both as one 64-bit long word and as a bool array, with
 * single-flag access by index and an associated enumeration Type.
 */
using System;

namespace VelvoVex{
    public interface IFlagAndWordBase {
        int FlagCount { get; }
        long FlagsWord { get; set; }
        bool[] Flag { get; set; }

        Type FlagEnumerationType { get; set; }

        bool GetFlag(int pIndex);
        void SetFlag(int pIndex, bool pValue);
        void SetFlagCount(int pNOfFlags);
    }
}
