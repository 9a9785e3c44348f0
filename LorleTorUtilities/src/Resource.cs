/*
 * Holds one key and text pair of a resource file. TranslaterUtilities fills it when reading a ResX
 * file and reads it when writing one. Both fields start as empty strings, not null.
 */
namespace LorleTorUtilities
{
    #region Resource-Class

    /// <summary>
    /// Sprachdateiendefinition
    /// </summary>
    public class Resource
    {
        #region CLASS VARIABLES
        private string _Key = "";
        private string _Value = "";
        #endregion


        #region CLASS PROPERTIES
        /// <summary>
        /// Eindeutigkeit
        /// </summary>
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// Text
        /// </summary>
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        #endregion

    } // Class Resource

    #endregion // Resource-Class

}
