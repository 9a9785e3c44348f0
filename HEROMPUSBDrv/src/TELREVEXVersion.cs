/*
 * Holds a version as two bytes and gives it as a number for comparison or as text for display.
 * GetVersion pads the release to three digits and parses with a period separator, so 2 and 5 give
 * 2.005 and 2 and 15 give 2.015, keeping releases in numeric order. GetVersionString does not pad
 * and gives "2.5" and "2.15", so the number and the text can differ.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Globalization;

namespace HERO_MPUSBDrv
{
    [Guid("0DCCA3E8-EDDA-EE69-965E-E72FFF64AB38")]
    [ClassInterface(ClassInterfaceType.None)]
    public class TELREVEXVersion : ISAETVersionComInterop
    {
        #region Private variables...
        byte _VersionNumber;
        byte _VersionRelease;
        #endregion

        #region Public properties...
        public byte VersionNumber
        {
            get { return _VersionNumber; }
            set { _VersionNumber = value; }
        }

        public byte VersionRelease
        {
            get { return _VersionRelease; }
            set { _VersionRelease = value; }
        }
        #endregion

        #region Public methods...
        
        public double GetVersion()
        {
            try
            {
                //Il nuemro di versione puo' avere un separatore di decimali diverso tra le 
                //diverse impostazioni nazionali del OS, per cui forzo la virgola.
                NumberFormatInfo vNumberFormat = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
                vNumberFormat.NumberDecimalSeparator = ".";

                // A byte release is at most 255, so three digits always suffice and the padded
                // values order correctly, e.g. 2.255 is below 3.000.
                return double.Parse(_VersionNumber.ToString() + "." + _VersionRelease.ToString().
                    PadLeft(3, '0'), vNumberFormat);
            }
            catch (Exception ex) { throw ex; }
        }

        public string GetVersionString()
        {
            try
            {
                return _VersionNumber.ToString() + "." + _VersionRelease.ToString();
            }
            catch (Exception ex) { throw ex; }
        }

        public override string ToString()
        {
            try
            {
                return GetVersionString();
            }
            catch (Exception ex) { throw ex; }
        }

        #endregion
    }
}
