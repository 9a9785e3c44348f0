/*
 * Holds the physical output status bytes at protocol address 462, two bytes per board, and raises
 * FlagChanged for each output flag whose value changes. A parent (HasChilds true) exposes the
 * concatenation of its children's bytes and splits any assigned array into two-byte slices for
 * them. FromTELREVEXByteArray only assigns StatusWord. The setter then compares old and new bytes
 * flag by flag, stores the array, updates the children, raises PropertyChanged and finally the
 * flag events.
 */
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using hDispenserInterfaces;
using System.ComponentModel;

namespace syriRo.Protocol
{
    public class TELREVEXGetPhysicalOutputStatusResult : TELREVEXBaseRefreshableArea<TELREVEXGetPhysicalOutputStatusResult>, IHasGetFlagAndEvent, INotifyPropertyChanged
    {
        /// <summary>
        /// A leaf's own bytes; on a parent it keeps the last array assigned, while reads use the
        /// children.
        /// </summary>
        byte[] _StatusWord;
        
        /// <summary>
        /// Sized from SAETNOfBytes, so a new object reads as two zero bytes.
        /// </summary>
        public TELREVEXGetPhysicalOutputStatusResult()
        { 
            // Create the byte array. must have a fixed size
            _StatusWord = new byte[SAETNOfBytes]; 
        }

        public TELREVEXGetPhysicalOutputStatusResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// On a parent the getter allocates a fresh array per call: two children give four bytes,
        /// with child 1 at offsets 2 and 3. A null child is padded with two zero bytes to keep
        /// later offsets in place.
        /// </summary>
        public byte[] StatusWord
        {
            get
            {
                byte[] myReturn = null;
                if (HasChilds)
                {
                    List<byte> myBytes = new List<byte>();
                    foreach (TELREVEXGetPhysicalOutputStatusResult myChild in Childs)
                    {
                        if (myChild != null)
                        {
                            myBytes.AddRange(myChild.StatusWord);
                        }
                        else
                        {
                            myBytes.AddRange(new byte[SAETNOfBytes]);
                        }
                    }
                    myReturn = myBytes.ToArray();
                }
                else
                {
                    myReturn = _StatusWord;
                }
                return myReturn;
            }

            set
            {
                // Identical content leaves everything unchanged; SequenceEqual throws on a null
                // value, which FromTELREVEXByteArray catches and logs.
                if (!_StatusWord.SequenceEqual(value))
                {
                    // Changed flags are found against the old _StatusWord, so this loop must run
                    // before the array is replaced.
                    List<E_TELREVEXPhysicalOutputFlags> toRaiseEvent = new List<E_TELREVEXPhysicalOutputFlags>();
                    string[] myFlags = Enum.GetNames(typeof(E_TELREVEXPhysicalOutputFlags));
                    E_TELREVEXPhysicalOutputFlags myLocalFlag = E_TELREVEXPhysicalOutputFlags.OAgitationGr1;
                    foreach (string myItem in myFlags)
                    {
                        // The numeric value of each enum member is the flag index checked in both
                        // arrays.
                        myLocalFlag = (E_TELREVEXPhysicalOutputFlags)Enum.Parse(typeof(E_TELREVEXPhysicalOutputFlags), myItem);
                        if (ByteBitFlagConversion.GetFlag (value, (int)myLocalFlag) != ByteBitFlagConversion.GetFlag (_StatusWord, (int)myLocalFlag))
                        {
                            toRaiseEvent.Add(myLocalFlag);
                        }
                    }

                    _StatusWord = value;
                    if (HasChilds)
                    {
                        int myChildIndex = 0;
                        foreach (TELREVEXGetPhysicalOutputStatusResult myChild in Childs)
                        {
                            // Each child gets only its own slice, board k at offset 2*k.
                            if (myChild != null)
                            {
                                // Take stops at the end of the array, so a short input gives later
                                // children shorter or empty slices.
                                myChild.StatusWord = value.Skip(myChildIndex * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
                            }
                            // The index advances even for a null child, so the children after it
                            // keep their own offsets.
                            myChildIndex++;
                        }
                    }

                    // The property notification goes out before the flag events, and both go out
                    // only after the children hold their new slices.
                    OnPropertyChanged("StatusWord");

                    foreach (E_TELREVEXPhysicalOutputFlags myFlag in toRaiseEvent)
                    {
                        OnFlagChanged(myFlag);
                    }
                }
            }
        }

        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool myReturn = false;
            try
            {
                StatusWord = pByteArray;
                myReturn = true;
            }
            catch (Exception ex)
            {
                myReturn = false;
                // Exceptions are logged and turned into a false result.
                _Log.Error("Runtime error", ex);
            }
            return myReturn;
        }

        public bool GetFlag(int pFlag)
        {
            try
            {
                // Reads the StatusWord getter, so on a parent the flag index spans the
                // concatenated boards.
                return ByteBitFlagConversion.GetFlag(StatusWord, pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public bool GetFlag(E_TELREVEXPhysicalOutputFlags pFlag)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(StatusWord, (int)pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// A board index other than this object's BoardIndex is used as a position in Childs;
        /// out-of-range values throw, and the exception is logged and rethrown.
        /// </summary>
        public bool GetFlag(int pBoardIndex, E_TELREVEXPhysicalOutputFlags pFlag)
        {
            try
            {
                if (pBoardIndex == BoardIndex)
                {
                    return GetFlag(pFlag);
                }
                else
                {
                    return ((TELREVEXGetPhysicalOutputStatusResult)Childs[pBoardIndex]).GetFlag(pFlag);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        // Events
        public event EventHandler FlagChanged;
        /// <summary>
        /// Handlers receive a TELREVEXChangedFlagEventSender as the sender, holding the flag, board
        /// index, current value and full StatusWord; the EventArgs are empty.
        /// </summary>
        private void OnFlagChanged(E_TELREVEXPhysicalOutputFlags pChangedFlag)
        {
            if (FlagChanged != null)
            {
                TELREVEXChangedFlagEventSender mySender = new TELREVEXChangedFlagEventSender();
                mySender.Flag = pChangedFlag;
                mySender.BoardIndex = BoardIndex;
                mySender.Value = GetFlag(BoardIndex, pChangedFlag);
                mySender.ByteArray = StatusWord; 
                FlagChanged(mySender, EventArgs.Empty);
            }
        }

        // Protocol definitions
        public override int TELREVEXAddress
        {
            get 
            { 
                return 462; 
            }
        }

        public override int SAETNOfBytes
        {
            get 
            { 
                // Two bytes per board; the constructor's buffer size, the padding and the child
                // slicing all depend on it.
                return 2; 
            }
        }
    }
}
