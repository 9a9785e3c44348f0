/*
 * Carries a read barcode as text and as a number; the string constructor leaves Lbuffer at zero.
 */
namespace AlbeVel
{
    using System;

    public class NewBarCodeEventArgs : EventArgs
    {
        public string Sbuffer;
        public long Lbuffer;
        public NewBarCodeEventArgs() : base()
        {
        }

        public NewBarCodeEventArgs(string pSbuffer)
        {
            this.Sbuffer = pSbuffer;
        }
    }
}
