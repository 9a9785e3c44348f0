using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Write arguments definition for features control word TELREVEX STM area
    /// </summary>
    public class TELREVEXWriteFeaturesControlWordArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Create an instance of TELREVEXWriteFeaturesControlWordArgs
        /// </summary>
        public TELREVEXWriteFeaturesControlWordArgs()
            : this(null)
        { }

        /// <summary>
        /// Flag bytes for this board; the constructor sizes the array to SAETNOfBytes, all zero, so
        /// every flag starts false.
        /// </summary>
        byte[] _FeaturesControlWord;

        /// <summary>
        /// Create an instance of TELREVEXWriteFeaturesControlWordArgs
        /// </summary>
        /// <param name="pRefreshDrv"><see cref="hTELREVEXBoardCmdDrv"/> used to refresh this data</param>
        public TELREVEXWriteFeaturesControlWordArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            :base()
        {
            // Must be allocated before any set, because the setter calls SequenceEqual on the
            // current array.
            _FeaturesControlWord = new byte[SAETNOfBytes];
            FileName = "FeaturesConfiguration.xml";
            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        
        /// <summary>
        /// FeaturesControlWord
        /// </summary>
        public Byte[] FeaturesControlWord
        {
            get
            {
                Byte[]
                    lReturn = null;
                // With children, the arrays of all boards are joined in child order; e.g. 3
                // children of 2 bytes each give 6 bytes, and a null child adds 2 zero bytes.
                if (HasChilds)
                {
                    List<Byte>
                        lList = new List<byte>();
                    foreach (ISAETCmdResult lItem in Childs)
                    {
                        if (lItem != null)
                            lList.AddRange(((TELREVEXWriteFeaturesControlWordArgs)lItem).FeaturesControlWord);
                        else
                            lList.AddRange(new Byte[SAETNOfBytes]);
                    }
                    lReturn = lList.ToArray();
                }
                else
                    lReturn = _FeaturesControlWord;
                return lReturn;
            }
            set
            {
                // A value equal byte for byte is ignored; a null value makes SequenceEqual throw.
                if(!_FeaturesControlWord.SequenceEqual(value))
                {
                    // Stores the caller's array itself, so later changes to that array change this
                    // object too.
                    _FeaturesControlWord = value;
                    // Unlike the single-value areas, the value is pushed to a child only when
                    // there is exactly one child, because the joined array of several boards
                    // cannot be given to one board.
                    if (HasChilds && Childs.Count == 1)
                        ((TELREVEXWriteFeaturesControlWordArgs)Childs[0]).FeaturesControlWord = value;
                    OnPropertyChanged("FeaturesControlWord");
                }
            }
        }

        /// <summary>
        /// Populate this object from <see cref="XElement"/>
        /// </summary>
        /// <param name="pArgs"><see cref="XElement"/> from which to load object</param>
        /// <returns>True if success, false if some erro encountered</returns>
        public override bool FromXElement(XElement pArgs)
        {
            Boolean
                lReturn = false;
            try
            {
                XElement lArgs = pArgs;
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    lArgs = pArgs.Element(ClassName);
                // Each byte is stored as its own "byte" element holding a decimal 0 to 255; a
                // value outside that range or non-numeric makes the parse throw and the method
                // returns false.
                // With several children each board gets its own slice of the stored bytes.
                Byte[] lNew =
                    lArgs.Element("FeaturesControlWord").Elements("byte").Select(Bytes => Byte.Parse(Bytes.Value)).ToArray();
                if (HasChilds && Childs.Count > 1)
                    for (int i = 0; i < Childs.Count; i++)
                        if (Childs[i] != null)
                            ((TELREVEXWriteFeaturesControlWordArgs)Childs[i]).FeaturesControlWord = lNew.Skip(i * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
                FeaturesControlWord = lNew;
                lReturn = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                lReturn = false;
            }
            return lReturn;
        }

        /// <summary>
        /// Convert this object to <see cref="XElement"/>
        /// </summary>
        /// <returns><see cref="XElement"/> representation of this object</returns>
        public override XElement ToXElement()
        {
            XElement
                lReturn = null;
            try
            {
                // Uses the property, so with children the output holds the joined bytes of all
                // boards.
                lReturn = new XElement(ClassName,
                    new XElement("FeaturesControlWord", 
                        FeaturesControlWord.Select(y =>
                                            new XElement("byte", y)
                        )
                    )
                );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                lReturn = null;
            }
            return lReturn;
        }

        /// <summary>
        /// Populate this object from byte array received trough serial protocol
        /// </summary>
        /// <param name="pByteArray">Byte array to populate from</param>
        /// <returns>True if populated successfully, false on error</returns> 
        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            Boolean
                lReturn = false;
            try
            {
                // The received array is taken as is with no length check against SAETNOfBytes.
                FeaturesControlWord = pByteArray;
                lReturn = true;
            }
            catch (Exception e)
            {
                lReturn = false;
                _Log.Error("Runtime error", e);
            }
            return lReturn;
        }

        /// <summary>
        /// Populates <see cref="TelrevexSTMWriteAreaArgs"/> byte array from this object 
        /// </summary>
        /// <param name="pArgs">Instance of <see cref="TelrevexSTMWriteAreaArgs"/> to populate</param>
        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Hands over the local array itself and not a copy.
                pArgs.ByteArray = _FeaturesControlWord;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a feature bit
        /// </summary>
        /// <param name="pFlag">Desired flag</param>
        /// <returns>Value of this flag</returns>
        public Boolean GetFlag(E_TELREVEXFeaturesFlags pFlag)
        {
            try
            {
                // The enum value is used as the bit index into the byte array; with children it
                // indexes the joined array.
                return ByteBitFlagConversion.GetFlag(FeaturesControlWord, (int)pFlag);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        /// <summary>
        /// Gets a flag of the desired board
        /// </summary>
        /// <param name="pBoardIndex"></param>
        /// <param name="pFlag"></param>
        /// <returns></returns>
        public Boolean GetFlag(int pBoardIndex, E_TELREVEXFeaturesFlags pFlag)
        {
            try
            {
                // Index equal to this object's own BoardIndex reads its own flags; any other index
                // is used directly as a position in Childs and throws if it is out of range.
                if (pBoardIndex == BoardIndex)
                    return GetFlag(pFlag);
                else
                    return ((TELREVEXWriteFeaturesControlWordArgs)Childs[pBoardIndex]).GetFlag(pFlag);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        /// <summary>
        /// Static, so one lock serializes flag changes across all instances and boards; the
        /// read-modify-write in SetFlag would otherwise lose concurrent changes.
        /// </summary>
        static private object _LockObject = new object();

        /// <summary>
        /// Sets a feature bit
        /// </summary>
        /// <param name="pFlag">Desired flag to change</param>
        /// <param name="pValue">Desired value of flag</param>
        public void SetFlag(E_TELREVEXFeaturesFlags pFlag, Boolean pValue)
        {
            try
            {
                // Reads the property, changes one bit and writes it back; with several children
                // each board also receives its own slice of the joined array.
                lock (_LockObject)
                {
                    Byte[] lNew = ByteBitFlagConversion.SetFlag(FeaturesControlWord, (int)pFlag, pValue);
                    if (HasChilds && Childs.Count > 1)
                        for (int i = 0; i < Childs.Count; i++)
                            if (Childs[i] != null)
                                ((TELREVEXWriteFeaturesControlWordArgs)Childs[i]).FeaturesControlWord = lNew.Skip(i * SAETNOfBytes).Take(SAETNOfBytes).ToArray();
                    FeaturesControlWord = lNew;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets a flag of the desired board
        /// </summary>
        /// <param name="pBoardIndex"></param>
        /// <param name="pFlag"></param>
        /// <param name="pValue"></param>
        public void SetFlag(int pBoardIndex, E_TELREVEXFeaturesFlags pFlag, Boolean pValue)
        {
            try
            {
                // Same indexing rule as GetFlag: this board first, otherwise the child at that
                // position.
                if (pBoardIndex == BoardIndex)
                    SetFlag(pFlag, pValue);
                else
                    ((TELREVEXWriteFeaturesControlWordArgs)Childs[pBoardIndex]).SetFlag(pFlag, pValue);
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                throw;
            }
        }

        /// <summary>
        /// Gets TELREVEX (read) address of this class
        /// </summary>
        override public int TELREVEXAddress
        {
            get
            {
                // Read address of this area, right after 209.
                return 211;
            }
        }

        /// <summary>
        /// Get number of bytes in parameter area
        /// </summary>
        override public int SAETNOfBytes
        {
            get { return NOfBytes; }
        }

        /// <summary>
        /// Get number of bytes in parameter area (for static use)
        /// </summary>
        static public int NOfBytes
        {
            // Static copy of the size so that code without an instance can size buffers for this
            // area.
            get { return 2; }
        }

        /// <summary>
        /// Gets the memory section which stores this area on the STM card EEProm (if stored)
        /// </summary>
        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.General_TELREVEX_STM_Configurations; }
        }
    }
}
