/*
 * Holds an unsigned register read as a double, so the full 0 to 4294967295 range of a 32-bit
 * unsigned value fits; -1.0 with Successful false marks failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace HERO_MPUSBDrv
{
    [Guid("0DB5A3E9-E61A-C769-965E-E72A2064AB38")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ModBusReadUnsignedRegisterResult : ISModBusReadUnsignedRegisterResultComInterop
    {
        private bool _Successful;
        private double _ResultValue = -1.0;
        public bool Successful
        {
            get { return _Successful; }
            set { _Successful = value; }
        }

        public double ResultValue
        {
            get { return _ResultValue; }
            set { _ResultValue = value; }
        }
    }
}
