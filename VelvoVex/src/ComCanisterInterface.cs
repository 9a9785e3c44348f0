/*
 * COM-exposed contract for one canister: its circuit number, its owning list and three data parts
 * (settings, local data, association). Load and Save each have a parameterless form and a form
 * taking three flags in that same order. Paths and file names are requested per
 * E_CanisterDataType.
 */
using System;
using System.Runtime.InteropServices;

namespace VelvoVex
{
    [Guid("DAA4976A-13BC-4BC5-BC4B-2008A2C3C83F")]
    public interface ComCanisterInterface
    {
        CanisterList Parent { get; set; }

       int Circuit { get; set; }

        CanisterSettings Settings { get; set; }

        CanisterLocalData LocalData { get; set; }

        CanisterAssociation Association { get; set; }

        bool Load();
        bool Load(bool pSettings, bool pLocalData, bool pAssociation);

        bool Save();
        bool Save(bool pSettings, bool pLocalData, bool pAssociation);

        string GetXmlPath(E_CanisterDataType pDataType);

        string GetXmlFullFileName(E_CanisterDataType pDataType);

        object Clone();
    }
}
