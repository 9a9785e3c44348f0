/*
 * Wraps one shared TranslaterDrv instance in static methods so callers can pick a UI language,
 * look up strings and translate forms. The static constructor points the driver at the translation
 * folder under the data path and applies any language code saved in Language.INI.
 * SetCurrentCulture writes the chosen code back to that same file, so the choice is picked up
 * again the next time the class loads. Failures while loading the setting are swallowed, leaving
 * the driver's default culture in place.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Statics = SelbeBex.Statics;
using System.IO;
using LorleTor;
using System.Windows.Forms;

namespace HERO_CTXTranslations
{
    public static class CTXTranslations
    {
        /// <summary>
        /// Shared by every method here, so replacing it through Translater changes what all later
        /// calls use.
        /// </summary>
        private static TranslaterDrv _Translater;

        static CTXTranslations() 
        {
            _Translater = new TranslaterDrv();
            try
            {
                _Translater.PluginPath = Path.Combine(Statics.GalraTo.HERODataPath, @"Translation\CTX");

                // Stays empty when the INI read fails or has no entry, and the check below then
                // skips setting a culture.
                string vLanguageCode = "";
                try
                {
                    string vIniFile = Path.Combine(Statics.GalraTo.HERODataPath, @"CTX\Language.INI");
                    vLanguageCode = Statics.INIFile.ReadINIValue(vIniFile, "Language", "Code", "");
                }
                catch
                {
                }
                if (vLanguageCode != "")
                {
                    _Translater.SetCurrentCulture(vLanguageCode);
                }

            }
            catch
            {
            }
        }

        public static TranslaterDrv Translater
        {
            get { return _Translater; }
            set { _Translater = value; }
        }

        /// <summary>
        /// Returns one native language name per available culture, in the list's order, so an index
        /// into the result can be passed to SetCurrentCulture while GetAvailableCultures keeps that
        /// order.
        /// </summary>
        public static string[] GetAvailableLanguagesDescription()
        {
            try
            {
                List<AvailableCulture> vCultures = _Translater.GetAvailableCultures();
                string[] vResult = new string[vCultures.Count];
                for (int i = 0; i < vCultures.Count; i++)
                {
                    System.Globalization.CultureInfo vCI = vCultures[i].Culture;
                    // A specific culture such as pt-BR is shown by its neutral parent pt; a
                    // neutral culture's parent is the invariant culture, whose Name is empty, so
                    // it keeps its own name.
                    if (vCI.Parent != null && vCI.Parent.Name != "")
                    {
                        vCI = vCI.Parent;
                    }
                    vResult[i] = vCI.NativeName;
                }
                return vResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// An index outside the culture list throws, and the exception is rethrown to the caller.
        /// </summary>
        public static void SetCurrentCulture(int pAvailableLanguageIndex)
        {
            try
            {
                List<AvailableCulture> vCultures = _Translater.GetAvailableCultures();
                _Translater.SetCurrentCulture(vCultures[pAvailableLanguageIndex].Culture.Name);

                // Saving is best-effort: the culture is already applied even if the write fails.
                try
                {
                    string vIniFile = Path.Combine(Statics.GalraTo.HERODataPath, @"CTX\Language.INI");
                    Statics.INIFile.WriteINIValue(vIniFile, "Language", "Code", vCultures[pAvailableLanguageIndex].Culture.Name);
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static string GetString(string pCode)
        {
            return _Translater.GetString(pCode);
        }
        public static string GetString(string pCode, bool pCodeIsDefaultResult)
        {
            return _Translater.GetString(pCode, pCodeIsDefaultResult);
        }
        public static string GetString(string pCode, string pDefault)
        {
            return _Translater.GetString(pCode, pDefault);
        }

        /// <summary>
        /// Reports false instead of throwing when the driver fails.
        /// </summary>
        public static bool TranslateForm(SelbeBex.BaseFormGradient pForm)
        {
            bool vResult = false;
            try
            {
                return (vResult = _Translater.TranslateForm(pForm));
            }
            catch
            {
                vResult = false;
            }
            return vResult;
        }

        public static bool TranslateForm(Form pForm)
        {
            bool vResult = false;
            try
            {
                return (vResult = _Translater.TranslateForm(pForm));
            }
            catch
            {
                vResult = false;
            }
            return vResult;
        }

    }
}
