/*
 * Holds the working-pumps bytes at protocol address 464, three bytes per board, and answers
 * per-pump queries by flag index. A parent (HasChilds true) reads as the concatenation of its
 * children's bytes and hands each child a three-byte slice when an array is assigned. No per-flag
 * event is raised here; a change raises notifications for PumpsWord and AreDispensing.
 */
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using hDispenserInterfaces;
using hCommunicationProtocol.TELREVEX;
using syriRo.Protocol;
using System.ComponentModel;

namespace syriRo.Protocol
{
    public class TELREVEXGetWorkingPumpsResult : TELREVEXBaseRefreshableArea<TELREVEXGetWorkingPumpsResult>, IHasGetFlag, INotifyPropertyChanged
    {
        /// <summary>
        /// A leaf's own bytes; on a parent it keeps the last array assigned, while reads use the
        /// children.
        /// </summary>
        byte[] _PumpsWord;

        /// <summary>
        /// Sized from SAETNOfBytes, so a new object reads as three zero bytes.
        /// </summary>
        public TELREVEXGetWorkingPumpsResult()
        {
            // Create the byte array. must have a fixed size
            _PumpsWord = new byte[SAETNOfBytes];
        }

        public TELREVEXGetWorkingPumpsResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        public byte[] PumpsWord
        {
            // On a parent, two children yield six bytes with child 1 at offsets 3 to 5; a null
            // child is padded with three zero bytes.
            get
            {
                byte[] myReturn = null;
                if (HasChilds)
                {
                    List<byte> myBytes = new List<byte>();
                    foreach (TELREVEXGetWorkingPumpsResult myChild in Childs)
                    {
                        if (myChild != null)
                        {
                            myBytes.AddRange(myChild.PumpsWord);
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
                    myReturn = _PumpsWord;
                }
                return myReturn;
            }

            set
            {
                // Only a change in content is applied; a null value throws inside SequenceEqual,
                // and FromTELREVEXByteArray catches and logs it.
                if (!_PumpsWord.SequenceEqual(value))
                {
                    _PumpsWord = value;
                    if (HasChilds)
                    {
                        // The offset grows by three per child (0, 3, 6, …), and Take gives a
                        // shorter or empty slice once the input runs out.
                        int myOffset = 0;
                        foreach (TELREVEXGetWorkingPumpsResult myChild in Childs)
                        {
                            myChild.PumpsWord = value.Skip(myOffset).Take(SAETNOfBytes).ToArray();
                            myOffset += SAETNOfBytes;
                        }
                    }

                    OnPropertyChanged("PumpsWord");
                    // Listeners bound to AreDispensing are told to re-read it whenever these bytes
                    // change.
                    OnPropertyChanged("AreDispensing");
                }
            }
        }

        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool myReturn = false;
            try
            {
                PumpsWord = pByteArray;
                myReturn = true;
            }
            catch (Exception ex)
            {
                myReturn = false;
                // Exceptions are logged and returned as false.
                _Log.Error("Runtime error", ex);
            }

            return myReturn;
        }

        public bool GetFlag(int pFlag)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(PumpsWord, pFlag);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        /// <summary>
        /// Performs the same lookup as GetFlag(int), using the pump index as the flag index; on a
        /// parent, higher indices reach into later boards' bytes.
        /// </summary>
        public bool GetPumpStatus(int pIndex)
        {
            try
            {
                return ByteBitFlagConversion.GetFlag(PumpsWord, pIndex);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        // Protocol definitions
        public override int TELREVEXAddress
        {
            get
            {
                return 464;
            }
        }

        public override int SAETNOfBytes
        {
            get
            {
                // Three bytes per board; the constructor's buffer size, the padding and the child
                // offsets all depend on it.
                return 3;
            }
        }
    }
}
