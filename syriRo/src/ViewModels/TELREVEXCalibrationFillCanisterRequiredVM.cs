/*
 * Shows a popup warning for one colorant and lets the user choose to proceed or cancel. The
 * constructor stores the colorant info and synchronization context, then Initialize builds both
 * commands and the message text from resource strings plus the colorant's code and description.
 * Each command sets Result before it asks for the page to close.
 */
using hDispenserInterfaces;
using System;
using System.Threading;
using System.Windows.Input;
using hSharedStringsPCL.Properties;

namespace syriRo.ViewModels
{

    public class TELREVEXCalibrationFillCanisterRequiredVM : BaseCloseablePageVM<E_TELREVEXCalibrationFillCanisterRequiredVMResult>, IDisposable
    {

        #region Declarations

        /// <summary>
        /// Handed to both relay commands; the view model itself only stores it.
        /// </summary>
        private SynchronizationContext _SynchronizationContext;
        private IColorantInfo _ColorantInfo;
        private String _Message;

        #endregion

        #region Constructors

        /// <summary>
        /// Both fields must be set before Initialize runs, because Initialize reads them; with a
        /// null pColorantInfo the commands are still created, but building the message throws, the
        /// error is logged and Message stays null.
        /// </summary>
        public TELREVEXCalibrationFillCanisterRequiredVM(IColorantInfo pColorantInfo, SynchronizationContext pSynchronizationContext)
        {
            this._SynchronizationContext = pSynchronizationContext;
            this._ColorantInfo = pColorantInfo;
            this.Initialize();
        }

        #endregion

        #region Public Properties

        public String Message
        {
            get { return this._Message; }
            // Raises the change notification only when the text actually differs, so assigning the
            // same string again is silent.
            internal set
            {
                if (value != this._Message)
                {
                    this._Message = value;
                    this.OnPropertyChanged("Message");
                }//if (value != this._Message)
            }//set
        }//Message

        public ICommand ProceedCommand
        {
            get;
            set;
        }
        public ICommand CancelCommand
        {
            get;
            set;
        }

        #endregion

        #region Private Methods

        private void Initialize()
        {
            try
            {

                // Result is set before OnCloseRequired, so whoever handles the close can read the
                // chosen outcome.
                this.ProceedCommand = new BaseCommandRelay(() =>
                {
                    this.Result = E_TELREVEXCalibrationFillCanisterRequiredVMResult.Proceed;
                    this.OnCloseRequired();
                }, this._SynchronizationContext);

                this.CancelCommand = new BaseCommandRelay(() =>
                {
                    this.Result = E_TELREVEXCalibrationFillCanisterRequiredVMResult.Cancel;
                    this.OnCloseRequired();
                }, this._SynchronizationContext);

                // The layout is the first resource line, a blank line, the upper-cased alert label
                // on its own line, then "code - description"; for example, code X1 and description
                // White give a last line of "X1 - White".
                String lTest = Resources.Somecomponentsarenotavailable + "\r\n\r\n";
                lTest += Resources.Alertlevel.ToUpper() + "\r\n";
                lTest += this._ColorantInfo.ColorantCode + " - " + this._ColorantInfo.ColorantDescription;

                this.Message = lTest;

            }
            catch (Exception lEx)
            {
                this._Log.Error("Runtime error", lEx);
            }
        }

        public override string PopupTitle
        {
            get { return Resources.Information; }
        }

        /// <summary>
        /// Writes the backing field directly, so no change notification fires when the text is
        /// cleared.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this._Message = "";
            }
            catch (Exception lEx)
            {
                this._Log.Error("Runtime error", lEx);
            }
        }

        #endregion
    }

}
