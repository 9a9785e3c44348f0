using System;
using velveVex;
using System.Text;
using BelvaNo;

namespace hTintwiseHelper
{
    /// <summary>
    /// Wrapper provided to improve code readability in BelvaNo and
    /// to provide a more .NET-friendly interface (e.g. BelvaNo's
    /// return values are used as an output parameter).
    /// </summary>
    public class hTintWiseExternalDrvConverter : IDisposable
    {
        private ILog _Log;

        #region Initialize

        /// <summary>
        /// Create Log.
        /// </summary>
        /// <returns>Success indicator.  False indicates no logging.</returns>
        public bool Initialize()
        {
            bool zReturn = false;

            try
            {
                // A false return does not guarantee _Log is null: if Debug throws, the logger is
                // already assigned.
                this._Log = LogManager.GetLogger(this.GetType().Name);
                this._Log.Debug("New instance");
                zReturn = true;
            }
            catch
            {
                zReturn = false;
            }

            return zReturn;

        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            try
            {
                // Only drops the reference, so calling Dispose again does nothing.
                if (this._Log != null)
                {
                    this._Log = null;
                }

            }
            catch { }
        }

        #endregion

        #region Color Conversion

        /// <summary>
        /// ITwDrv uses VB6-format Colors (BBGGRR, with the left-most byte ignored).
        /// .NET uses ARGB colors.  Most caller code will be .NET-based, so no need
        /// to call this outside of this class.
        /// </summary>
        /// <param name="pVB6Color">Fully-Qualified bytes - the left-most byte is ignored.</param>
        /// <returns>ARGB color in C#/.NET format</returns>
        public static int GetARGBColorFromVB6Color(int pVB6Color)
        {
            // Byte 3, the left-most byte, is never read.
            byte[] zVB6ColorBytes = BitConverter.GetBytes(pVB6Color);

            // Rebuilds the bytes as BB, GG, RR, 255, which assumes little-endian order for both
            // BitConverter calls. For example, VB6 red 0x0000FF gives FF,00,00,00 and becomes
            // 0xFFFF0000, opaque red. The alpha of 255 sets the sign bit, so every result is
            // negative.
            return BitConverter.ToInt32(new byte[] { zVB6ColorBytes[2], zVB6ColorBytes[1], zVB6ColorBytes[0], 255 }, 0);
            
        }



        #endregion
    }
}
