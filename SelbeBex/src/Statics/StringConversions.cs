using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SelbeBex.Statics 
{
    /// <summary>
    /// Class StringConversions, containing some usefull string converstion functions
    /// </summary>
    public static class StringConversions 
    {
        /// <summary>
        /// Numeric format info of the current culture
        /// </summary>
        private static System.Globalization.NumberFormatInfo _NFI;

        /// <summary>
        /// CurrentCulture (UICulture) number format info
        /// </summary>
        /// <value>NFI, NumberFormatInfo.</value>
        public static System.Globalization.NumberFormatInfo NFI
        {
            get { return _NFI; }
        }

        /// <summary>
        /// Static Initializes an instance of the <see cref="StringConversions" /> class.
        /// </summary>
        static StringConversions()
        {
            // Cloned, because the culture's NumberFormat can be read-only. Only the decimal
            // separator is forced to ".", and the group separator keeps the culture's value.
            _NFI = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
            _NFI.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// DLL import string LOAD-> for Cancel,Ok,etc Windows button captions
        /// </summary>
        /// <param name="hInstance">The handle instance of the DLL.</param>
        /// <param name="uID">The constant used to access a WINDOWS dialog box resource.</param>
        /// <param name="lpBuffer">Output -> the string containing the constant.</param>
        /// <param name="nBufferMax">The size of the buffer (input parameter).</param>
        /// <returns>Number of characters copied into the buffer (zero if the resource was not found)</returns>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int LoadString(System.IntPtr hInstance, uint uID, System.Text.StringBuilder lpBuffer, int nBufferMax);
        
        /// <summary>
        /// DLL import LoadLibrary ->loads a Windows OS library (DDL), containing a Windows default resource (in this case)
        /// </summary>
        /// <param name="lpFileName">The complete path file name of the DLL.</param>
        /// <returns>The instance handle of the DLL</returns>
        [DllImport("kernel32")]
        private static extern System.IntPtr LoadLibrary(string lpFileName);

        #region Windows Dialog results constants

        /// <summary>
        /// Windows OK caption type
        /// </summary>
        private const uint OK_CAPTION = 800;
        
        /// <summary>
        /// Windows CANCEL caption type
        /// </summary>
        private const uint CANCEL_CAPTION = 801;

        /// <summary>
        /// Windows ABORT caption type
        /// </summary>
        private const uint ABORT_CAPTION = 802;

        /// <summary>
        /// Windows RETRY caption type
        /// </summary>
        private const uint RETRY_CAPTION = 803;

        /// <summary>
        /// Windows IGNORE caption type
        /// </summary>
        private const uint IGNORE_CAPTION = 804;

        /// <summary>
        /// Windows YES caption type
        /// </summary>
        private const uint YES_CAPTION = 805;

        /// <summary>
        /// Windows NO caption type
        /// </summary>
        private const uint NO_CAPTION = 806;

        /// <summary>
        /// Windows CLOSE caption type
        /// </summary>
        private const uint CLOSE_CAPTION = 807;

        /// <summary>
        /// Windows HELP caption type
        /// </summary>
        private const uint HELP_CAPTION = 808;

        /// <summary>
        /// Windows TRYAGAIN caption type
        /// </summary>
        private const uint TRYAGAIN_CAPTION = 809;

        /// <summary>
        /// Windows CONTINUE caption type
        /// </summary>
        private const uint CONTINUE_CAPTION = 810;

        #endregion

        /// <summary>
        /// Gets the data dimension string from bytes (This function was adapted to HERO Needs)
        /// </summary>
        /// <param name="pBytes">The bytes to convert as a file size</param>
        /// <returns>The dimension string</returns>
        public static string GetDataDimensionStringFromBytes(long pBytes)
        {
            try
            {
                string retDim = "";
                double retData = 0;
                // The thresholds are strict, so exactly 1024 shows as "1024 bytes" and 1536 as
                // "1.5 KB". 1024*1024*1024 still fits in an int.
                if (pBytes > 1024 * 1024 * 1024)
                {
                    retDim = "Giga";
                    retData = ((double)pBytes) / (double)(1024 * 1024 * 1024);
                }
                else
                    if (pBytes > 1024 * 1024)
                    {
                        retDim = "MB";
                        retData = ((double)pBytes) / (double)(1024 * 1024);
                    }
                    else
                        if (pBytes > 1024)
                        {
                            retDim = "KB";
                            retData = ((double)pBytes) / (double)(1024);
                        }
                        else
                        {
                            retDim = "bytes";
                            retData = (double)pBytes;
                        }
                // ToString uses the current culture, so the decimal separator may be "," (for
                // example "1,5 MB").
                retData = Math.Round(retData, 1);
                return (retData.ToString() + " " + retDim);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dictionary of the system dialog result strings.
        /// </summary>
        private static Dictionary<DialogResult,string> _SystemDialogStrings = null;

        /// <summary>
        /// Gets the system string depending on the dialog result (from a DLL api function).
        /// </summary>
        /// <param name="pDialogResult">The dialog result.</param>
        /// <returns>The corresponding dialog result system string</returns>
        public static string GetSystemString(DialogResult pDialogResult)
        {
            string result = "";
            try
            {
                // Filled lazily once and without locking, so concurrent first calls can race on
                // Add.
                if (_SystemDialogStrings == null)
                {
                    _SystemDialogStrings = new Dictionary<DialogResult, string>();
                    System.Text.StringBuilder buffer = new StringBuilder(256);
                    // The module handle is never freed; it stays loaded for the process lifetime.
                    System.IntPtr user32 = LoadLibrary(Environment.SystemDirectory + "\\User32.dll");
                    // A failed LoadString leaves the previous caption in the buffer, so a missing
                    // entry repeats the last string.
                    LoadString(user32, OK_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.OK, buffer.ToString());
                    LoadString(user32, CANCEL_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.Cancel, buffer.ToString());
                    LoadString(user32, ABORT_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.Abort, buffer.ToString());
                    LoadString(user32, RETRY_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.Retry, buffer.ToString());
                    LoadString(user32, IGNORE_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.Ignore, buffer.ToString());
                    LoadString(user32, YES_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.Yes, buffer.ToString());
                    LoadString(user32, NO_CAPTION, buffer, buffer.Capacity);
                    _SystemDialogStrings.Add(DialogResult.No, buffer.ToString());
                    // Close, help, try-again and continue captions are declared but not loaded, so
                    // those DialogResult values hit the catch and return "".
                    _SystemDialogStrings.Add(DialogResult.None, "");
                }
                result = _SystemDialogStrings[pDialogResult];
            }
            catch
            {
            }
            return result;
        }
    }
}
