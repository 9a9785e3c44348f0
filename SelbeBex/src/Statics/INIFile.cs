using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace SelbeBex.Statics 
{
    /// <summary>
    /// Class INIFile, containing functions to manage .ini file content
    /// </summary>
    public static class INIFile 
    {
        /// <summary>
        /// Read an INI key value, from an INI file, using API
        /// </summary>
        /// <param name="pFilename">INI file</param>
        /// <param name="pSection"> Section to search </param>
        /// <param name="pKey"> Key we are looking for </param>
        /// <param name="pDefault"> Default value, if anything goes wrong </param>
        /// <returns>Value found in the .ini file-> string</returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileStringA", CharSet = CharSet.Ansi)]
        private static extern int _GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Write a new INI Value into a specific INI File, using API
        /// </summary>
        /// <param name="pFilename">INI file</param>
        /// <param name="pSection"> Section in the .ini file where to write the new value</param>
        /// <param name="pKey"> .ini key to write </param>
        /// <param name="pValue"> value to write into the file </param>
        /// <returns>true if function succeded, false otherwise (bool) </returns>
        [DllImport("Kernel32.dll", EntryPoint = "WritePrivateProfileStringA", CharSet = CharSet.Ansi)]
        private static extern int _WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName);

        /// <summary>
        /// Reads a value with no default: "" when the key is absent.
        /// </summary>
        public static string ReadINIValue(string pFilename, string pSection, string pKey)
        {
            return ReadINIValue(pFilename, pSection, pKey, "");
        }

        /// <summary>
        /// Read int or string value from an INI file
        /// </summary>
        /// <param name="pFilename">INI file name (with complete path)</param>
        /// <param name="pSection">INI file section</param>
        /// <param name="pKey">INI key to read</param>
        /// <param name="pDefault">Default value to be used in case of errors on reading</param>        
        /// <returns>Value found to the corresponding site and key or defaulted if not found or in case of errors</returns>
        /// <remarks>
        /// This function calls the bigger one to get buffer size of string of 256 characters length
        /// </remarks>
        public static string ReadINIValue(string pFilename, string pSection, string pKey, string pDefault)
        {
            // The fixed 256-character buffer leaves room for at most 254 characters of value,
            // since one slot is reserved and one is taken by the terminator.
            return ReadINIValue(pFilename,pSection,pKey,pDefault,256);
        }

        /// <summary>
        /// Read int or string value from an INI file
        /// </summary>
        /// <param name="pFilename">INI file name (with complete path)</param>
        /// <param name="pSection">INI file section</param>
        /// <param name="pKey">INI key to read</param>
        /// <param name="pDefault">Default value to be used in case of errors on reading</param>
        /// <param name="pBufferSize">Used buffer for the read value</param>
        /// <returns>Value found to the corresponding site and key or defaulted if not found or in case of errors</returns>
        public static string ReadINIValue(string pFilename,string pSection,string pKey, string pDefault, int pBufferSize)
        {
            // Starts empty so that a failed or zero-length read returns "" rather than pDefault.
            string result = "";
            try
            {
                System.Text.StringBuilder stBuilder = new System.Text.StringBuilder(pBufferSize);
                // The size passed is one less than the buffer's capacity, keeping a spare
                // character beyond the API's own terminator. A return of 0 means nothing was
                // copied, including the case where the key is missing and pDefault is empty.
                if (INIFile._GetPrivateProfileString(pSection, pKey, pDefault, stBuilder, pBufferSize - 1, pFilename) > 0)
                {
                    // Values longer than the buffer come back truncated, with no error to signal
                    // it.
                    result = stBuilder.ToString();
                }
            }
            catch
            {
                // Any interop failure is collapsed into an empty string, so callers cannot tell a
                // failed read from an empty value.
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Write int or sting value to an INI file
        /// </summary>
        /// <param name="pFilename">INI file name (with complete path)</param>
        /// <param name="pSection">INI file section</param>
        /// <param name="pKey">INI key to write</param>
        /// <param name="pValue">Value to write in the INI by inputed site and key</param>
        /// <returns>True if value written successfully, false otherwise</returns>
        public static bool WriteINIValue(string pFilename, string pSection, string pKey, string pValue)
        {
            bool result = false;
            try
            {
                // The API returns nonzero on success; a missing file is created by the API rather
                // than reported as an error.
                result = (INIFile._WritePrivateProfileString(pSection, pKey, pValue, pFilename) != 0);
            }
            catch
            {
                // An exception here reads the same to the caller as an API failure: both return
                // false.
                result = false;
            }
            return result;
        }
    }
}
