/*
 * Holds the request and result types for reading and writing a device area over two routes: a
 * ModBus word side and an MPUSB byte side. A read result carries the route type and an optional
 * MPUSB result. The two result lists hold one entry per driver. Each list reduces to a single
 * outcome by scanning for the entry whose eResult has the highest numeric value; eResult and
 * NackErrorCode both take that entry's values. The argument classes carry both address sets plus
 * flags saying which set is filled. The write arguments keep the MPUSB address and byte count
 * inside a wrapped MPUSBWriteAreaArgs, so the order of assignment decides which values survive.
 */
using System;
using System.Collections.Generic;
using HERO_MPUSBDrv;
using VelvoVex;

namespace TelbeLia
{
    /// <summary>
    /// TelrevexResult is excluded from serialization and is null after deserialization.
    /// </summary>
    [Serializable()]
    public class TelrevexGardeniaReadAreaResult : ModBusReadAreaResult
    {
        #region ----------- PRIVATE VARIABLES -----------
        [NonSerialized()]
        private MPUSBReadAreaResult _TelrevexResult;
        /// <summary>
        /// This field is serialized with the object, unlike _TelrevexResult, so the route type
        /// survives a serialization round trip.
        /// </summary>
        private E_TelrevexGardeniaCommunicationType _CommunicationType = E_TelrevexGardeniaCommunicationType.TELREVEX_MPUSB;
        #endregion ----------- PRIVATE VARIABLES -----------

        #region ----------- CONSTRUCTORS -----------
        public TelrevexGardeniaReadAreaResult() : base() { }

        /// <summary>
        /// The parameterless constructor leaves the type as TELREVEX_MPUSB.
        /// </summary>
        public TelrevexGardeniaReadAreaResult(E_TelrevexGardeniaCommunicationType pCommunicationType)
        {
            // Only the route type is set here; the base result fields keep what the implicit
            // base() call gives them.
            _CommunicationType = pCommunicationType;
        }
        #endregion ----------- CONSTRUCTORS -----------

        #region ----------- PUBLIC PROPERTIES -----------
        /// <summary>
        /// No code here fills this property; it stays null until a caller assigns it, and again
        /// after deserialization.
        /// </summary>
        public MPUSBReadAreaResult TelrevexResult
        {
            get { return _TelrevexResult; }
            set { _TelrevexResult = value; }
        }

        public E_TelrevexGardeniaCommunicationType CommunicationType
        {
            get { return _CommunicationType; }
            set { _CommunicationType = value; }
        }
        #endregion ----------- PUBLIC PROPERTIES -----------
    }

    /// <summary>
    /// List of per-driver read results, in the same order as the drivers.
    /// </summary>
    public class TelrevexGardeniaReadAreaResultList : List<TelrevexGardeniaReadAreaResult>
    {
        #region ----------- CONSTRUCTORS -----------
        public TelrevexGardeniaReadAreaResultList() : base() { }

        public TelrevexGardeniaReadAreaResultList(int pCount)
        {
            // The bool from Init is not kept here, so Count is the only way to see how many
            // entries were created.
            Init(pCount);
        }
        #endregion ----------- CONSTRUCTORS -----------

        /// <summary>
        /// Returns false instead of throwing. A count of zero or less leaves the list empty.
        /// </summary>
        public bool Init(int pCount)
        {
            bool vWReturn = false;
            try
            {
                // Clearing first makes a repeated Init reset the list to exactly pCount fresh
                // entries instead of appending to it.
                this.Clear();
                for (int i = 0; i < pCount; i++)
                    this.Add(new TelrevexGardeniaReadAreaResult());
                vWReturn = true;
            }
            catch
            {
                vWReturn = false;
            }

            return vWReturn;
        }

        /// <summary>
        /// Ranks results by the numeric value of eResult, so a higher member counts as worse. The
        /// first of several equal values wins. If all are ExecutedOk the result is 0, and an empty
        /// list gives -1.
        /// </summary>
        public int NotOkIndex
        {
            get
            {
                // -1 survives only for an empty list or a failed scan, and eResult and
                // NackErrorCode treat both cases alike.
                int vWReturn = -1;

                try
                {
                    if (this.Count > 0)
                    {
                        // Starting at 0 makes a list whose entries are all ExecutedOk point at its
                        // first entry rather than report -1.
                        vWReturn = 0;
                        E_MessageResult vWResult = E_MessageResult.ExecutedOk;
                        // Each step moves the index only on a strictly higher value. Example with
                        // three entries [ExecutedOk, a, b], where b's number is above a's: at i=1
                        // the index becomes 1, and at i=2 it moves to 2.
                        for (int i = 0; i < this.Count; i++)
                            if ((int)this[i].eResult > (int)vWResult)
                            {
                                vWReturn = i;
                                vWResult = this[i].eResult;
                            }
                    }
                }
                catch
                {
                    // Any exception during the scan ends here; for example, a null entry makes
                    // this[i].eResult throw. The list is then reported as having no worst entry.
                    vWReturn = -1;
                }

                return vWReturn;
            }
        }

