/*
 * COM-exposed contract for the canister collection. It gives indexed access, a data path, bulk
 * init, load and save, and lookups by circuit or by colorant. The associated-canister lookups
 * return int arrays and match by ID, by code, or by text, checked against code and/or description
 * as the two flags choose. The InitCanisters overloads optionally take a count and a save flag.
 */
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("DAA4976A-13B8-6783-BC9B-9474BAC3C83F")]
    public interface ComCanisterListInterface
    {
        void Add(Canister item);

        int Count { get; }

        Canister GetItem(int pIndex);

        void SetItem(Canister pComp, int pIndex);

        string DataPath { get; }

        int[] GetAssociatedCanistersArray(string pColorantCode);

        int[] GetAssociatedCanistersArray(int pColorantID);

        int[] GetAssociatedCanistersArray(string pColorantCodeDescription, bool pSearchByCode, bool pSearchByDescription);

        bool InitCanisters();

        bool InitCanisters(bool pSave);

        bool InitCanisters(int pNumberOfCanisters);

        bool InitCanisters(int pNumberOfCanister, bool pSave);

        bool LoadAll();

        bool LoadAll(bool pSettings, bool pLocalData, bool pAssociation);

        bool SaveAll();

        bool SaveAll(bool pSettings, bool pLocalData, bool pAssociation);

        Canister GetItemFromCircuit(int pCircuit);
    }
}
