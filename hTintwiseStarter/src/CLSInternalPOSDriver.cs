/*
 * Describes the four internal POS drivers and keeps a table linking license choices to combo box
 * positions. Each driver class answers the IGenericDriverForPOS members with fixed values: the
 * dispenser types it serves, a display name, the POS driver type and the driver index. The list
 * class maps between three keys held in each row: the combo index in the form, the theoretical
 * license combo index and the POS sub ID. It finds them by linear scan.
 */
using System;
using hTintWiseLogDrv;
using System.Collections.Generic;
using BelvaNo;
using Hero_TintWiseCL;

namespace hTintwiseStarter
{
    /// <summary>
    /// Covers by far the largest set of dispenser types of the four drivers here.
    /// </summary>
    public class PCPInternalPOSDriver : IGenericDriverForPOS 
    {
        public List<int> AssociatedDispenserIndexes 
        { 
            // A new list is built on every read, so a caller that edits the returned list changes
            // nothing here.
            get { return  new List<int>() {(int)hTintWiseLogDrv.E_DispenserType.Elettropompa, (int)hTintWiseLogDrv.E_DispenserType.DispenserElettronico, (int)hTintWiseLogDrv.E_DispenserType.Compteur, 
                                           (int)hTintWiseLogDrv.E_DispenserType.Gettone, (int)hTintWiseLogDrv.E_DispenserType.Gettoniera, (int)hTintWiseLogDrv.E_DispenserType.CompteurGpl,
                                           (int)hTintWiseLogDrv.E_DispenserType.Bilancia, (int)hTintWiseLogDrv.E_DispenserType.Cambiodenaro, (int)hTintWiseLogDrv.E_DispenserType.Cassetto,
                                           (int)hTintWiseLogDrv.E_DispenserType.Porta, (int)hTintWiseLogDrv.E_DispenserType.DPR, (int)hTintWiseLogDrv.E_DispenserType.Monetica,
                                           (int)hTintWiseLogDrv.E_DispenserType.GestoreServizi, (int)hTintWiseLogDrv.E_DispenserType.NoDispenser, 
                                           (int)hTintWiseLogDrv.E_DispenserType.Periferica, (int)hTintWiseLogDrv.E_DispenserType.Totalizzatore, (int)hTintWiseLogDrv.E_DispenserType.CambioContanti};}
        }
        public string DriverName { get { return "PCP dispenser driver rev0 (USB)"; } }
        public bool IsInternal { get { return true; } }    
        public short POSDriverType { get { return (short)POSDriverTypes.POSDrv_INTERNAL; } }
        public int DevelopedDriverIndex { get { return (int)E_DRIVER_TYPE.PCP; } }
    }
    public class ManualInternalPOSDriver : IGenericDriverForPOS 
    {
        public List<int> AssociatedDispenserIndexes 
        { 
            get { return  new List<int>() {(int)hTintWiseLogDrv.E_DispenserType.PosKeyboard}; }
            
        }
        public string DriverName { get { return "Manual driver"; } }
        public bool IsInternal { get { return true; } }
        public short POSDriverType { get { return (short)POSDriverTypes.POSDrv_MANUAL; } }
        public int DevelopedDriverIndex { get { return (int)E_DRIVER_TYPE.MANUAL; } }
    }
    public class NewtonInternalPOSDriver : IGenericDriverForPOS 
    {
        public List<int> AssociatedDispenserIndexes 
        { 
            get { return  new List<int>() {(int)hTintWiseLogDrv.E_DispenserType.Newton, (int)hTintWiseLogDrv.E_DispenserType.SnagBoy}; }
        }
        public string DriverName { get { return "Newton driver"; } }
        public bool IsInternal { get { return true; } }
        public short POSDriverType { get { return (short)POSDriverTypes.POSDrv_MECHANIC; } }
        public int DevelopedDriverIndex { get { return (int)E_DRIVER_TYPE.NEWTON; } }
    }
    public class TextFileInternalPOSDriver : IGenericDriverForPOS 
    {
        public List<int> AssociatedDispenserIndexes 
        { 
            get { return new List<int>() {(int)hTintWiseLogDrv.E_DispenserType.Invalid}; }//0 
            
        }
        public string DriverName { get { return "Text-file driver"; } }
        public bool IsInternal { get { return true; } }
        /// <summary>
        /// Manual and text-file drivers both report POSDrv_MANUAL; only DevelopedDriverIndex tells
        /// them apart.
        /// </summary>
        public short POSDriverType { get { return (short)POSDriverTypes.POSDrv_MANUAL; } }
        public int DevelopedDriverIndex { get { return (int)E_DRIVER_TYPE.TEXTFILE; } }
    }

    /// <summary>
    /// One row of the mapping: where a license option sits in the full theoretical combo list,
    /// where it sits in the combo actually shown, and which POS sub ID it stands for. New rows
    /// start at index 0 with the undefinited ID.
    /// </summary>
    public class LicenseValueIndexCurrentComboIndexLinkItem
    {
        public LicenseValueIndexCurrentComboIndexLinkItem() 
        {
            LicenseComboTheoreticalIndex = 0;
            CurrentFormComboIndex = 0;
            PosSubID = HERO_License.SoftwareLicenses.E_TintWisePosSubID.undefinited;
        }
        
        public int LicenseComboTheoreticalIndex { get; set; }
        public int CurrentFormComboIndex { get; set; }
        public HERO_License.SoftwareLicenses.E_TintWisePosSubID PosSubID { get; set; }

    }
    public class LicenseValueIndexCurrentComboIndexList : List<LicenseValueIndexCurrentComboIndexLinkItem> 
    {
        /// <summary>
        /// Returns the license index of the first row whose form combo index equals pIndex, or -1
        /// when none does or the scan throws. Example: rows (form 0, license 2) and (form 1,
        /// license 5) give 5 for pIndex 1 and -1 for pIndex 3. The loop stops only on a
        /// non-negative result, so a matching row that stores a negative license index lets the
        /// scan go on to later rows.
        /// </summary>
        public int GetLicenseIndexFromCurrentComboIndex(int pIndex)
        {
            int lRes = -1;

            try 
            {
                for (int i = 0; i < this.Count && lRes < 0; i++)
                    if (this[i].CurrentFormComboIndex.Equals(pIndex))
                        lRes = this[i].LicenseComboTheoreticalIndex;
            }
            catch { lRes = -1; }

            return lRes;
        }

        /// <summary>
        /// Same scan keyed on the POS sub ID, returning the form combo index of the first row with
        /// that ID, or -1.
        /// </summary>
        public int GetCurrentComboIndexFromLicenseID(HERO_License.SoftwareLicenses.E_TintWisePosSubID pID)
        {
            int lRes = -1;

            try
            {
                for (int i = 0; i < this.Count && lRes < 0; i++)
                    if (this[i].PosSubID.Equals(pID))
                        lRes = this[i].CurrentFormComboIndex;
            }
            catch { lRes = -1; }

            return lRes;
        }

        /// <summary>
        /// True as soon as any row carries pValue; an empty list gives false.
        /// </summary>
        public bool ContainsPosID(HERO_License.SoftwareLicenses.E_TintWisePosSubID pValue)
        {
            bool lRes = false;

            try
            {
               for (int i = 0; i < this.Count && !lRes; i++)
                   lRes = this[i].PosSubID.Equals(pValue);
            }
            catch { lRes = false; }

            return lRes;
        }
    }
}
