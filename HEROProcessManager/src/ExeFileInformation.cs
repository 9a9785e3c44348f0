using System.IO;
using System.Diagnostics;

namespace HERO_ProcessManager
{
    /// <summary>
    /// L'exe manager exposera cet objet pour passer les infos (exe et version) de l'exe principal
    /// </summary>
    public class ExeFileInformation
    {
        #region "Variables"

        /// <summary>
        /// Fichier + Taille + Dates
        /// </summary>
        public FileInfo Info;

        /// <summary>
        /// Infos de versionnage du fichier
        /// </summary>
        public FileVersionInfo VersionInfo;

        #endregion
    }
}
