/*
 * A readable area whose address, length and command are set at run time instead of by a subclass.
 * Callers set the address and byte count through the two setter methods, and FromTELREVEXByteArray
 * stores the received bytes unchanged. When the area has children, the array is pushed to every
 * child and read back from the first one.
 */
using System;
using System.Linq;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public class TELREVEXCustomReadableArea : TELREVEXBaseReadableArea, ISAETReadableArea
    {
        #region Fields

        private Byte[] _ByteArray = null;
        #endregion

        #region Methods

        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool res = false;
            try
            {
                // Stores the caller's array reference without copying, so later changes to that
                // array show through.
                ByteArray = pByteArray;
                res = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                res = false;
            }
            return res;
        }

        #endregion

        #region Properties
        public Byte[] ByteArray
        {
            set
            {
                // Compared by reference: assigning the same array again raises no notification,
                // even if its contents changed.
                if (_ByteArray != value)
                {
                    _ByteArray = value;
                    if (HasChilds)
                        foreach (TELREVEXCustomReadableArea childItem in _Childs)
                            childItem.ByteArray = value;
                    OnPropertyChanged("ByteArray");
                }
            }
            get
            {
                // With children, the getter ignores this object's own field and returns the first
                // child's array.
                if (HasChilds)
                    return ((TELREVEXCustomReadableArea)_Childs.ElementAt(0)).ByteArray;
                else
                    return _ByteArray;
            }
        }


        private Int32 _TELREVEXAddress = 0;
        /// <summary>
        /// The property has no setter; SetTELREVEXAddress changes it without raising a property
        /// change.
        /// </summary>
        public override Int32 TELREVEXAddress
        {
            get
            {
                return _TELREVEXAddress;
            }
        }

        private Int32 _SAETNOfBytes = 0;
        public override Int32 SAETNOfBytes
        {
            get
            {
                return _SAETNOfBytes;
            }
        }

        public E_TelrevexSTMCmds Command { get; set; }

        #endregion

        #region Constructors
        public TELREVEXCustomReadableArea() : base()
        {

        }
        #endregion

        #region Setters
        public void SetTELREVEXAddress(Int32 pAddress)
        {
            _TELREVEXAddress = pAddress;
        }

        public void SetSAETNOfBytes(Int32 pNOfBytes)
        {
            _SAETNOfBytes = pNOfBytes;
        }
        #endregion
    }
}
