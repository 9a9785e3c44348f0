/*
 * Drives a confirmation popup that shows a question chosen by Mode and closes with a yes or no
 * answer. The constructor sets Mode once, and Message is recomputed from it on every read.
 * YesCommand or NoCommand stores true or false in Result and then asks the page to close.
 */
using hDispenserInterfaces;
using hSharedStringsPCL.Properties;
using System;
using System.Windows.Input;

namespace syriRo.ViewModels
{
    public class TELREVEXAskOperatorConfirmationVM : BaseCloseablePageVM<bool>
    {
        #region Objects

        private E_TELREVEXAskOperatorConfirmationVMMode _Mode;

        #endregion

        #region Constructors

        public TELREVEXAskOperatorConfirmationVM(E_TELREVEXAskOperatorConfirmationVMMode pMode)
        {
            Mode = pMode;
            InitializeCommands();
        }

        #endregion

        #region Public Properties

        public E_TELREVEXAskOperatorConfirmationVMMode Mode
        {
            get { return _Mode; }
            private set
            {
                if (value != _Mode)
                {
                    _Mode = value;
                    OnPropertyChanged("Mode");
                    // Message is derived from Mode, so its change is announced too and bound views
                    // re-read it.
                    OnPropertyChanged("Message");
                }
            }
        }

        public string Message
        {
            get
            {
                string myRes = "";

                try
                {
                    // Modes not listed, and None, leave the message as an empty string.
                    switch (Mode)
                    {
                        case E_TELREVEXAskOperatorConfirmationVMMode.RefillDone:
                            myRes = Resources.IsBeenTheCanisterRefilled;
                            break;

                        case E_TELREVEXAskOperatorConfirmationVMMode.RefillDoneAfterLastDispense:
                            // Puts the two texts on separate lines with CRLF after a colon, with
                            // the second text lowercased.
                            myRes = string.Format("{0}:\r\n{1}", Resources.ChangeCanForEachColorant, Resources.IsBeenTheCanisterRefilled.ToLower());
                            break;

                        case E_TELREVEXAskOperatorConfirmationVMMode.ScaleConnection:
                            myRes = Resources.DoYouWantToConnectAScale;
                            break;

                        case E_TELREVEXAskOperatorConfirmationVMMode.None:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged; the getter still returns whatever text was set.
                    _Log.Error("Runtime error", ex);
                }

                return myRes;
            }
        }

        #endregion

        #region Commands

        public ICommand YesCommand { get; set; }
        public ICommand NoCommand { get; set; }

        private void InitializeCommands()
        {
            try
            {
                YesCommand = new BaseCommandRelay(() =>
                {
                    // Result is set before the close request, so whoever handles the close already
                    // sees the answer.
                    Result = true;
                    OnCloseRequired();
                });

                NoCommand = new BaseCommandRelay(() =>
                {
                    Result = false;
                    OnCloseRequired();
                });
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        #endregion

        #region BaseCloseablePageVM

        public override string PopupTitle
        {
            get
            {
                return Resources.Confirm;
            }
        }

        #endregion
    }
}
