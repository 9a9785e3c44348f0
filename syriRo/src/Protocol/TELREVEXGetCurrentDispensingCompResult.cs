/*
 * Tracks the CurrentDispensingComp value, decoded from the area at protocol address 477 with a
 * size of one byte, and records when that value last changed. A parent forwards every write to all
 * of its children and reads its value from a single child, reporting -1 when it has more than one.
 * FromTELREVEXByteArray decodes the area result into CurrentDispensingComp, whose setter raises
 * notifications and refreshes LastChanged.
 */
using hStorageManagementPCL;
using System;
using hDispenserInterfaces;
using hCommunicationProtocol.TELREVEX;

namespace syriRo.Protocol
{
    public class TELREVEXGetCurrentDispensingCompResult : TELREVEXBaseRefreshableArea<TELREVEXGetCurrentDispensingCompResult>
    {
        /// <summary>
        /// Parents store the value here too, because the setter writes it before forwarding; the
        /// getter ignores it when children exist.
        /// </summary>
        int _CurrentDispensingComp;

        /// <summary>
        /// The time when it was last updated
        /// </summary>
        DateTime _LastChanged = DateTime.Now;

        public TELREVEXGetCurrentDispensingCompResult()
        {   
        }

        public TELREVEXGetCurrentDispensingCompResult(hTELREVEXBoardCmdDrv pRefreshDrv)
            : this()
        {
            RefreshDrv = pRefreshDrv;
        }

        public int CurrentDispensingComp
        {
            // With exactly one child the value comes from that child; with two or more the getter
            // returns -1 instead of picking one.
            get
            {
                int myReturn = 0;
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                    {
                        myReturn = ((TELREVEXGetCurrentDispensingCompResult)Childs[0]).CurrentDispensingComp;
                    }
                    else
                    {
                        myReturn = -1;
                    }
                }
                else
                {
                    myReturn = _CurrentDispensingComp;
                }
                return myReturn;
            }

            set
            {
                // The change check uses this object's own field, so a parent forwards to its
                // children only when its own copy differs from the new value.
                if (_CurrentDispensingComp != value)
                {
                    _CurrentDispensingComp = value;
                    if (HasChilds)
                    {
                        foreach (TELREVEXGetCurrentDispensingCompResult myChild in Childs)
                        {
                            myChild.CurrentDispensingComp = value;
                        }
                    }

                    OnPropertyChanged("CurrentDispensingComp");
                    // LastChanged moves only on a real change, and its setter raises its own
                    // notification; until then it holds the construction time.
                    LastChanged = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// The time when it was last updated
        /// </summary>
        public DateTime LastChanged
        {
            get
            {
                return _LastChanged;
            }

            set
            {
                if (_LastChanged != value)
                {
                    _LastChanged = value;
                    OnPropertyChanged("LastChanged");
                }
            }
        }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myReturn = false;
            try
            {
                // The result is decoded through a TelrevexSTMWriteAreaArgs cast with 0 and
                // SAETNOfBytes. Any failure, including the cast, is swallowed and returns false
                // without logging.
                CurrentDispensingComp = ((TelrevexSTMWriteAreaArgs)pTELREVEXResult).GetIntFromSubByteArray(0, pTELREVEXResult.SAETNOfBytes);
                myReturn = true;
            }
            catch
            {
                myReturn = false;
            }
            return myReturn;
        }

        

        // Protocol definitions
        public override int TELREVEXAddress
        {
            get
            {
                return 477;
            }
        }

        public override int SAETNOfBytes
        {
            get
            {
                return 1;
            }
        }
    }
}
