/*
 * Holds the alarm status bytes read from protocol address 467, ten bytes per board, and turns
 * changes in them into per-flag events and property notifications. A board object either keeps its
 * own bytes or, when HasChilds is true, acts as a parent. A parent's AlarmsWord is the
 * concatenation of its children's bytes, and an assigned array is split back into ten-byte slices
 * for the children. FromTELREVEXByteArray is the intake path: it first sets AlarmsChanged when the
 * incoming bytes differ, then assigns AlarmsWord, whose setter raises FlagChanged for each
 * differing flag. AlarmsChanged stays set until AlarmsManaged clears it on every leaf.
 */
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using hDispenserInterfaces;
using System.ComponentModel;

namespace syriRo.Protocol
{
    public class TELREVEXGetAlarmsStatusResult : TELREVEXBaseRefreshableArea<TELREVEXGetAlarmsStatusResult>, IHasGetFlagAndEvent, INotifyPropertyChanged
    {
        /// <summary>
        /// A leaf's own bytes; on a parent it keeps the last full array assigned, while reads go
        /// through the children.
        /// </summary>
        byte[] _AlarmsWord;
        /// <summary>
        /// Set by FromTELREVEXByteArray and cleared by AlarmsManaged; only leaf objects read or
        /// write it.
        /// </summary>
        bool _AlarmsChanged;

        /// <summary>
        /// Sizes the buffer from SAETNOfBytes, so a fresh object compares and reads as ten zero
        /// bytes.
        /// </summary>
        public TELREVEXGetAlarmsStatusResult()
        {
            // Create the byte array. must have a fixed size
            _AlarmsWord = new byte[SAETNOfBytes]; 
        }

        public TELREVEXGetAlarmsStatusResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// On a parent the getter builds a new array on each call, in Childs order: three children
        /// give 30 bytes, with child 1 at offsets 10 to 19. A null child contributes ten zero
        /// bytes, so later offsets do not shift.
        /// </summary>
        public byte[] AlarmsWord
        {
            get
            {
                byte[] myReturn = null;
                if (HasChilds)
                {
                    List<byte> myBytes = new List<byte>();
                    foreach (TELREVEXGetAlarmsStatusResult myChild in Childs)
                    {
                        if (myChild != null)
                        {
                            myBytes.AddRange(myChild.AlarmsWord);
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
                    myReturn = _AlarmsWord;
                }
                return myReturn;
            }

            set
            {
                // Assigning identical content raises nothing, because the new array is compared
                // with SequenceEqual against the stored one; a null value makes SequenceEqual
                // throw.
                if (!_AlarmsWord.SequenceEqual(value))
                {
                    // The differing flags must be gathered before _AlarmsWord is overwritten,
                    // because the comparison needs the old bytes.
                    List<E_TELREVEXAlarmFlags> toRaiseEvent = new List<E_TELREVEXAlarmFlags>();
                    string[] myFlags = Enum.GetNames(typeof(E_TELREVEXAlarmFlags));
                    E_TELREVEXAlarmFlags myLocalFlag = E_TELREVEXAlarmFlags.AnalogicInputAboveMaximumThreshold;
                    foreach (string myItem in myFlags)
                    {
                        // The numeric value of each enum member is the flag index looked up in
                        // both the new and the old array.
                        myLocalFlag = (E_TELREVEXAlarmFlags)Enum.Parse(typeof(E_TELREVEXAlarmFlags), myItem);
                        if (ByteBitFlagConversion.GetFlag(value, (int)myLocalFlag) != ByteBitFlagConversion.GetFlag(_AlarmsWord, (int)myLocalFlag))
                        {
                            toRaiseEvent.Add(myLocalFlag);
                        }
                    }

                    _AlarmsWord = value;
                    // Child i receives the bytes of value starting at i*10, ten at most; Take
                    // stops at the end of the array, so a short input leaves later children with
                    // shorter or empty slices.
                    if (HasChilds)
                    {
                        int myIndex = 0;
                        foreach (TELREVEXGetAlarmsStatusResult myChild in Childs)
                        {
                            myChild.AlarmsWord = value.Skip(myIndex * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
                            myIndex++;
                        }
                    }

                    // Events fire after the children are updated, so a handler that reads
                    // AlarmsWord or GetFlag sees the new state.
                    foreach (E_TELREVEXAlarmFlags myFlag in toRaiseEvent)
                    {
                        OnFlagChanged(myFlag);
                    }
                    OnPropertyChanged("AlarmsWord");
                }
            }
        }

        /// <summary>
        /// Alarm activ states were changed
        /// </summary>
        public bool AlarmsChanged
        {
            // A parent returns true as soon as any child returns true and never reads its own
            // field.
            get
            {
                bool myReturn = false;
                if (HasChilds)
                {
                    foreach (TELREVEXGetAlarmsStatusResult myChild in Childs)
                    {
                        if (myChild.AlarmsChanged)
                        {
                            myReturn = true;
                            break;
                        }
                    }
                }
                else
                {
                    myReturn = _AlarmsChanged;
                }
                return myReturn;
            }
            // A parent forwards the value to every child and raises no notification itself; a leaf
            // notifies only when its value actually changes.
            internal set
            {
                if (HasChilds)
                {
                    foreach (TELREVEXGetAlarmsStatusResult myChild in Childs)
                    {
                        myChild.AlarmsChanged = value;
                    }
                }
                else
                {
                    if (_AlarmsChanged != value)
                    {
                        _AlarmsChanged = value;
                        OnPropertyChanged("AlarmsChanged");
                    }
                }
            }
        }



        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool myReturn = false;
            try
            {
                // Check if the alarm bytes have been changed
                if (!AlarmsWord.SequenceEqual(pByteArray))
                {
                    // This is set before AlarmsWord is assigned, so FlagChanged handlers already
                    // read AlarmsChanged as true; this path only ever sets it and never clears it.
                    AlarmsChanged = true;
                }

                AlarmsWord = pByteArray;
                myReturn = true;
            }
            catch (Exception ex)
            {
                myReturn = false;
                // Any exception, including one from a null array, is logged and reported as false
                // instead of propagating.
                _Log.Error("Runtime error", ex);
            }
            return myReturn;
        }

        
        /// <summary>
        /// Reads through the AlarmsWord getter, so on a parent the index spans the concatenated
        /// boards.
        /// </summary>
        public bool GetFlag(int pFlag)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(AlarmsWord, pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public bool GetFlag(E_TELREVEXAlarmFlags pFlag)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(AlarmsWord, (int)pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Recurses through CastedChilds and returns true when any descendant leaf has the flag
        /// set; a parent's own stored bytes are not consulted.
        /// </summary>
        public bool GetAlmostOneFlag(E_TELREVEXAlarmFlags pFlag)
        {
            try
            {
                if (HasChilds)
                {
                    return (CastedChilds.FirstOrDefault(myItem => myItem.GetAlmostOneFlag(pFlag)) != null);
                }
                else
                {
                    return GetFlag(pFlag);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Any index other than this object's BoardIndex is used directly as a position in Childs,
        /// so board index and child position must match. An out-of-range index throws, and the
        /// exception is logged and rethrown.
        /// </summary>
        public bool GetFlag(int pBoardIndex, E_TELREVEXAlarmFlags pFlag)
        {
            try
            {
                if (pBoardIndex == BoardIndex)
                {
                    return GetFlag(pFlag);
                }
                else
                {
                    return ((TELREVEXGetAlarmsStatusResult)Childs[pBoardIndex]).GetFlag(pFlag);
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        /// <summary>
        /// The alarms that are now maintained by the application
        /// </summary>
        public void AlarmsManaged()
        {
            // Clears the flag on every leaf through the AlarmsChanged setter, marking the current
            // alarms as handled.
            AlarmsChanged = false;
        }

        // Events
        public event EventHandler FlagChanged;
        /// <summary>
        /// The event's sender is a TELREVEXChangedFlagEventSender carrying the flag, board index,
        /// current value and full byte array, while the EventArgs are empty, so handlers must cast
        /// the sender. Value goes through GetFlag(BoardIndex, …), which matches this board and
        /// reads its own AlarmsWord.
        /// </summary>
        private void OnFlagChanged(E_TELREVEXAlarmFlags pChangedFlag)
        {
            if (FlagChanged != null)
            {
                TELREVEXChangedFlagEventSender mySender = new TELREVEXChangedFlagEventSender();
                mySender.Flag = pChangedFlag;
                mySender.BoardIndex = BoardIndex;
                mySender.Value = GetFlag(BoardIndex, pChangedFlag);
                mySender.ByteArray = AlarmsWord; 
                FlagChanged(mySender, EventArgs.Empty);
            }
        }

        // Protocol definitions
        public override int TELREVEXAddress
        {
            get 
            { 
                return 467; 
            }
        }

        public override int SAETNOfBytes
        {
            get 
            { 
                // 0x0A, ten bytes per board; the constructor's buffer size and all slicing and
                // padding depend on this value.
                return 0x0A; 
            }
        }
    }
}
