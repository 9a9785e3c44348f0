/*
 * Stands in for a scale with no connection, so weights come from a user dialog instead of the
 * serial port. GetSteadyWeight records each entered value and, when the dialog's tare box is
 * checked, arms a virtual tare; the next Tare call then takes that recorded value as the tare, and
 * later entries have it subtracted. Without the box, Tare asks the user to tare the physical scale
 * and sets the tare to zero on OK.
 */
using System;
using System.Text;
using System.Windows.Forms;
using SelbeBex.Statics;
using hDefaultScalePCL;

namespace ZalbeTro.Scales
{
    /// <summary>
    /// Scale driver for not connected scale (Manual)
    /// </summary>
    public class ManualScale : VSerialScale
    {
        //==========================================================================
        //Internal variables

        private LorleTor.TranslaterDrv _Translater = new LorleTor.TranslaterDrv();

        /// <summary>
        /// Subtracted from every value entered in the dialog; it is set by Tare and cleared by
        /// ResetVirtualTareManagement.
        /// </summary>
        private double _TareWeight;
        /// <summary>
        /// The entered value before tare subtraction, which is copied into _TareWeight when a
        /// virtual tare is taken.
        /// </summary>
        private double _LastReadValue;
        /// <summary>
        /// The tare-box state from the last dialog closed with OK; it decides which path Tare
        /// takes.
        /// </summary>
        private bool _VirtualTareIncoming;

        //==========================================================================
        //Constructors

        /// <summary>
        /// Standard constructor
        /// </summary>
        public ManualScale()
        {
            _VirtualTareManagementEnabled = true;
        }

        public ManualScale(LorleTor.TranslaterDrv pTranslater)
        {
            _Translater = pTranslater;
            _VirtualTareManagementEnabled = true;
        }

        //==========================================================================
        //Public properties

        public LorleTor.TranslaterDrv Translater
        {
            get { return _Translater; }
            set { _Translater = value; }
        }

        //==========================================================================
        //Overridable Interface Properties

        public override string ScaleCode { get { return "Manual scale"; } }

        public override string ScaleInfo { get { return "Manage a not connected scale, asks to insert data manually"; } }

        //==========================================================================
        //Overridable Interface Functions

        /// <summary>
        /// Open connection with scale and get first values (not necessary a steady value)
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            try
            {
                // No port is opened, unlike the serial base Connect: the scale is marked
                // operational and stopped and any earlier virtual tare is discarded, so the call
                // reports success unless one of these steps throws.
                ScaleMode = E_ScaleMode.Operational;
                ScaleStatus = E_ScaleStatus.Stopped;
                ResetVirtualTareManagement();

                return true;
            }
            catch
            {
                return false;
            }
        }

        //==========================================================================
        //Public functions

        public void ResetVirtualTareManagement()
        {
            _LastReadValue = 0;
            _VirtualTareIncoming = false;
            _TareWeight = 0;
        }

        public override E_TareResult Tare()
        {
            E_TareResult eRes = E_TareResult.Failed;
            try
            {
                // Example: an entry of 5 with the box checked, then Tare, gives _TareWeight 5; a
                // later entry of 16 yields CurrentWeight.ScaleWeight 11.
                if (_VirtualTareIncoming == true)
                {
                    _TareWeight = _LastReadValue;
                    eRes = E_TareResult.OK;
                }
                else
                {
                    DialogResult pConfirm = MessageBox.Show(_Translater.GetString("Please perform following") + ":\n\r 1. " + _Translater.GetString("Press tare on scale") + "\r\n2. "+_Translater.GetString("Let scale stabilize on zero")+"\r\n3. "+_Translater.GetString("Click OK"), _Translater.GetString("Confirm"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

                    // Any answer but OK leaves _TareWeight untouched and reports Failed; OK
                    // assumes the physical scale now reads zero, so no tare is subtracted from
                    // later entries.
                    if (pConfirm != DialogResult.OK)
                    {
                        eRes = E_TareResult.Failed;
                    }
                    else
                    {
                        _TareWeight = 0;
                        eRes = E_TareResult.OK;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return eRes;
        }

        public override SteadyWeight GetSteadyWeight(Weight pSteadyTolerance, int pSteadyMinTime, int pSteadyMinCount, int pSteadyWeightInitialWaiting)
        {
            SteadyWeight pNewSteadyWeight = null;

            frmGetWeightArgs pGetWeightArgs = new frmGetWeightArgs();

            DialogResult pDlgRes = DialogResult.None;

            try
            {
                pGetWeightArgs.CurrentWeight = _CurrentWeight;
                pGetWeightArgs.Translater = _Translater;
                pGetWeightArgs.IsVirtualTareManagementEnabled = _VirtualTareManagementEnabled;
                pGetWeightArgs.TareWeight = _TareWeight;

                frmGetWeight pFrmGetWeight = new frmGetWeight(pGetWeightArgs);
                pDlgRes = pFrmGetWeight.ShowDialog();
                pFrmGetWeight.Dispose();

                switch (pDlgRes)
                {
                    // On OK the entered value is kept untared in _LastReadValue and stored tared
                    // in _CurrentWeight; on Cancel the previous weight and tare state stay as they
                    // were.
                    case DialogResult.OK:
                        _LastReadValue = pGetWeightArgs.CurrentWeight.ScaleWeight;
                        _CurrentWeight.ScaleWeight = pGetWeightArgs.CurrentWeight.ScaleWeight - _TareWeight;
                        _VirtualTareIncoming = pGetWeightArgs.IsChkTareManagementChecked;
                        break;

                    case DialogResult.Cancel:

                        break;
                }

                // Both OK and Cancel yield a weight marked steady, returned as a Clone of
                // _CurrentWeight rather than the field itself, and the steadiness counter is set
                // one above its minimum count.
                _CurrentWeight.IsSteady = true;
                pNewSteadyWeight = (SteadyWeight)_CurrentWeight.Clone();
                _SteadyInformationFromScaleCounter = _SteadyInformationFromScaleMinCount + 1;
            }
            catch (Exception e)
            {
                throw e;
            }

            return pNewSteadyWeight;
        }
    }
}
