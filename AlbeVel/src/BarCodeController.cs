/*
 * Lets COM callers read barcodes through a modal frmCheckBarCode dialog. GetBarCode returns the
 * form's myDetected text. CheckBarCode passes the expected code and description in a
 * CheckBarCodeArgs object, then returns the result held in that object.
 */
namespace AlbeVel
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    [Guid("0679A3E8-E56A-69C7-933E-E72A6421F938"),
        ClassInterface(ClassInterfaceType.None)]
    public class BarCodeController : IBarCodeControllerComInterop
    {
        public string GetBarCode()
        {
            string mcBarCode = "";
            frmCheckBarCode oCheckBarCode = new frmCheckBarCode(new CheckBarCodeArgs());
            oCheckBarCode.ShowDialog();
            mcBarCode = oCheckBarCode.myDetected;
            oCheckBarCode.Dispose();
            return mcBarCode;
        }
        public E_BarCodeResult CheckBarCode(string pExpectedBarCode)
        {
            // Calls the two-argument overload with an empty description.
            return (CheckBarCode(pExpectedBarCode, ""));
        }
        public E_BarCodeResult CheckBarCode(string pExpectedBarCode, string pDescription)
        {
            CheckBarCodeArgs obj = new CheckBarCodeArgs();
            try
            {
                obj.ExpectedBarCode = pExpectedBarCode;
                obj.Description = pDescription;
                frmCheckBarCode frm = new frmCheckBarCode(obj);
                frm.ShowDialog();
                frm.Dispose();
            }
            catch
            {
                // Any exception from creating or showing the dialog is reported as FAILED rather
                // than thrown.
                obj.CheckBarCodeResult = E_BarCodeResult.FAILED;
            }
            // The form received this same object, so the value left in it after the dialog closes
            // is returned.
            return (obj.CheckBarCodeResult);
        }
    }

    public class CheckBarCodeArgs
    {
        public string ExpectedBarCode = "";
        public string Description = "";
        public E_BarCodeResult CheckBarCodeResult;

        /// <summary>
        /// Static, so every CheckBarCodeArgs shares one list; it stays null until assigned.
        /// </summary>
        public static System.Collections.Generic.List<string> ListExcludeBarcode;
    }

}
