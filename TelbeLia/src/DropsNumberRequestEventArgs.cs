/*
 * Carries a drop-count request for DropsNumberRequestEventHandler: DropsNumber, PalOzMicroliter
 * and the Succesful flag, each a plain read-write property over its own field, which start as
 * zero, zero and false.
 */
using SelbeBex;
using VelvoVex;

namespace TelbeLia
{
    public class DropsNumberRequestEventArgs
    {
        private int _DropsNumber;
        private double _PalOzMicroliter;
        private bool _Succesful;

        public int DropsNumber
        {
            get { return _DropsNumber; }
            set { _DropsNumber = value; }
        }

        /// <summary>False when the user cancelled the request.</summary>
        public bool Succesful
        {
            get { return _Succesful; }
            set { _Succesful = value; }
        }

        public double PalOzMicroliter
        {
            get { return _PalOzMicroliter; }
            set { _PalOzMicroliter = value; }
        }
    }
}
