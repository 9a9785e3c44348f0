/*
 * Lets any thread change a WinForms control, form, grid or status-strip label. Each operation has
 * a short overload that picks a default mode and a full overload that takes pAsync. The full
 * overload checks InvokeRequired on the owning control. Off the UI thread, it wraps the short
 * overload in a private delegate and passes it to Invoke, which blocks until done, or to
 * BeginInvoke, which queues it and returns. On the UI thread, the short overload reenters the full
 * one, finds no marshalling needed, and applies the change directly. Exceptions reach the caller,
 * except in the fit-to-size writers, which discard them.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace SelbeBex.Statics
{
    public static class SafeThreadServices
    {
        /// <summary>
        /// Its signature matches the two-argument SetProgressBarValue, so the method group below
        /// binds to that overload; each private delegate in this class is paired the same way with
        /// the short overload of its operation.
        /// </summary>
        private delegate void SafeSetProgressBarValueDelegate (ProgressBar pControl, int pValue); 
        /// <summary>
        /// Defaults to synchronous, so an off-thread caller waits until the value is applied.
        /// </summary>
        public static void SetProgressBarValue(ProgressBar pControl, int pValue)
        {
            try
            {
                SafeThreadServices.SetProgressBarValue(pControl, pValue, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void SetProgressBarValue(ProgressBar pControl, int pValue, bool pAsync) 
        {
            try
            {
                // InvokeRequired is true when the calling thread did not create the control's
                // handle; only then is the call marshalled.
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeSetProgressBarValueDelegate d = new SafeThreadServices.SafeSetProgressBarValueDelegate(SafeThreadServices.SetProgressBarValue);
                    // BeginInvoke queues the call and returns at once, so an exception it raises
                    // surfaces on the UI thread instead of reaching this catch; Invoke blocks and
                    // brings the exception back here.
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pValue });
                    else
                        pControl.Invoke(d, new object[] { pControl, pValue });
                }
                else
                {
                    // ProgressBar rejects values outside Minimum..Maximum with
                    // ArgumentOutOfRangeException, e.g. 120 on a 0–100 bar.
                    pControl.Value = pValue;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Used by WriteText.
        /// </summary>
        private delegate void SafeWriteControlTextDelegate(Control pControl, string pText);
        public static void WriteText(Control pControl, string pText)
        {
            try
            {
                SafeThreadServices.WriteText(pControl, pText, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void WriteText(Control pControl, string pText, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    // Bound to the two-argument WriteText, which on the UI thread reenters this
                    // overload with pAsync false and assigns the text directly.
                    SafeThreadServices.SafeWriteControlTextDelegate d = new SafeThreadServices.SafeWriteControlTextDelegate(SafeThreadServices.WriteText);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pText });
                    else
                        pControl.Invoke(d, new object[] { pControl, pText });
                }
                else
                {
                    pControl.Text = pText;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Appends with no separator, synchronously.
        /// </summary>
        public static void AppendText(Control pControl, string pText)
        {
            try
            {
                SafeThreadServices.AppendText(pControl, pText, null, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void AppendText(Control pControl, string pText, bool pAsync)
        {
            try
            {
                SafeThreadServices.AppendText(pControl, pText, null, pAsync);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// Appends synchronously; the separator is added only when the control already has text.
        /// </summary>
        public static void AppendText(Control pControl, string pText, string pSeparator)
        {
            try
            {
                SafeThreadServices.AppendText(pControl, pText, pSeparator, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        private delegate void SafeAppendControlTextDelegate(Control pControl, string pText, string pSeparator);
        /// <summary>
        /// The whole append, including the read of the current text, is marshalled to the UI
        /// thread, so overlapping appends from different threads are applied one after another.
        /// </summary>
        public static void AppendText(Control pControl, string pText, string pSeparator, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeAppendControlTextDelegate d = new SafeThreadServices.SafeAppendControlTextDelegate(SafeThreadServices.AppendText);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pText, pSeparator });
                    else
                        pControl.Invoke(d, new object[] { pControl, pText, pSeparator });
                    // Returning here keeps the read-modify-write below off the worker thread; it
                    // runs once, later, inside the marshalled call.
                    return;
                }
                string vtmpText = pControl.Text;
                // The separator follows existing text only: with text "a", separator "," and pText
                // "b" the result is "a,b", while empty text gives just "b"; a null pText adds only
                // the separator.
                if (vtmpText != "" && pSeparator != null) vtmpText += pSeparator;
                if (pText != null) vtmpText += pText;
                // Execution is on the UI thread at this point, so WriteText assigns directly
                // whatever pAsync is.
                WriteText(pControl, vtmpText, pAsync);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeChangeControlColorDelegate (Control pControl, Color pBackColor, Color pForeColor);
        /// <summary>
        /// Synchronous by default; the back and fore colours are set together.
        /// </summary>
        public static void ChangeColor(Control pControl, Color pBackColor, Color pForeColor)
        {
            try
            {
                SafeThreadServices.ChangeColor(pControl, pBackColor, pForeColor, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void ChangeColor(Control pControl, Color pBackColor, Color pForeColor, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeChangeControlColorDelegate d = new SafeThreadServices.SafeChangeControlColorDelegate(SafeThreadServices.ChangeColor);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pBackColor, pForeColor });
                    else
                        pControl.Invoke(d, new object[] { pControl, pBackColor, pForeColor });
                }
                else
                {
                    // Both colours are set in the same call, so no other queued UI work runs
                    // between them.
                    pControl.BackColor = pBackColor;
                    pControl.ForeColor = pForeColor;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeChangeControlFontDelegate(Control pControl, Font pFont);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void ChangeFont(Control pControl, Font pFont)
        {
            try
            {
                SafeThreadServices.ChangeFont(pControl, pFont, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void ChangeFont(Control pControl, Font pFont, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeChangeControlFontDelegate d = new SafeThreadServices.SafeChangeControlFontDelegate(SafeThreadServices.ChangeFont);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pFont});
                    else
                        pControl.Invoke(d, new object[] { pControl, pFont});
                }
                else
                {
                    // The Font object is assigned as passed; this class neither creates nor
                    // disposes it.
                    pControl.Font = pFont;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeChangeControlColorAndFontDelegate(Control pControl, Color pBackColor, Color pForeColor, Font pFont);
        /// <summary>
        /// Sets both colours and the font in one marshalled call rather than separate ones, so they
        /// change together.
        /// </summary>
        public static void ChangeColorAndFont(Control pControl, Color pBackColor, Color pForeColor, Font pFont)
        {
            try
            {
                SafeThreadServices.ChangeColorAndFont(pControl, pBackColor, pForeColor, pFont, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void ChangeColorAndFont(Control pControl, Color pBackColor, Color pForeColor, Font pFont, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeChangeControlColorAndFontDelegate d = new SafeThreadServices.SafeChangeControlColorAndFontDelegate(SafeThreadServices.ChangeColorAndFont);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pBackColor, pForeColor, pFont});
                    else
                        pControl.Invoke(d, new object[] { pControl, pBackColor, pForeColor, pFont});
                }
                else
                {
                    pControl.BackColor = pBackColor;
                    pControl.ForeColor = pForeColor;
                    pControl.Font = pFont;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeSetEnableDelegate (Control pControl, bool pValue);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetEnable(Control pControl, bool pValue)
        {
            try
            {
                SafeThreadServices.SetEnable(pControl, pValue, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        public static void SetEnable(Control pControl, bool pValue, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeSetEnableDelegate d = new SafeThreadServices.SafeSetEnableDelegate(SafeThreadServices.SetEnable);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pValue });
                    else
                        pControl.Invoke(d, new object[] { pControl, pValue});
                }
                else
                {
                    // Disabling a container control also disables its child controls.
                    pControl.Enabled = pValue;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Refits the control's current text synchronously.
        /// </summary>
        public static void SetFitToSizeFont(Control pControl, float pMaxFontSize, float pMinFontSize)
        {
            try
            {
                WriteFitToSizeText(pControl, pMaxFontSize, pMinFontSize, pControl.Text,false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        /// <summary>
        /// The text passed on is read from pControl.Text before any marshalling takes place.
        /// </summary>
        public static void SetFitToSizeFont(Control pControl, float pMaxFontSize, float pMinFontSize,bool pAsync)
        {
            SafeThreadServices.WriteFitToSizeText(pControl, pMaxFontSize, pMinFontSize, pControl.Text, pAsync);
        }

        /// <summary>
        /// The private delegate below binds to this four-argument overload, so marshalled calls
        /// arrive here and run synchronously on the UI thread.
        /// </summary>
        public static void WriteFitToSizeText(Control pControl, float pMaxFontSize, float pMinFontSize, string pText)
        {
            try
            {
                WriteFitToSizeText(pControl, pMaxFontSize, pMinFontSize, pText, false);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        private delegate void SafeWriteFitToSizeTextDelegate(Control pControl, float pMaxFontSize, float pMinFontSize, string pText);
        /// <summary>
        /// Unlike the other full overloads, this one discards every exception, whether from
        /// marshalling or from Functions.WriteFitToSizeText, so the caller never sees a failure.
        /// </summary>
        public static void WriteFitToSizeText(Control pControl, float pMaxFontSize, float pMinFontSize, string pText, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeWriteFitToSizeTextDelegate d = new SafeThreadServices.SafeWriteFitToSizeTextDelegate(SafeThreadServices.WriteFitToSizeText);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pMaxFontSize, pMinFontSize, pText});
                    else
                        pControl.Invoke(d, new object[] { pControl, pMaxFontSize, pMinFontSize, pText });
                }
                else
                {
                    // On the UI thread, Functions performs the font search and assignment,
                    // measuring against the control's own font, size, margin and padding.
                    Functions.WriteFitToSizeText(pControl, pMaxFontSize, pMinFontSize, pText);
                }
            }
            catch { }
        }

        private delegate void SafeAddRowInDataGridViewDelegate(DataGridView pDg);
        /// <summary>
        /// Synchronous by default, so the row exists when the call returns.
        /// </summary>
        public static void AddNewRowInDataGridView(DataGridView pDg)
        {
            SafeThreadServices.AddNewRowInDataGridView(pDg, false);
        }
        public static void AddNewRowInDataGridView(DataGridView pDg, bool pAsync)
        {
            try
            {
                if (pDg.InvokeRequired)
                {
                    SafeThreadServices.SafeAddRowInDataGridViewDelegate d = new SafeThreadServices.SafeAddRowInDataGridViewDelegate(SafeThreadServices.AddNewRowInDataGridView);
                    if (pAsync)
                        pDg.BeginInvoke(d, new object[] { pDg });
                    else
                        pDg.Invoke(d, new object[] { pDg });
                }
                else
                {
                    // Adds one empty row at the end using the grid's columns; a data-bound grid
                    // rejects Rows.Add with InvalidOperationException.
                    pDg.Rows.Add();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeSetControlVisibleDelegate(Control pControl, bool pVisible);
        /// <summary>
        /// Defaults to asynchronous, unlike most wrappers here, so an off-thread caller does not
        /// wait for the change and cannot see its exceptions.
        /// </summary>
        public static void SetVisible(Control pControl, bool pVisible)
        {
            SafeThreadServices.SetVisible(pControl, pVisible, true);
        }
        public static void SetVisible(Control pControl, bool pVisible, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeSetControlVisibleDelegate d = new SafeThreadServices.SafeSetControlVisibleDelegate(SafeThreadServices.SetVisible);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pVisible });
                    else
                        pControl.Invoke(d, new object[] { pControl, pVisible });
                }
                else
                {
                    pControl.Visible = pVisible;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        private delegate void SafeCloseFormDelegate(Form pForm);
        /// <summary>
        /// Defaults to asynchronous: the close is queued, and the caller continues without waiting
        /// for closing handlers to run.
        /// </summary>
        public static void CloseForm(Form pForm)
        {
            CloseForm(pForm, true);
        }
        public static void CloseForm(Form pForm, bool pAsync)
        {
            try
            {
                if (pForm.InvokeRequired)
                {
                    SafeThreadServices.SafeCloseFormDelegate d = new SafeThreadServices.SafeCloseFormDelegate(SafeThreadServices.CloseForm);
                    if (pAsync)
                        pForm.BeginInvoke(d, new object[] { pForm });
                    else
                        pForm.Invoke(d, new object[] { pForm });
                }
                else
                {
                    // Close raises FormClosing, which a handler can cancel, so the form may stay
                    // open.
                    pForm.Close();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }



        private delegate void SafeSetStatusStripItemVisibleDelegate(StatusStrip pSS,bool pVisible, ToolStripStatusLabel pLabel);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetStatusStripItemVisible(StatusStrip pSS,bool pVisible, ToolStripStatusLabel pLabel)
        {
            SafeThreadServices.SetStatusStripItemVisible(pSS,pVisible, pLabel, false);
        }
        public static void SetStatusStripItemVisible(StatusStrip pSS,bool pVisible, ToolStripStatusLabel pLabel, bool pAsync)
        {
            try
            {
                // The label is a ToolStripItem, not a Control, so it has no InvokeRequired; the
                // strip passed in is used to reach the UI thread.
                if (pSS.InvokeRequired)
                {
                    SafeThreadServices.SafeSetStatusStripItemVisibleDelegate d = new SafeThreadServices.SafeSetStatusStripItemVisibleDelegate(SafeThreadServices.SetStatusStripItemVisible);
                    if (pAsync)
                        pSS.BeginInvoke(d, new object[] { pSS, pVisible, pLabel });
                    else
                        pSS.Invoke(d, new object[] { pSS, pVisible, pLabel });
                }
                else
                {
                    // Only the label is changed; pSS serves just for thread marshalling.
                    pLabel.Visible = pVisible;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SetControlBackColorDelegate(Control pControl, System.Drawing.Color pColor);
        /// <summary>
        /// Defaults to asynchronous, so the colour change is queued when called off the UI thread.
        /// </summary>
        public static void SetControlBackColor(Control pControl, Color pColor)
        {

            SafeThreadServices.SetControlBackColor(pControl, pColor, true);
        }
        public static void SetControlBackColor(Control pControl, Color pColor, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SetControlBackColorDelegate d = new SafeThreadServices.SetControlBackColorDelegate(SafeThreadServices.SetControlBackColor);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl, pColor });
                    else
                        pControl.Invoke(d, new object[] { pControl, pColor });
                }
                else
                {
                    pControl.BackColor = pColor;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        private delegate void SafeSetStatusStripItemTextDelegate(StatusStrip pSS, string pText, ToolStripStatusLabel pLabel);
        /// <summary>
        /// Synchronous by default; marshals through the strip in the same way as
        /// SetStatusStripItemVisible.
        /// </summary>
        public static void SetStatusStripItemText(StatusStrip pSS, string pText, ToolStripStatusLabel pLabel)
        {
            SafeThreadServices.SetStatusStripItemText(pSS, pText, pLabel, false);
        }
        public static void SetStatusStripItemText(StatusStrip pSS, string pText, ToolStripStatusLabel pLabel, bool pAsync)
        {
            try
            {
                if (pSS.InvokeRequired)
                {
                    SafeThreadServices.SafeSetStatusStripItemTextDelegate d = new SafeThreadServices.SafeSetStatusStripItemTextDelegate(SafeThreadServices.SetStatusStripItemText);
                    if (pAsync)
                        pSS.BeginInvoke(d, new object[] { pSS, pText, pLabel });
                    else
                        pSS.Invoke(d, new object[] { pSS, pText, pLabel });
                }
                else
                {
                    pLabel.Text = pText;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }



        private delegate void SafeSetWindowStateFormDelegate(Form pFrm, FormWindowState pState);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetFormWindowState(Form pFrm, FormWindowState pState)
        {
            SafeThreadServices.SetFormWindowState(pFrm, pState, false);
        }
        public static void SetFormWindowState(Form pFrm, FormWindowState pState, bool pAsync)
        {
            try
            {
                if (pFrm.InvokeRequired)
                {
                    SafeThreadServices.SafeSetWindowStateFormDelegate d = new SafeThreadServices.SafeSetWindowStateFormDelegate(SafeThreadServices.SetFormWindowState);
                    if (pAsync)
                        pFrm.BeginInvoke(d, new object[] { pFrm, pState });
                    else
                        pFrm.Invoke(d, new object[] { pFrm, pState });
                }
                else
                {
                    pFrm.WindowState = pState;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        private delegate void SetFormTopMostDelegate(Form pForm, bool pTopMost);
        /// <summary>
        /// Defaults to asynchronous; the full overload takes pAsync before pTopMost, the reverse of
        /// the other wrappers, so the two booleans are easy to swap.
        /// </summary>
        public static void SetTopMost(Form pForm, bool pTopMost)
        {
            SafeThreadServices.SetTopMost(pForm, true, pTopMost);
        }
        public static void SetTopMost(Form pForm, bool pAsync, bool pTopMost)
        {
            try
            {
                if (pForm.InvokeRequired)
                {

                    // The delegate's (Form, bool) signature binds to the two-argument SetTopMost,
                    // so the marshalled bool is the top-most flag, not pAsync.
                    SafeThreadServices.SetFormTopMostDelegate d = new SafeThreadServices.SetFormTopMostDelegate(SafeThreadServices.SetTopMost);
                    if (pAsync)
                        pForm.BeginInvoke(d, new object[] { pForm, pTopMost });
                    else
                        pForm.Invoke(d, new object[] { pForm, pTopMost });
                }
                else
                {
                    pForm.TopMost = pTopMost;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeWriteDataGridViewTextDelegate(DataGridView pDg, int pRowIndex, int pColumnIndex, string pText);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void WriteTextInDatagridView(DataGridView pDg, int pRowIndex, int pColumnIndex, string pText)
        {
            WriteTextInDatagridView(pDg, pRowIndex, pColumnIndex, pText, false);
        }
        public static void WriteTextInDatagridView(DataGridView pDg, int pRowIndex, int pColumnIndex, string pText, bool pAsync)
        {
            try
            {
                if (pDg.InvokeRequired)
                {
                    SafeThreadServices.SafeWriteDataGridViewTextDelegate d = new SafeThreadServices.SafeWriteDataGridViewTextDelegate(SafeThreadServices.WriteTextInDatagridView);
                    if (pAsync)
                        pDg.BeginInvoke(d, new object[] { pDg, pRowIndex, pColumnIndex, pText });
                    else
                        pDg.Invoke(d, new object[] { pDg, pRowIndex, pColumnIndex, pText });
                }
                else
                {
                    // Both indexes must exist or the indexer throws ArgumentOutOfRangeException;
                    // in a three-row grid, for example, row index 2 is the last row, and the text
                    // becomes that cell's Value.
                    pDg.Rows[pRowIndex].Cells[pColumnIndex].Value = pText;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        private delegate void SafeSetDataGridViewRowSelection(DataGridView pDg, int pRowIndex, bool pSelected);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetDgRowSelection(DataGridView pDg, int pRowIndex, bool pSelected)
        {
            SafeThreadServices.SetDgRowSelection(pDg, pRowIndex,pSelected, false);
        }
        public static void SetDgRowSelection(DataGridView pDg, int pRowIndex, bool pSelected, bool pAsync)
        {
            try
            {
                if (pDg.InvokeRequired)
                {
                    SafeThreadServices.SafeSetDataGridViewRowSelection d = new SafeThreadServices.SafeSetDataGridViewRowSelection(SafeThreadServices.SetDgRowSelection);
                    if (pAsync)
                        pDg.BeginInvoke(d, new object[] { pDg, pRowIndex,pSelected });
                    else
                        pDg.Invoke(d, new object[] { pDg, pRowIndex, pSelected });
                }
                else
                {
                    // Changes the selection of this one row; the same index rules as in
                    // WriteTextInDatagridView apply.
                    pDg.Rows[pRowIndex].Selected = pSelected;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        private delegate void SafeSetControlFocus(Control pControl);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetControlFocus(Control pControl)
        {
            SafeThreadServices.SetControlFocus(pControl, false);
        }
        public static void SetControlFocus(Control pControl, bool pAsync)
        {
            try
            {
                if (pControl.InvokeRequired)
                {
                    SafeThreadServices.SafeSetControlFocus d = new SafeThreadServices.SafeSetControlFocus(SafeThreadServices.SetControlFocus);
                    if (pAsync)
                        pControl.BeginInvoke(d, new object[] { pControl });
                    else
                        pControl.Invoke(d, new object[] { pControl });
                }
                else
                {
                    // Focus returns false when the control cannot take focus, and that result is
                    // dropped.
                    pControl.Focus();
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        private delegate void SafeSetFormSize(Form pForm, System.Drawing.Size pSize);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetFormSize(Form pFrm, System.Drawing.Size pSize)
        {
            SafeThreadServices.SetFormSize(pFrm, pSize, false);
        }
        public static void SetFormSize(Form pFrm, System.Drawing.Size pSize, bool pAsync)
        {
            try
            {
                if (pFrm.InvokeRequired)
                {
                    SafeThreadServices.SafeSetFormSize d = new SafeThreadServices.SafeSetFormSize(SafeThreadServices.SetFormSize);
                    if (pAsync)
                        pFrm.BeginInvoke(d, new object[] { pFrm, pSize });
                    else
                        pFrm.Invoke(d, new object[] { pFrm, pSize });
                }
                else
                {
                    // The form may adjust the requested size to fit its minimum and maximum size
                    // limits.
                    pFrm.Size = pSize;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }


        private delegate void SafeSetFormLocation(Form pForm, System.Drawing.Point pLocation);
        /// <summary>
        /// Synchronous by default.
        /// </summary>
        public static void SetFormLocation(Form pFrm, System.Drawing.Point pLocation)
        {
            SafeThreadServices.SetFormLocation(pFrm, pLocation, false);
        }
        public static void SetFormLocation(Form pFrm, System.Drawing.Point pLocation, bool pAsync)
        {
            try
            {
                if (pFrm.InvokeRequired)
                {
                    SafeThreadServices.SafeSetFormLocation d = new SafeThreadServices.SafeSetFormLocation(SafeThreadServices.SetFormLocation);
                    if (pAsync)
                        pFrm.BeginInvoke(d, new object[] { pFrm, pLocation });
                    else
                        pFrm.Invoke(d, new object[] { pFrm, pLocation });
                }
                else
                {
                    // Location is in screen coordinates for a top-level form and in the parent's
                    // client coordinates otherwise.
                    pFrm.Location = pLocation;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
    }
}
