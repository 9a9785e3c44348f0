using System.Globalization;
using hSharedStringsPCL.Properties;

namespace hSharedStringsPCL
{
    /// <summary>
    /// Shared strings read by name, in the culture every part shares.
    /// </summary>
    public static class SharedString
    {
        /// <summary>
        /// The culture the shared strings are read in (Resources.Culture); until set, the
        /// thread's UI culture.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get { return Resources.Culture ?? CultureInfo.CurrentUICulture; }
            set { Resources.Culture = value; }
        }

        /// <summary>
        /// The string stored under pName, or null when there is none.
        /// </summary>
        public static string GetString(string pName)
        {
            return string.IsNullOrEmpty(pName) ? null : Resources.ResourceManager.GetString(pName, Resources.Culture);
        }
    }
}
