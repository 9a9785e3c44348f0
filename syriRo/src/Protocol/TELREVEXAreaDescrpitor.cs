/*
 * Describes three fixed slices of a TELREVEX board's configuration area and maps each slice to
 * properties: a 6-byte IO control word at offset 0, a 5-byte IO active-level word at offset 6, and
 * a 32-byte automatic agitation block at offset 13. Each class reads its slice with
 * FromTELREVEXByteArray, fills an outgoing write with PopulateWriteAreaByteArray, and round-trips
 * through XML with FromXElement and ToXElement. An instance with Childs acts as a parent: its
 * getters combine or forward the children's values, and the board-index overloads send a call to
 * Childs[index] when the index is not the instance's own BoardIndex. Setters raise
 * OnPropertyChanged only when the stored value changes. All three areas report the
 * MixerConfigAndCalibration EEPROM section.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using hCommunicationProtocol.TELREVEX;
using velveVex;
using syriRo.Dispenser;
using hSharedStringsPCL;
using hStorageManagementPCL;
using ISAETCmdResult = syriRo.Protocol.ISAETCmdResult;
using hDispenserInterfaces;
using hUnitConverter;
using syriRo.Protocol;
#endregion

namespace syriRo.Protocol
{
    /// <summary>
    /// Holds the 6-byte IO control word, whose bits are read and written as inverted flags. With
    /// children, the word a caller sees is the concatenation of every child's word in Childs order.
    /// </summary>
    public class TELREVEXWriteIOControlWordArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        
        #region Private fields
        
        /// <summary>
        /// Own word of this instance, created by the constructor with SAETNOfBytes (6) zero bytes.
        /// The getter returns it only when there are no Childs. PopulateWriteAreaByteArray always
        /// sends this field.
        /// </summary>
        private byte[] _IOControlWord;

        /// <summary>
        /// Locking  mechanism to address concurrency problems
        /// </summary>
        private static object _LockObject = new object();

        #endregion

        #region Constructor
        
        /// <summary>
        /// ctor 
        /// </summary>
        public TELREVEXWriteIOControlWordArgs() : this(null) {}

        /// <summary>
        /// ctor 
        /// </summary>
        /// <param name="pRefreshDrv">refresh driver</param>
        public TELREVEXWriteIOControlWordArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            // SAETNOfBytes is a virtual property that returns the static NOfBytes, so this
            // allocation and the declared area length always agree.
            _IOControlWord = new byte[SAETNOfBytes];
            FileName = "IOConfiguration.xml";

            // The parameterless constructor passes null, so in that case RefreshDrv keeps whatever
            // the base class gives it.
            if (pRefreshDrv != null) RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Properties

        public byte[] IOControlWord
        {
            get
            {
                byte[] ReturnVal = null;
                // A parent builds a new array on every read: the children's words are appended in
                // Childs order. A null child adds SAETNOfBytes zero bytes so the later children
                // keep their offsets. For example, with three children the result has 18 bytes and
                // child 1 fills bytes 6 to 11. Without children the field itself is returned, not
                // a copy.
                if (HasChilds)
                {
                    List<byte> Bytes = new List<byte>();
                    foreach (ISAETCmdResult Result in Childs)
                    {
                        if (Result!=null)
                        {
                            Bytes.AddRange(((TELREVEXWriteIOControlWordArgs)Result).IOControlWord);
                        }
                        else
                        {
                            Bytes.AddRange(new byte[SAETNOfBytes]);
                        }
                    }
                    ReturnVal = Bytes.ToArray();
                }
                else
                {
                    ReturnVal = _IOControlWord;
                }
                return ReturnVal;
            }
            set
            {
                // The comparison is made against this instance's own field, not the concatenated
                // getter value. A null value makes SequenceEqual throw. The array is stored by
                // reference, and its length is not checked.
                if (!_IOControlWord.SequenceEqual(value))
                {
                    _IOControlWord = value;
                    // Forwarding happens only with exactly one child. With several children the
                    // new value is stored only in the parent's own field and no child is changed.
                    if (HasChilds && Childs.Count == 1) ((TELREVEXWriteIOControlWordArgs)Childs[0]).IOControlWord = value;
                    OnPropertyChanged("IOControlWord");
                }
            }
        }


        #endregion

        #region Serialization

        #region XML

        #region XML Content


        public override bool FromXElement(XElement pArgs)
        {
            bool ReturnVal = false;

            try
            {
                XElement MyXDoc = pArgs;
                // Accepts either the element named ClassName itself or a parent element that
                // contains it.
                if (!pArgs.Name.LocalName.Equals(ClassName)) MyXDoc = pArgs.Element(ClassName);

                // Each <byte> child goes through byte.Parse. A missing IOControlWord element, text
                // that is not a number, or a value outside 0 to 255 throws, and the catch below
                // turns that into false. The setter then applies its change check and its
                // single-child forwarding.
                IOControlWord = MyXDoc.Element("IOControlWord").Elements("byte").Select(Bytes => byte.Parse(Bytes.Value)).ToArray();
                ReturnVal = true;
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                ReturnVal = false;
            }
            return ReturnVal;
        }

        public override XElement ToXElement()
        {
            XElement ReturnXElement = null;

            try
            {
                // Serializes the getter value, so a parent writes the concatenated bytes of all
                // its children, one <byte> element each.
                ReturnXElement = new XElement(ClassName,
                                                new XElement("IOControlWord", IOControlWord.Select(y => new XElement("byte", y)))
                                                    
                                                );
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                ReturnXElement = null;
            }

            return ReturnXElement;
        }


        #endregion

        #endregion


        #region TELREVEX

        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool ReturnVal = false;

            try
            {
                // The incoming array is taken as is, without a length check, through the setter. A
                // null array throws inside SequenceEqual and the method returns false.
                IOControlWord = pByteArray;
              
                ReturnVal = true;
            }
            catch (Exception Exc)
            {
                ReturnVal = false;
                _Log.Error("Runtime error", Exc);
            }
            return ReturnVal;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Uses the field rather than the getter, so a parent sends only its own 6 bytes,
                // never the concatenation of its children.
                pArgs.ByteArray = _IOControlWord;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// gets a flag to write to the area
        /// </summary>
        /// <param name="pFlag">the flag to be set</param>      
        public bool GetFlag(E_SAETIOFlags pFlag)
        {
            try
            {
                //flag logic in the area is NOT condition: a 1 bit means active =false
                return !ByteBitFlagConversion.GetFlag(IOControlWord, (int)pFlag);
            }
            catch(Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                throw;
            }
        }

        /// <summary>
        /// Routes by board: when pBoardIndex differs from this instance's BoardIndex, it is used
        /// directly as a position in Childs. A position outside Childs throws, and the error is
        /// logged and rethrown. A matching index reads this instance's own word.
        /// </summary>
        public bool GetFlag(int pBoardIndex,E_SAETIOFlags pFlag)
        {
            bool ReturnVal = false;

            try
            {
                if (pBoardIndex != BoardIndex)
                {
                    ReturnVal = ((TELREVEXWriteIOControlWordArgs)Childs[pBoardIndex]).GetFlag(pFlag);
                }
                else
                {
                    ReturnVal = GetFlag(pFlag);
                }
            }
            catch(Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                throw;
            }

            return ReturnVal;
        }


        /// <summary>
        /// sets a flag to write to the probe's area; has to be concurrency safe
        /// </summary>
        /// <param name="pFlag">the flag to be set</param>        
        /// <param name="pValue">the value of the flag to be set</param>       
        public void SetFlag(E_SAETIOFlags pFlag, bool pValue)
        {
            try
            {
                // The lock is static, so flag updates on every instance of this class are
                // serialized against each other. The whole word is read through the getter, one
                // bit is changed with the inverted value, and the result is assigned back through
                // the setter. This lock is separate from the one used by the active-level class.
                lock (_LockObject)
                {
                    //flag logic in the area is NOT condition: a 1 bit means active =false
                    IOControlWord = ByteBitFlagConversion.SetFlag(IOControlWord, (int)pFlag, !pValue);
                }
               
            }
            catch
            {
                throw;
            }
        }

        public void SetFlag(int pBoardIndex, E_SAETIOFlags pFlag, bool pValue)
        {
            try
            {
                // Same routing rule as the board-index GetFlag: a foreign index selects
                // Childs[pBoardIndex]; this instance's own index updates its own word under the
                // lock.
                if (pBoardIndex != BoardIndex)
                {
                    ((TELREVEXWriteIOControlWordArgs)Childs[pBoardIndex]).SetFlag(pFlag,pValue);
                }
                else
                {
                    SetFlag(pFlag,pValue);
                }
            }
            catch(Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                throw;
            }
        }


        /// <summary>
        /// Offset in CAN-OPEN site's area bytes
        /// </summary>
        public override int TELREVEXAddress
        {
            // Together with the 6-byte length, this area spans bytes 0 to 5 of the board area.
            get { return 0; }
        }

        /// <summary>
        /// length of CAN-OPEN site's area bytes
        /// </summary>
        public override int SAETNOfBytes
        {
            // Returns the static NOfBytes so that code without an instance, and the constructor's
            // allocation, use the same length.
            get { return NOfBytes; }
        }


        /// <summary>
        /// length of CAN-OPEN site's area bytes
        /// </summary>
        public static int NOfBytes
        {
            get { return 6; }
        }

        #endregion
        #region IHasEepromSection Members

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            // All three descriptors return this same EEPROM section.
            get { return E_TelrevexSTMEEPromSections.MixerConfigAndCalibration; }
        }

        #endregion


        #endregion
    }

    /// <summary>
    /// Holds the 5-byte IO active-level word. It works like the control word, but flags are read
    /// and written without inversion.
    /// </summary>
    public class TELREVEXWriteIOActiveLevelConfigurationArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        #region Private fields

        /// <summary>
        /// Own word of this instance, created with SAETNOfBytes (5) zero bytes. It is returned by
        /// the getter only when there are no Childs.
        /// </summary>
        private  byte[] _IOActiveLevel;

        /// <summary>
        /// Locking  mechanism to address concurrency problems
        /// </summary>
        private static object _LockObject = new object();

        #endregion

        #region Constructor

        /// <summary>
        /// ctor 
        /// </summary>
        public TELREVEXWriteIOActiveLevelConfigurationArgs() : this(null) { }

        /// <summary>
        /// ctor 
        /// </summary>
        /// <param name="pRefreshDrv">refresh driver</param>
        public TELREVEXWriteIOActiveLevelConfigurationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            // Sized from SAETNOfBytes, which returns NOfBytes (5).
            _IOActiveLevel = new byte[SAETNOfBytes];
            FileName = "IOActiveLevel.xml";

            if (pRefreshDrv != null) RefreshDrv = pRefreshDrv;
        }

        #endregion

        #region Properties

        public byte[] IOActiveLevel
        {
            get
            {
                byte[] ReturnVal = null;
                // A parent returns a new array built from the children's words in Childs order. A
                // null child adds 5 zero bytes so later children keep their offsets. For example,
                // with two children the result has 10 bytes and child 1 fills bytes 5 to 9.
                if (HasChilds)
                {
                    List<byte> Bytes = new List<byte>();
                    foreach (ISAETCmdResult Result in Childs)
                    {
                        if (Result != null)
                        {
                            Bytes.AddRange(((TELREVEXWriteIOActiveLevelConfigurationArgs)Result).IOActiveLevel);
                        }
                        else
                        {
                            Bytes.AddRange(new byte[SAETNOfBytes]);
                        }
                    }
                    ReturnVal = Bytes.ToArray();
                }
                else
                {
                    ReturnVal = _IOActiveLevel;
                }
                return ReturnVal;
            }
            set
            {
                // The comparison is made against the own field. A null value throws in
                // SequenceEqual. The array is stored by reference, and only a parent with exactly
                // one child forwards it.
                if (!_IOActiveLevel.SequenceEqual(value))
                {
                    _IOActiveLevel = value;
                    if (HasChilds && Childs.Count == 1) ((TELREVEXWriteIOActiveLevelConfigurationArgs)Childs[0]).IOActiveLevel = value;

                    OnPropertyChanged("IOActiveLevel");
                }
            }
        }


        #endregion

        #region Serialization

        #region XML

        #region XML Content



        public override bool FromXElement(XElement pArgs)
        {
            bool ReturnVal = false;

            try
            {
                XElement MyXDoc = pArgs;
                // Accepts the ClassName element itself or a parent that contains it.
                if (!pArgs.Name.LocalName.Equals(ClassName)) MyXDoc = pArgs.Element(ClassName);

                // A missing IOActiveLevel element, or <byte> text that does not parse as a byte,
                // throws and gives false. The number of bytes is not checked against 5.
                IOActiveLevel = MyXDoc.Element("IOActiveLevel").Elements("byte").Select(Bytes => byte.Parse(Bytes.Value)).ToArray();
                ReturnVal = true;
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                ReturnVal = false;
            }
            return ReturnVal;
        }

        public override XElement ToXElement()
        {
            XElement ReturnXElement = null;

            try
            {
                // Uses the getter, so a parent serializes its children's concatenated words.
                ReturnXElement = new XElement(ClassName,
                                                new XElement("IOActiveLevel",IOActiveLevel.Select(y=>new XElement("byte",y)))

                                                );
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                ReturnXElement = null;
            }

            return ReturnXElement;
        }


        #endregion

        #endregion


        #region TELREVEX

        public override bool FromTELREVEXByteArray(byte[] pByteArray)
        {
            bool ReturnVal = false;

            try
            {
                // The array is taken without a length check. A null array throws in the setter and
                // the method returns false.
                IOActiveLevel = pByteArray;

                ReturnVal = true;
            }
            catch (Exception Exc)
            {
                ReturnVal = false;
                _Log.Error("Runtime error", Exc);
            }
            return ReturnVal;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Sends only this instance's own field, even when it has children.
                pArgs.ByteArray = _IOActiveLevel;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// gets a flag to write to the area
        /// </summary>
        /// <param name="pFlag">the flag to be set</param>      
        public bool GetFlag(E_TELREVEXPhysicalInputStatusFlags pFlag) 
        {
            try
            {
                // Unlike the control word, no negation is applied here: the flag value is the bit
                // exactly as ByteBitFlagConversion reports it from the getter's array.
                return ByteBitFlagConversion.GetFlag(IOActiveLevel, (int)pFlag);
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                throw;
            }
        }

        public bool GetFlag(int pBoardIndex,E_TELREVEXPhysicalInputStatusFlags pFlag)
        {
            bool ReturnVal = false;

            try
            {
                // A pBoardIndex other than BoardIndex is used as a position in Childs. A matching
                // index reads this instance's own word.
                if (pBoardIndex != BoardIndex)
                {
                    ReturnVal = ((TELREVEXWriteIOActiveLevelConfigurationArgs)Childs[pBoardIndex]).GetFlag(pFlag);
                }
                else
                {
                    ReturnVal = GetFlag(pFlag);
                }
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                throw;
            }

            return ReturnVal;
        }


        /// <summary>
        /// sets a flag to write to the probe's area; has to be concurrency safe
        /// </summary>
        /// <param name="pFlag">the flag to be set</param>        
        /// <param name="pValue">the value of the flag to be set</param>       
        public void SetFlag(E_TELREVEXPhysicalInputStatusFlags pFlag, bool pValue)
        {
            try
            {
                // Uses its own static lock, separate from the control word class's lock. The read,
                // the bit change and the assignment back all happen inside it, so two threads
                // updating different bits cannot overwrite each other's change.
                lock (_LockObject)
                {
                    IOActiveLevel = ByteBitFlagConversion.SetFlag(IOActiveLevel, (int)pFlag, pValue);
                }

            }
            catch
            {
                throw;
            }
        }
        
        public void SetFlag(int pBoardIndex, E_TELREVEXPhysicalInputStatusFlags pFlag,bool pValue)
        {
            try
            {
                // Same routing as the board-index GetFlag: a foreign index updates
                // Childs[pBoardIndex], the own index updates this instance under the lock.
                if (pBoardIndex != BoardIndex)
                {
                    ((TELREVEXWriteIOActiveLevelConfigurationArgs)Childs[pBoardIndex]).SetFlag(pFlag, pValue);
                }
                else
                {
                    SetFlag(pFlag, pValue);
                }
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                throw;
            }
        }


        /// <summary>
        /// Offset in CAN-OPEN site's area bytes
        /// </summary>
        public override int TELREVEXAddress
        {
            // Starts right after the control word's 6 bytes at offset 0, so with its 5-byte length
            // this area spans bytes 6 to 10.
            get { return 6; }
        }

        /// <summary>
        /// length of CAN-OPEN site's area bytes
        /// </summary>
        public override int SAETNOfBytes
        {
            get { return NOfBytes; }
        }


        /// <summary>
        /// length of CAN-OPEN site's area bytes
        /// </summary>
        public static int NOfBytes
        {
            get { return 5; }
        }

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.MixerConfigAndCalibration; }
        }
        #endregion


        #endregion
    }

    /// <summary>
    /// Holds the automatic agitation settings: a wait before the first time-on, three on/off groups
    /// and a wait between groups. These are packed as eight 4-byte integers in a 32-byte area.
    /// </summary>
    public class TELREVEXWriteAutomaticAgitationConfigurationArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        #region Private fields

        private int _WaitingTimeBeforeTimeOnMSec;
        private TELREVEXAgitationItemConfiguration[] _Groups;
        private int _WaitingTimeBetweenGroupsMsec;

        #endregion

        #region Constructor

        /// <summary>
        /// ctor 
        /// </summary>
        public TELREVEXWriteAutomaticAgitationConfigurationArgs()
            : this(null)
        {

        }

        /// <summary>
        /// ctor 
        /// </summary>
        /// <param name="pRefreshDrv">refresh driver</param>
        public TELREVEXWriteAutomaticAgitationConfigurationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {

            // Every instance starts with exactly three groups. Each group is subscribed to
            // Group_PropertyChanged so that an edit inside a group marks this area NotInSync.
            _Groups = new TELREVEXAgitationItemConfiguration[3];
            for (int i = 0; i < _Groups.Length; i++)
            {
                _Groups[i] = new TELREVEXAgitationItemConfiguration();
                _Groups[i].PropertyChanged += Group_PropertyChanged;
            }

            FileName = "AutomaticAgitation.xml";

            if (pRefreshDrv != null) RefreshDrv = pRefreshDrv;

        }

        void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Only changes to real settings mark the area as NotInSync; bookkeeping properties
                // are ignored so they do not trigger each other again. While Loading, this handler
                // leaves the status unchanged.
                if (!Status.Equals(E_SynchronizableItemStatus.Loading) &&
                    e.PropertyName != null &&
                    !e.PropertyName.Equals("") &&
                    !e.PropertyName.Equals("SaveNeeded") &&
                    !e.PropertyName.Equals("LatestItemStatusChangeDT") &&
                    !e.PropertyName.Equals("RefreshDrv") &&
                    !e.PropertyName.Equals("Status"))
                {
                    Status = E_SynchronizableItemStatus.NotInSync;
                }
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
            }
        }

        #endregion

        #region Properties


        /// <summary>
        /// A parent with exactly one child returns that child's value. A parent with several
        /// children returns -1 instead of choosing one child's value.
        /// </summary>
        public int WaitingTimeBeforeTimeOnMSec
        {
            get
            {
                int ReturnValue=0;
                if (HasChilds) 
                {
                    if (Childs.Count == 1)
                    {
                        ReturnValue = ((TELREVEXWriteAutomaticAgitationConfigurationArgs)Childs[0]).WaitingTimeBeforeTimeOnMSec;
                    }
                    else
                    {
                        ReturnValue=-1;
                    }
                }
                else
                {
                    ReturnValue = _WaitingTimeBeforeTimeOnMSec;
                }
                return ReturnValue;
            }
            set
            {
                // The change check uses the own field, not the getter. On a change the value is
                // pushed to every child, whatever the number of children.
                if (_WaitingTimeBeforeTimeOnMSec != value)
                {
                    _WaitingTimeBeforeTimeOnMSec = value;
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult result in Childs)
                        {
                            ((TELREVEXWriteAutomaticAgitationConfigurationArgs)result).WaitingTimeBeforeTimeOnMSec = value;
                        }
                    }
                    OnPropertyChanged("WaitingTimeBeforeTimeOnMSec");
                }
            }
        }

           
        public TELREVEXAgitationItemConfiguration[] Groups
        {
            get
            {
                TELREVEXAgitationItemConfiguration[] ReturnValue=null;
                // A parent returns a new array made of each child's group objects in Childs order.
                // The objects themselves are shared with the children, so editing an entry edits
                // that child's group.
                if (HasChilds)
                {
                    List<TELREVEXAgitationItemConfiguration> Bytes = new List<TELREVEXAgitationItemConfiguration>();
                    foreach (ISAETCmdResult Result in Childs)
                    {
                        if (Result != null)
                        {
                            Bytes.AddRange(((TELREVEXWriteAutomaticAgitationConfigurationArgs)Result).Groups);
                        }
                        else
                        {
                            Bytes.AddRange(new TELREVEXAgitationItemConfiguration[SAETNOfBytes]);
                        }
                    }
                    ReturnValue = Bytes.ToArray();
                }
                else
                {
                    ReturnValue = _Groups;
                }
                return ReturnValue;
            }
            set
            {
                // The check compares array references, not contents. The same array instance is
                // given to every child, so after this the parent and all children share one set of
                // group objects. Groups in the assigned array are not subscribed to
                // Group_PropertyChanged here.
                if (_Groups != value)
                {
                    _Groups = value;
                    if (HasChilds)
                    {                        
                        foreach (ISAETCmdResult result in Childs)
                        {
                            ((TELREVEXWriteAutomaticAgitationConfigurationArgs)result).Groups = value;
                        }
                    }

                    OnPropertyChanged("Groups");
                }
            }
        }

        public int WaitingTimeBetweenGroupsMsec
        {
            get
            {
                int ReturnValue = 0;
                if (HasChilds)
                {
                    // Unlike WaitingTimeBeforeTimeOnMSec, a parent takes the first child's value
                    // whatever the number of children. A parent whose Childs is empty returns 0.
                    if (Childs.Count >= 1)
                    {
                        ReturnValue = ((TELREVEXWriteAutomaticAgitationConfigurationArgs)Childs[0]).WaitingTimeBetweenGroupsMsec;
                    }
                }
                else
                {
                    ReturnValue = _WaitingTimeBetweenGroupsMsec;
                }
                return ReturnValue;
            }
            set
            {
                if (_WaitingTimeBetweenGroupsMsec != value)
                {
                    _WaitingTimeBetweenGroupsMsec = value;
                    if (HasChilds)
                    {
                        foreach (ISAETCmdResult result in Childs)
                        {
                            ((TELREVEXWriteAutomaticAgitationConfigurationArgs)result).WaitingTimeBetweenGroupsMsec = value;
                        }
                    }
                    OnPropertyChanged("WaitingTimeBetweenGroupsMsec");
                }
            }
        }

        #endregion

        #region Serialization

        #region XML

        #region XML Content




        public override bool FromXElement(XElement pArgs)
        {
            bool ReturnVal = false;

            try
            {
                XElement MyXDoc = pArgs;
                // Accepts the ClassName element itself or a parent that contains it.
                if (!pArgs.Name.LocalName.Equals(ClassName)) MyXDoc = pArgs.Element(ClassName);
                // The XML element name differs from the property name and must match the name
                // written by ToXElement. A missing element makes the explicit int conversion
                // throw, and the method returns false.
                WaitingTimeBeforeTimeOnMSec = (int)MyXDoc.Element("AgitationCustomWaitingTimeBeforeTimeOnMSec");
                WaitingTimeBetweenGroupsMsec = (int)MyXDoc.Element("WaitingTimeBetweenGroupsMsec");
                // Group elements are matched to Groups by position. Fewer elements leave the
                // remaining groups unchanged. More elements than Groups has throw, and the method
                // returns false.
                IEnumerable<XElement> BytesC = from Bytes in MyXDoc.Elements("Groups").Elements("TELREVEXAgitationConfiguration") select Bytes;
                int i = 0;
                // Set to true before the loop, so one failing group makes the result false while
                // the remaining groups are still read.
                ReturnVal = true;
                foreach (XElement config in BytesC)
                {
                    if (!Groups[i].FromXElement(config))
                    {
                        ReturnVal = false;
                    }
                    i++;
                }
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                ReturnVal = false;
            }
            return ReturnVal;
        }

        public override XElement ToXElement()
        {
            XElement ReturnXElement = null;

            try
            {
                // The wait before time-on is written from the field, while the wait between groups
                // and the groups are written through their getters. For a parent, the groups
                // therefore come from all children.
                ReturnXElement = new XElement(ClassName, new XElement("AgitationCustomWaitingTimeBeforeTimeOnMSec", _WaitingTimeBeforeTimeOnMSec),
                                                        new XElement("WaitingTimeBetweenGroupsMsec", WaitingTimeBetweenGroupsMsec),
                                                        new XElement("Groups",Groups.Select( myVT=>myVT.ToXElement() ))                                                                                                                             
                                                );
            }
            catch (Exception Exc)
            {
                _Log.Error("Runtime error", Exc);
                ReturnXElement = null;
            }

            return ReturnXElement;
        }

        /// <summary>
        /// The base class creates the child. The child then gets three new groups wired to this
        /// parent's handler, so an edit to a child's group sets this parent's Status to NotInSync.
        /// </summary>
        public override ISAETCmdResult GetNewInstance(int pBoardIndex)
        {
            ISAETCmdResult ChildInstance = base.GetNewInstance(pBoardIndex);

            TELREVEXWriteAutomaticAgitationConfigurationArgs MyChild = ChildInstance as TELREVEXWriteAutomaticAgitationConfigurationArgs;

            MyChild.Groups = new TELREVEXAgitationItemConfiguration[3];
            for (int i = 0; i < MyChild.Groups.Length; i++)
            {
                MyChild.Groups[i] = new TELREVEXAgitationItemConfiguration();
                MyChild.Groups[i].PropertyChanged += Group_PropertyChanged;
            }

            return ChildInstance;
        }

        #endregion

        #endregion


        #region TELREVEX

        /// <summary>
        /// Layout of the 32-byte area: bytes 0 to 3 hold the wait before time-on. Then come three
        /// groups of 8 bytes, each with time-on followed by time-off: group 0 at bytes 4 and 8,
        /// group 1 at 12 and 16, group 2 at 20 and 24. Bytes 28 to 31 hold the wait between groups.
        /// For example, group 2's time-off starts at 4 + 2*8 + 4 = 24.
        /// </summary>
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool ReturnVal = false;

            try
            {
                WaitingTimeBeforeTimeOnMSec = pTELREVEXResult.GetIntFromSubByteArray(0, 4);
                for (int i = 0; i < 3; i++)
                {
                    // Writes directly into this instance's own group objects in _Groups, not the
                    // children's, and through no setter. The handler still fires if the group
                    // raises PropertyChanged.
                    _Groups[i].TimeOnMsec = pTELREVEXResult.GetIntFromSubByteArray(4 + i * 8, 4);
                    _Groups[i].TimeOffMsec = pTELREVEXResult.GetIntFromSubByteArray(4 + i * 8 + 4, 4);
                }
                WaitingTimeBetweenGroupsMsec = pTELREVEXResult.GetIntFromSubByteArray(28, 4);
                ReturnVal = true;
            }
            catch
            {
                // Any exception gives false without being logged, and values read before the
                // failure stay applied.
                ReturnVal = false;
            }
            return ReturnVal;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Written through the getter, so a parent with several children sends -1 here.
                pArgs.SetIntInSubByteArray(WaitingTimeBeforeTimeOnMSec, 0, 4);
                for (int i = 0; i < 3; i++)
                {
                    // Must use the same offsets as FromTELREVEXByteArray so a write followed by a read
                    // returns the same values.
                    pArgs.SetIntInSubByteArray(_Groups[i].TimeOnMsec, 4 + i*8, 4);
                    pArgs.SetIntInSubByteArray(_Groups[i].TimeOffMsec, 4 + i*8+4, 4);
                }
                // Offset 28 follows the last group's time-off at bytes 24 to 27 and completes the
                // 32 bytes.
                pArgs.SetIntInSubByteArray(WaitingTimeBetweenGroupsMsec, 28, 4);
            }
            catch
            {
                throw;
            }
        }

        public override int TELREVEXAddress
        {
            // With its 32-byte length, this area spans bytes 13 to 44 of the board area.
            get { return 13; }
        }

        public override int SAETNOfBytes
        {
            // Must stay at 32 to cover the eight 4-byte integers used by the read and write
            // offsets.
            get { return 32; }
        }

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.MixerConfigAndCalibration; }
        }
        #endregion

        #endregion
    }


}