        /// <summary>
        /// ExecutedOk when the list is empty.
        /// </summary>
        public E_MessageResult eResult
        {
            get
            {
                try
                {
                    E_MessageResult vWReturn = E_MessageResult.ExecutedOk;

                    // A -1 from NotOkIndex, whether the list is empty or the scan failed, leaves
                    // the result at ExecutedOk.
                    int vWIndex = this.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = this[vWIndex].eResult;

                    return vWReturn;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 0 when the list is empty. Otherwise the code comes from the result chosen by NotOkIndex.
        /// </summary>
        public int NackErrorCode
        {
            get
            {
                try
                {
                    int vWReturn = 0;

                    // Uses the same index as eResult, so the code always belongs to the entry that
                    // eResult reports. Each read rescans the whole list.
                    int vWIndex = this.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = this[vWIndex].NackErrorCode;

                    return vWReturn;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }

    /// <summary>
    /// Write results per driver, combined the same way as the read results.
    /// </summary>
    public class SendMessageResultList : List<SendMessageResult>
    {
        #region ----------- CONSTRUCTORS -----------
        public SendMessageResultList() : base() { }

        public SendMessageResultList(int pCount)
        {
            Init(pCount);
        }
        #endregion ----------- CONSTRUCTORS -----------

        public bool Init(int pCount)
        {
            bool vWReturn = false;
            try
            {
                this.Clear();
                // Entries are created as TelrevexGardeniaReadAreaResult objects stored as
                // SendMessageResult, so both lists start from the same initial entry state.
                for (int i = 0; i < pCount; i++)
                    this.Add(new TelrevexGardeniaReadAreaResult());
                vWReturn = true;
            }
            catch
            {
                vWReturn = false;
            }

            return vWReturn;
        }

        /// <summary>
        /// Same scan as the read list: the earliest entry with the highest value wins, 0 when all
        /// are ExecutedOk, and -1 when the list is empty or an entry throws.
        /// </summary>
        public int NotOkIndex
        {
            get
            {
                int vWReturn = -1;

                try
                {
                    if (this.Count > 0)
                    {
                        vWReturn = 0;
                        E_MessageResult vWResult = E_MessageResult.ExecutedOk;
                        for (int i = 0; i < this.Count; i++)
                            if ((int)this[i].eResult > (int)vWResult)
                            {
                                vWReturn = i;
                                vWResult = this[i].eResult;
                            }
                    }
                }
                catch
                {
                    vWReturn = -1;
                }

                return vWReturn;
            }
        }

        public E_MessageResult eResult
        {
            get
            {
                try
                {
                    E_MessageResult vWReturn = E_MessageResult.ExecutedOk;

                    int vWIndex = this.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = this[vWIndex].eResult;

                    return vWReturn;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Mirrors eResult by taking the code from the NotOkIndex entry, and falls back to 0 when
        /// that index is -1.
        /// </summary>
        public int NackErrorCode
        {
            get
            {
                try
                {
                    int vWReturn = 0;

                    int vWIndex = this.NotOkIndex;
                    if (vWIndex >= 0)
                        vWReturn = this[vWIndex].NackErrorCode;

                    return vWReturn;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }

    /// <summary>
    /// The ModBus properties are aliases of the base StartingAddress and NOfWords, so setting
    /// either name changes both.
    /// </summary>
    public class TelrevexGardeniaReadAreaArgs : ModBusReadAreaArgs, IGetTelrevexGardeniaAddress
    {
        #region ----------- PRIVATE VARIABLES -----------
        /// <summary>
        /// The flags are plain stored values. Here they only steer which address pair the copy
        /// constructor takes over.
        /// </summary>
        private bool _GARDENIAAvailable;
        private bool _TELREVEXAvailable;

        /// <summary>
        /// Unlike the write arguments, the MPUSB address and byte count are kept in this object's
        /// own fields.
        /// </summary>
        private int _TELREVEXAddress;
        private int _SAETNOfBytes;
        #endregion ----------- PRIVATE VARIABLES -----------

        #region ----------- CONSTRUCTORS -----------
        public TelrevexGardeniaReadAreaArgs() : base() { }

        /// <summary>
        /// Only the side marked available is copied. The other side keeps its default values.
        /// </summary>
        public TelrevexGardeniaReadAreaArgs(IGetTelrevexGardeniaAddress pITelrevexGardeniaAddress)
            : base()
        {
            // The flags are copied before the address pairs because the two tests below depend on
            // them.
            _GARDENIAAvailable = pITelrevexGardeniaAddress.GARDENIAAvailable;
            _TELREVEXAvailable = pITelrevexGardeniaAddress.TELREVEXAvailable;
            if (_GARDENIAAvailable)
            {
                // These assignments go through the aliases, so they set the base NOfWords and
                // StartingAddress.
                ModBusNOfWords = pITelrevexGardeniaAddress.ModBusNOfWords;
                ModBusStartingAddress = pITelrevexGardeniaAddress.ModBusStartingAddress;
            }
            if (_TELREVEXAvailable)
            {
                TELREVEXAddress = pITelrevexGardeniaAddress.TELREVEXAddress;
                SAETNOfBytes = pITelrevexGardeniaAddress.SAETNOfBytes;
            }
        }
        #endregion ----------- CONSTRUCTORS -----------

        #region ----------- PUBLIC PROPERTIES -----------
        public bool GARDENIAAvailable
        {
            get { return _GARDENIAAvailable; }
            set { _GARDENIAAvailable = value; }
        }

        public bool TELREVEXAvailable
        {
            get { return _TELREVEXAvailable; }
            set { _TELREVEXAvailable = value; }
        }

        public int ModBusStartingAddress
        {
            get { return StartingAddress; }
            set { StartingAddress = value; }
        }

        public int ModBusNOfWords
        {
            get { return NOfWords; }
            set { NOfWords = value; }
        }

        /// <summary>
        /// This is an alias of the base AECVStartingAddress. The interface has no such member, so
        /// the copy constructor leaves it at the base default.
        /// </summary>
        public int ModBusAECVStartingAddress
        {
            get { return AECVStartingAddress; }
            set { AECVStartingAddress = value; }
        }

        public int TELREVEXAddress
        {
            get { return _TELREVEXAddress; }
            set { _TELREVEXAddress = value; }
        }

        public int SAETNOfBytes
        {
            get { return _SAETNOfBytes; }
            set { _SAETNOfBytes = value; }
        }
        #endregion ----------- PUBLIC PROPERTIES -----------
    }

    /// <summary>
    /// A write request that can carry a ModBus word list, an MPUSB byte payload, or both, with one
    /// flag per side. The MPUSB address and byte count have no fields of their own; they live in
    /// TelrevexArgs.
    /// </summary>
    public class TelrevexGardeniaWriteAreaArgs : ModBusWriteAreaArgs, IGetTelrevexGardeniaAddress
    {
        #region ----------- PRIVATE VARIABLES -----------
        private bool _GARDENIAAvailable;
        private bool _TELREVEXAvailable;
        /// <summary>
        /// This is created up front so the address and byte-count setters have an object to write
        /// into after the parameterless or ModBus-only constructor.
        /// </summary>
        private MPUSBWriteAreaArgs _TelrevexArgs = new MPUSBWriteAreaArgs();
        #endregion ----------- PRIVATE VARIABLES -----------

        #region ----------- CONSTRUCTORS -----------
        public TelrevexGardeniaWriteAreaArgs() : base() { }

        /// <summary>
        /// Only GARDENIAAvailable is set, so TELREVEXAvailable stays false.
        /// </summary>
        public TelrevexGardeniaWriteAreaArgs(IGetGARDENIAAddress pIAECAddress, MemoryWordList pWordList)
            : base()
        {
            try
            {
                this.GARDENIAAvailable = true;
                // The word count from pIAECAddress is not copied; ModBusNOfWords is always read
                // from pWordList instead.
                this.ModBusStartingAddress = pIAECAddress.ModBusStartingAddress;
                this.WordList = pWordList;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// TelrevexArgs must be assigned before the address. The address setters write into TelrevexArgs
        /// and would otherwise be lost when it is replaced.
        /// </summary>
        public TelrevexGardeniaWriteAreaArgs(IGetTELREVEXAddress pISAETAddress, MPUSBWriteAreaArgs pTelrevexArgs)
            : base()
        {
            try
            {
                this.TELREVEXAvailable = true;
                // The caller's object is stored by reference. The two lines below therefore write
                // the interface's address and byte count into the caller's MPUSBWriteAreaArgs, and
                // later changes through either reference affect both.
                this._TelrevexArgs = pTelrevexArgs;
                this.TELREVEXAddress = pISAETAddress.TELREVEXAddress;
                this.SAETNOfBytes = pISAETAddress.SAETNOfBytes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public TelrevexGardeniaWriteAreaArgs(MPUSBWriteAreaArgs pTelrevexArgs)
            : base()
        {
            try
            {
                this.TELREVEXAvailable = true;
                // The address and byte count are whatever pTelrevexArgs already holds, and
                // GARDENIAAvailable stays false.
                this._TelrevexArgs = pTelrevexArgs;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public TelrevexGardeniaWriteAreaArgs(ITelrevexGardeniaWriteableArea pITelrevexGardeniaAddress)
            : base()
        {
            try
            {
                // The flags are copied first because both branches below test this object's flags,
                // not the source's.
                this.TELREVEXAvailable = pITelrevexGardeniaAddress.TELREVEXAvailable;
                this.GARDENIAAvailable = pITelrevexGardeniaAddress.GARDENIAAvailable;
                // Each side is filled only if its flag is set, so a source with both flags set
                // fills both sides.
                if (this.TELREVEXAvailable)
                {
                    // The args returned by ToMPUSBWriteAreaArgs then have their address and byte
                    // count overwritten by the source's TELREVEXAddress and SAETNOfBytes, so those
                    // properties take precedence.
                    this._TelrevexArgs = pITelrevexGardeniaAddress.ToMPUSBWriteAreaArgs();
                    this.TELREVEXAddress = pITelrevexGardeniaAddress.TELREVEXAddress;
                    this.SAETNOfBytes = pITelrevexGardeniaAddress.SAETNOfBytes;
                }
                if (this.GARDENIAAvailable)
                {
                    this.ModBusStartingAddress = pITelrevexGardeniaAddress.ModBusStartingAddress;
                    // The source's ModBusNOfWords is not copied; the word count follows the
                    // returned list.
                    this.WordList = pITelrevexGardeniaAddress.ToGARDENIAMemoryWordList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion ----------- CONSTRUCTORS -----------

        #region ----------- PUBLIC PROPERTIES -----------
        public MPUSBWriteAreaArgs TelrevexArgs
        {
            get { return _TelrevexArgs; }
            set { _TelrevexArgs = value; }
        }

        /// <summary>
        /// Reads and writes the byte array held inside TelrevexArgs.
        /// </summary>
        public byte[] TelrevexByteArray
        {
            // If TelrevexArgs is set to null, this property and TELREVEXAddress and SAETNOfBytes
            // throw NullReferenceException.
            get { return _TelrevexArgs.ByteArray; }
            set { _TelrevexArgs.ByteArray = value; }
        }

        public bool GARDENIAAvailable
        {
            get { return _GARDENIAAvailable; }
            set { _GARDENIAAvailable = value; }
        }

        public bool TELREVEXAvailable
        {
            get { return _TELREVEXAvailable; }
            set { _TELREVEXAvailable = value; }
        }

        public int ModBusStartingAddress
        {
            get { return StartingAddress; }
            set { StartingAddress = value; }
        }

        /// <summary>
        /// Derived from the word list rather than stored, so it always matches the number of words
        /// that will be written.
        /// </summary>
        public int ModBusNOfWords { get { return WordList.Count; } }

        /// <summary>
        /// This is an alias of the base AECVStartingAddress. None of the constructors here set it.
        /// </summary>
        public int ModBusAECVStartingAddress
        {
            get { return AECVStartingAddress; }
            set { AECVStartingAddress = value; }
        }

        /// <summary>
        /// Stored inside TelrevexArgs, so assigning a new TelrevexArgs also replaces the address and byte
        /// count.
        /// </summary>
        public int TELREVEXAddress
        {
            get { return _TelrevexArgs.StartingAddress; }
            set { _TelrevexArgs.StartingAddress = value; }
        }

        public int SAETNOfBytes
        {
            // Like TELREVEXAddress, this is kept in TelrevexArgs as NOfBytes, so it reflects any
            // byte count already in an args object passed to a constructor.
            get { return _TelrevexArgs.NOfBytes; }
            set { _TelrevexArgs.NOfBytes = value; }
        }
        #endregion ----------- PUBLIC PROPERTIES -----------
    }
}
