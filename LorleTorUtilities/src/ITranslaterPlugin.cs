using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Collections;

namespace LorleTorUtilities
{
    /// <summary>
    /// Zugriff auf *.dlls abbilden
    /// </summary>
    public interface ITranslaterPlugin : IDisposable
    {
        /// <summary>
        /// Eine Stringwert auslsen
        /// </summary>
        /// <param name="pCode">Alias</param>
        /// <param name="pCulture">Kultur</param>
        /// <returns>Sprachstring</returns>
        string GetString(string pCode, CultureInfo pCulture);

        /// <summary>
        /// Zugriff auf einen Dictionary-Eintrag
        /// </summary>
        /// <param name="pCulture">Kultur</param>
        /// <returns>Dictionary</returns>
        IDictionaryEnumerator GetEnumerator(CultureInfo pCulture);
    }
}
