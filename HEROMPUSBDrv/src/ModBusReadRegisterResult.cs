/*
 * Holds the outcome of a register read; ResultValue starts at -1 and Successful at false, the same
 * pair the redirector sets on failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace HERO_MPUSBDrv
{
    [Guid("0DB5B3E9-E61A-C779-915E-E72A2064AB38")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ModBusReadRegisterResult : IModBusReadRegisterResultComInterop
    {
        private bool _Successful;
        private int _ResultValue = -1;
        
        public bool Successful
        {
            get { return _Successful; }
            set { _Successful = value; }
        }

        public int ResultValue
        {
            get { return _ResultValue; }
            set { _ResultValue = value; }
        }
    }
}
