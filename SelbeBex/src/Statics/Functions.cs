/*
 * Static helpers for small platform chores: trimming one trailing separator from a path, choosing
 * and applying a font size that lets text fit a control, and testing process and OS bitness. The
 * fit-to-size path runs from SetFitToSizeFont into WriteFitToSizeText, which measures the
 * control's inner area and asks GetFitToSizeFont for a size. Both the writer and the font search
 * discard their exceptions.
 */
using System;
using System.Windows.Forms;
using System.Drawing;


namespace SelbeBex.Statics
{
    public static class Functions
    {
        /// <summary>
        /// Only one trailing '\' or '/' is removed, so a path ending in two separators keeps one;
        /// null and empty strings come back unchanged.
        /// </summary>
        public static string RemoveLastSlash(string pPath)
        {
            try
            {
                if (pPath != null && pPath.Length > 0)
                {
                    if (pPath[pPath.Length - 1] == '\\' || pPath[pPath.Length - 1] == '/')
                        pPath = pPath.Substring(0, pPath.Length - 1);
                }
                return pPath;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        /// <summary>
        /// Refits the control's current text without changing it; SafeThreadServices reaches this
        /// only after moving to the control's UI thread.
        /// </summary>
        public static void SetFitToSizeFont(Control pControl, float pMaxFontSize, float pMinFontSize)
        {
            Statics.Functions.WriteFitToSizeText(pControl, pMaxFontSize, pMinFontSize, pControl.Text);
        }
        public static void WriteFitToSizeText(Control pControl, float pMaxFontSize, float pMinFontSize, string pText)
        {
            // Any exception is discarded, leaving the control with whatever font and text it had
            // reached.
            try
            {
                // The available area is the control size minus margin and padding on each axis,
                // e.g. width 200 with margins 3+3 and padding 2+2 leaves 190.
                Font vFont = GetFitToSizeFont(pControl.Font, pMaxFontSize, pMinFontSize, pText, new Size(pControl.Width - pControl.Margin.Horizontal - pControl.Padding.Horizontal, pControl.Height - pControl.Margin.Vertical - pControl.Padding.Vertical));
                pControl.Font = vFont;
                // The font is set before the text, and the text is assigned only when it differs
                // from what the control already shows.
                if (pControl.Text != pText) pControl.Text = pText;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Searches for the largest size between pMinFontSize and pMaxFontSize at which pText
        /// measures within pClientSize; an empty string returns the starting font, and text that
        /// fits at the maximum returns the maximum-size font.
        /// </summary>
        public static Font GetFitToSizeFont(Font pStartingFont, float pMaxFontSize, float pMinFontSize, string pText, Size pClientSize)
        {
            Font vResultFont = pStartingFont;
            try
            {
                if (pText != "")
                {
                    Font vMaxFont = new Font(pStartingFont.Name, pMaxFontSize, pStartingFont.Style);
                    Size vClientSizeWithPage = System.Windows.Forms.TextRenderer.MeasureText(pText, vMaxFont, pClientSize);

                    if (vClientSizeWithPage.Width > pClientSize.Width || vClientSizeWithPage.Height > pClientSize.Height)
                    {
                        Font vMinFont = new Font(pStartingFont.Name, pMinFontSize, pStartingFont.Style);
                        Size vMinSize = System.Windows.Forms.TextRenderer.MeasureText(pText, vMinFont, pClientSize);
                        // Interpolates linearly between the two measured widths: with min 8, max
                        // 20, width 200 at max, 80 at min and 140 available, 8 + 12/120 × 60 gives
                        // 14.
                        float vHWidth = pMinFontSize + ((pMaxFontSize - pMinFontSize) / ((float)vClientSizeWithPage.Width - (float)vMinSize.Width) * ((float)pClientSize.Width - (float)vMinSize.Width));
                        float vHHeight = pMinFontSize + ((pMaxFontSize - pMinFontSize) / ((float)vClientSizeWithPage.Height - (float)vMinSize.Height) * ((float)pClientSize.Height - (float)vMinSize.Height));
                        // The smaller of the width and height estimates is taken, capped at the
                        // maximum, because both axes must fit.
                        float vBestHFont = Math.Min(vHWidth, vHHeight);
                        if (vBestHFont > pMaxFontSize)
                            vBestHFont = pMaxFontSize;

                        vResultFont = new Font(pStartingFont.Name, vBestHFont, pStartingFont.Style);

                        Size vBestSize = System.Windows.Forms.TextRenderer.MeasureText(pText, vResultFont, pClientSize);

                        // Measured size need not scale linearly with font size, so the estimate
                        // can still overflow; it steps down one point at a time until it fits or
                        // reaches the minimum.
                        while ((vBestSize.Width > pClientSize.Width || vBestSize.Height > pClientSize.Height) && vResultFont.Size > pMinFontSize)
                        {
                            vResultFont = new Font(vResultFont.Name, vResultFont.Size - 1, vResultFont.Style);
                            vBestSize = System.Windows.Forms.TextRenderer.MeasureText(pText, vResultFont, pClientSize);
                        }
                        // A step can undershoot, e.g. 8.5 − 1 = 7.5 with a minimum of 8, so the
                        // size is raised back to the minimum, where the text may still overflow.
                        if (vResultFont.Size < pMinFontSize)
                            vResultFont = new Font(vResultFont.Name, pMinFontSize, vResultFont.Style);


                    }
                    else
                    {
                        vResultFont = vMaxFont;
                    }
                }
            }
            catch
            {
            }
            return vResultFont;
        }

        public static bool IsRunningAt64Bit()
        {
            try
            {
                bool vResult = false;
                // A pointer size of 8 bytes means the current process runs as 64-bit, whatever the
                // OS is.
                if (System.Runtime.InteropServices.Marshal.SizeOf(typeof(IntPtr)) == 8)
                {
                    vResult = true;
                }
                return vResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public static bool Is64BitOperativeSystem()
        {
            try
            {
                bool vResult = false;
                // Reads the first processor's Identifier text from the local-machine registry and
                // reports true when "64" appears at an index above zero.
                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0").
                   GetValue("Identifier").ToString().IndexOf("64") > 0)
                {
                    vResult = true;
                }
                return vResult;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

    }
}
