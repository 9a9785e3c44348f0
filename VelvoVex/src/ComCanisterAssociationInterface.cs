/*
 * COM-exposed contract that links a canister to a colorant by ID, code, description and a numeric
 * SW value, with load, save, validation and copy operations. The SetAssociation overloads take the
 * same leading arguments in decreasing number, and IsNotAssociated is read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("DAA4976A-16B8-4BC5-124B-9474A2C3C83F")]
    public interface ComCanisterAssociationInterface
    {
        Canister Parent { get; set; }

        int ColorantID { get; set; }

        string ColorantCode { get; set; }

        string ColorantDescription { get; set; }

        double ColorantSW { get; set; }

        bool IsNotAssociated { get; }

        void Reset();

        void SetAssociation(int pColorantID, string pColorantCode, string pColorantDescription, double pColorantSW);

        void SetAssociation(int pColorantID, string pColorantCode);

        void SetAssociation(int pColorantID);

        bool Load();

        bool Save();

        bool ValidateData();

        void CloneInfoFrom(CanisterAssociation pSource);

        object Clone();
    }
}
