/*
 * Maps board configuration areas for agitation timing, external outputs and the association of
 * external outputs with pumps to and from both XML and the TELREVEX byte protocol. Each class has
 * a fixed address and byte count, a default XML file name, and typed properties that decode from a
 * read result and encode into a write buffer at fixed offsets. Each class also works as an
 * aggregate over its Childs. Most property setters push a new value to every child. Scalar getters
 * return the single child's value, or -1 when there are several children. Read and XML-load
 * methods assign through the properties, so they update children and raise PropertyChanged, while
 * the encoders write this instance's own backing fields.
 */
using hCommunicationProtocol.TELREVEX;
using syriRo.Dispenser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Protocol
{
	#region TELREVEX Irrorazione

    /// <summary>
    /// Standard agitation area: five 4-byte timing values, a wait before the on phase and then
    /// on/off times for two groups. It uses StdAgitation.xml, address 13 and 20 bytes.
    /// </summary>
    public class TELREVEXWriteStdAgitationConfigurationArgs : TELREVEXBaseRefreshableWriteableSerializableArea
    {
        /// <summary>
        /// These backing fields are what PopulateWriteAreaByteArray encodes, even when the property
        /// getters would report a child's value or -1 instead.
        /// </summary>
        private int _WaitingTimeBeforeTimeOnMSec;
        private int _TimeOnMsecGr1;
        private int _TimeOffMsecGr1;
        private int _TimeOnMsecGr2;
        private int _TimeOffMsecGr2;

        /// <summary>
        /// Chains to the driver constructor with null, so no refresh driver is assigned.
        /// </summary>
        public TELREVEXWriteStdAgitationConfigurationArgs()
            : this(null)
        {
        }

        public TELREVEXWriteStdAgitationConfigurationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "StdAgitation.xml";

            // RefreshDrv is set only when a driver is supplied, so a null argument leaves the base
            // class value untouched.
            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        /// <summary>
        /// index: 0
        /// max val: 4
        /// </summary>
        public int WaitingTimeBeforeTimeOnMSec
        {
            get
            {
                int myRet = 0;

                // With children, the value is meaningful only when there is exactly one child. Two
                // or more children give -1 as a "mixed" marker, whatever their values. Without
                // children, the local field is returned.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteStdAgitationConfigurationArgs)Childs[0]).WaitingTimeBeforeTimeOnMSec;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _WaitingTimeBeforeTimeOnMSec;

                return myRet;
            }

            set
            {
                // The comparison is against this instance's own field, not against the getter.
                // Assigning a value equal to the field therefore neither propagates to children
                // nor raises PropertyChanged, even if the children hold other values.
                if (_WaitingTimeBeforeTimeOnMSec != value)
                {
                    _WaitingTimeBeforeTimeOnMSec = value;

                    if (HasChilds)
                    {
                        // Every child gets the same value, and each child in turn pushes it to its
                        // own children.
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteStdAgitationConfigurationArgs)myVT).WaitingTimeBeforeTimeOnMSec = value;
                        }
                    }

                    OnPropertyChanged("WaitingTimeBeforeTimeOnMSec");
                }
            }
        }

        /// <summary>
        /// index: 4
        /// max val: 4
        /// </summary>
        public int TimeOnMsecGr1
        {
            get
            {
                int myRet = 0;

                // Same aggregate rule as WaitingTimeBeforeTimeOnMSec: one child gives that child's
                // value, and several children give -1.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteStdAgitationConfigurationArgs)Childs[0]).TimeOnMsecGr1;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeOnMsecGr1;

                return myRet;
            }

            set
            {
                // Propagates to all children and notifies only when the local field actually
                // changes.
                if (_TimeOnMsecGr1 != value)
                {
                    _TimeOnMsecGr1 = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteStdAgitationConfigurationArgs)myVT).TimeOnMsecGr1 = value;
                        }
                    }

                    OnPropertyChanged("TimeOnMsecGr1");
                }
            }
        }

        /// <summary>
        /// index: 8
        /// max val: 4
        /// </summary>
        public int TimeOffMsecGr1
        {
            get
            {
                int myRet = 0;

                // With more than one child this reports -1. ToXElement would then serialize -1 for
                // this field.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteStdAgitationConfigurationArgs)Childs[0]).TimeOffMsecGr1;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeOffMsecGr1;

                return myRet;
            }

            set
            {
                // An unchanged local value stops both the propagation to children and the
                // notification.
                if (_TimeOffMsecGr1 != value)
                {
                    _TimeOffMsecGr1 = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteStdAgitationConfigurationArgs)myVT).TimeOffMsecGr1 = value;
                        }
                    }

                    OnPropertyChanged("TimeOffMsecGr1");
                }
            }
        }

        /// <summary>
        /// index: 12
        /// max val: 4
        /// </summary>
        public int TimeOnMsecGr2
        {
            get
            {
                int myRet = 0;

                // For a single child the getter recurses into that child, which may in turn be an
                // aggregate.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteStdAgitationConfigurationArgs)Childs[0]).TimeOnMsecGr2;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeOnMsecGr2;

                return myRet;
            }

            set
            {
                // Setting this value on a parent overwrites it on every child.
                if (_TimeOnMsecGr2 != value)
                {
                    _TimeOnMsecGr2 = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteStdAgitationConfigurationArgs)myVT).TimeOnMsecGr2 = value;
                        }
                    }

                    OnPropertyChanged("TimeOnMsecGr2");
                }
            }
        }
        
        /// <summary>
        /// index: 16
        /// max val: 4
        /// </summary>
        public int TimeOffMsecGr2
        {
            get
            {
                int myRet = 0;

                // The same one-child-or--1 rule as the other timing properties applies here.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteStdAgitationConfigurationArgs)Childs[0]).TimeOffMsecGr2;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeOffMsecGr2;

                return myRet;
            }

            set
            {
                // Notification is raised after the children are updated, so listeners see the
                // children already changed.
                if (_TimeOffMsecGr2 != value)
                {
                    _TimeOffMsecGr2 = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteStdAgitationConfigurationArgs)myVT).TimeOffMsecGr2 = value;
                        }
                    }

                    OnPropertyChanged("TimeOffMsecGr2");
                }
            }
        }

        #region XML Methods
        /// <summary>
        /// Loads the five values from XML. The argument may be this class's element itself, or a
        /// parent that contains it. A missing element makes the int cast throw, and the error is
        /// logged and reported as false. Any properties assigned before the failure keep their new
        /// values.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myRet = false;

            try
            {
                XElement myRootNode = pArgs;

                // When the element name is not ClassName, the first child element with that name
                // is used. If there is none, myRootNode is null and the next line throws into the
                // catch.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    myRootNode = pArgs.Element(ClassName);

                // The XML tag differs from the property name. ToXElement writes the same tag, so
                // files written by this class load back correctly.
                WaitingTimeBeforeTimeOnMSec = (int)myRootNode.Element(XName.Get("AgitationCustomWaitingTimeBeforeTimeOnMSec"));

                TimeOnMsecGr1 = (int)myRootNode.Element(XName.Get("TimeOnMsecGr1"));
                TimeOffMsecGr1 = (int)myRootNode.Element(XName.Get("TimeOffMsecGr1"));

                TimeOnMsecGr2 = (int)myRootNode.Element(XName.Get("TimeOnMsecGr2"));
                TimeOffMsecGr2 = (int)myRootNode.Element(XName.Get("TimeOffMsecGr2"));

                myRet = true;
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }

            return myRet;
        }

        /// <summary>
        /// Serializes through the property getters. With several children, each value is written as
        /// -1. Any exception is logged and null is returned.
        /// </summary>
        public override XElement ToXElement()
        {
            XElement myRet = null;

            try
            {
                myRet = new XElement(ClassName,
                                    new XElement("AgitationCustomWaitingTimeBeforeTimeOnMSec", WaitingTimeBeforeTimeOnMSec),
                                    new XElement("TimeOnMsecGr1", TimeOnMsecGr1),
                                    new XElement("TimeOffMsecGr1", TimeOffMsecGr1),
                                    new XElement("TimeOnMsecGr2", TimeOnMsecGr2),
                                    new XElement("TimeOffMsecGr2", TimeOffMsecGr2));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = null;
            }

            return myRet;
        }
        #endregion XML Methods

        #region TELREVEX
        /// <summary>
        /// Decodes the 20-byte read result and assigns through the setters, so children receive the
        /// values and PropertyChanged fires for each value that changed. Any failure returns false
        /// and leaves the earlier fields updated.
        /// </summary>
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;

            try
            {
                // Each field is a 4-byte integer at the offset in its doc comment. For example,
                // TimeOffMsecGr1 is read from bytes 8 to 11.
                WaitingTimeBeforeTimeOnMSec = pTELREVEXResult.GetIntFromSubByteArray(0, 4);
                TimeOnMsecGr1 = pTELREVEXResult.GetIntFromSubByteArray(4, 4);
                TimeOffMsecGr1 = pTELREVEXResult.GetIntFromSubByteArray(8, 4);
                TimeOnMsecGr2 = pTELREVEXResult.GetIntFromSubByteArray(12, 4);
                TimeOffMsecGr2 = pTELREVEXResult.GetIntFromSubByteArray(16, 4);

                myRet = true;
            }
            catch
            {
                myRet = false;
            }

            return myRet;
        }

        /// <summary>
        /// Encodes the local backing fields at the same offsets as the decoder. Exceptions go up to
        /// the caller, unlike the read path, which turns them into false.
        /// </summary>
        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                pArgs.SetIntInSubByteArray(_WaitingTimeBeforeTimeOnMSec, 0, 4);
                pArgs.SetIntInSubByteArray(_TimeOnMsecGr1, 4, 4);
                pArgs.SetIntInSubByteArray(_TimeOffMsecGr1, 8, 4);
                pArgs.SetIntInSubByteArray(_TimeOnMsecGr2, 12, 4);
                pArgs.SetIntInSubByteArray(_TimeOffMsecGr2, 16, 4);
            }
            catch { throw; }
        }

        /// <summary>
        /// Fixed protocol address for this area, paired with SAETNOfBytes.
        /// </summary>
        public override int TELREVEXAddress
        {
            get { return 13; }
        }

        public override int SAETNOfBytes
        {
            // There are five 4-byte integers at offsets 0, 4, 8, 12 and 16, which gives 20 bytes.
            // This must match the offsets used in FromTELREVEXByteArray and
            // PopulateWriteAreaByteArray.
            get { return (4 + 4 + 4 + 4 + 4); }
        }
        #endregion TELREVEX

    }
    #endregion TELREVEX Irrorazione

    #region TELREVEX Miscelazione
    /// <summary>
    /// Details:
    /// [T.H] - Time On;
    /// [T.L] - Time Off; 
    /// [T.H][T.L]
    /// </summary>
    public class TELREVEXWriteOptionalBoardAgitationConfigurationArgs : TELREVEXBaseRefreshableWriteableSerializableArea
    {
        /// <summary>
        /// Optional-board agitation area: TimeOnMsec at bytes 0 to 3 and TimeOffMsec at bytes 4 to
        /// 7. It uses OptionalAgitation.xml and address 33.
        /// </summary>
        private int _TimeOnMsec;
        private int _TimeOffMsec;

        public TELREVEXWriteOptionalBoardAgitationConfigurationArgs()
            : this(null)
        {
        }

        /// <summary>
        /// As in the other areas, a null driver leaves RefreshDrv unchanged.
        /// </summary>
        public TELREVEXWriteOptionalBoardAgitationConfigurationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "OptionalAgitation.xml";

            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }
		
		public int TimeOnMsec
        {
            get
            {
                int myRet = 0;

                // One child gives that child's value, several children give -1, and no children
                // gives the local field.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteOptionalBoardAgitationConfigurationArgs)Childs[0]).TimeOnMsec;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeOnMsec;

                return myRet;
            }

            set
            {
                // A change updates the local field, then every child, then raises PropertyChanged.
                // An equal local value does nothing.
                if (_TimeOnMsec != value)
                {
                    _TimeOnMsec = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteOptionalBoardAgitationConfigurationArgs)myVT).TimeOnMsec = value;
                        }
                    }

                    OnPropertyChanged("TimeOnMsec");
                }
            }
        }

        public int TimeOffMsec
        {
            get
            {
                int myRet = 0;

                // The same aggregate read rule as TimeOnMsec applies.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteOptionalBoardAgitationConfigurationArgs)Childs[0]).TimeOffMsec;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeOffMsec;

                return myRet;
            }

            set
            {
                // Propagation and notification happen only when the local field differs from the
                // new value.
                if (_TimeOffMsec != value)
                {
                    _TimeOffMsec = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteOptionalBoardAgitationConfigurationArgs)myVT).TimeOffMsec = value;
                        }
                    }

                    OnPropertyChanged("TimeOffMsec");
                }
            }
        }


        #region XML Methods
        /// <summary>
        /// Reads TimeOnMsec and then TimeOffMsec. If TimeOffMsec is missing, TimeOnMsec stays
        /// applied and false is returned.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myRet = false;

            try
            {
                XElement myRootNode = pArgs;

                if (!pArgs.Name.LocalName.Equals(ClassName))
                    myRootNode = pArgs.Element(ClassName);

                TimeOnMsec = (int)myRootNode.Element(XName.Get("TimeOnMsec"));
                TimeOffMsec = (int)myRootNode.Element(XName.Get("TimeOffMsec"));

                myRet = true;
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }

            return myRet;
        }

        public override XElement ToXElement()
        {
            XElement myRet = null;

            try
            {
                // Values come from the getters, so an aggregate with several children serializes
                // -1 for both.
                myRet = new XElement(ClassName,
                                    new XElement("TimeOnMsec", TimeOnMsec),
                                    new XElement("TimeOffMsec", TimeOffMsec));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = null;
            }

            return myRet;
        }
        #endregion XML Methods

        #region TELREVEX
        /// <summary>
        /// Decodes two consecutive 4-byte integers through the setters. An exception turns into
        /// false without rethrowing.
        /// </summary>
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;

            try
            {
                TimeOnMsec = pTELREVEXResult.GetIntFromSubByteArray(0, 4);
                TimeOffMsec = pTELREVEXResult.GetIntFromSubByteArray(4, 4);

                myRet = true;
            }
            catch
            {
                myRet = false;
            }

            return myRet;
        }

        /// <summary>
        /// Writes the local fields at offsets 0 and 4, matching the decoder. Exceptions are
        /// rethrown.
        /// </summary>
        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                pArgs.SetIntInSubByteArray(_TimeOnMsec, 0, 4);
                pArgs.SetIntInSubByteArray(_TimeOffMsec, 4, 4);
            }
            catch { throw; }
        }

        public override int TELREVEXAddress
        {
            get { return 33; }
        }

        /// <summary>
        /// Two 4-byte integers give 8 bytes.
        /// </summary>
        public override int SAETNOfBytes
        {
            get { return (4 + 4); }
        }
        #endregion TELREVEX
    }
	#endregion TELREVEX Miscelazione

    #region TELREVEX Wait time between agitations
    /// <summary>
    /// Details:
    /// [T.H] - Time Msec; 
    /// [T.H][T.L]
    /// </summary>
    public class TELREVEXWriteWaitingTimeBetweenAgitationsArgs : TELREVEXBaseRefreshableWriteableSerializableArea
    {
        /// <summary>
        /// Single-value area for the wait between agitations: one 4-byte integer at offset 0. It
        /// uses WaitingTimeBeforeTimeOnMSec.xml-style XML persistence in
        /// WaitingTimeBetweenAgitations.xml and address 41.
        /// </summary>
        private int _TimeMsec;

        public TELREVEXWriteWaitingTimeBetweenAgitationsArgs()
            : this(null)
        {
        }

        public TELREVEXWriteWaitingTimeBetweenAgitationsArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "WaitingTimeBetweenAgitations.xml";

            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        public int TimeMsec
        {
            get
            {
                int myRet = 0;

                // With two or more children the value reads as -1. With exactly one child it reads
                // that child's value.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        myRet = ((TELREVEXWriteWaitingTimeBetweenAgitationsArgs)Childs[0]).TimeMsec;
                    else
                        myRet = (-1);
                }
                else
                    myRet = _TimeMsec;

                return myRet;
            }

            set
            {
                // Only a real change of the local field propagates to children and raises
                // PropertyChanged.
                if (_TimeMsec != value)
                {
                    _TimeMsec = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteWaitingTimeBetweenAgitationsArgs)myVT).TimeMsec = value;
                        }
                    }

                    OnPropertyChanged("TimeMsec");
                }
            }
        }

        #region XML Methods
        /// <summary>
        /// Accepts either the class element or a parent of it. A missing TimeMsec element fails the
        /// cast, and the method logs and returns false.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myRet = false;

            try
            {
                XElement myRootNode = pArgs;

                if (!pArgs.Name.LocalName.Equals(ClassName))
                    myRootNode = pArgs.Element(ClassName);

                TimeMsec = (int)myRootNode.Element(XName.Get("TimeMsec"));

                myRet = true;
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }

            return myRet;
        }

        public override XElement ToXElement()
        {
            XElement myRet = null;

            try
            {
                // The getter is used here, so an aggregate with several children writes -1.
                myRet = new XElement(ClassName, new XElement("TimeMsec", TimeMsec));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = null;
            }

            return myRet;
        }
        #endregion XML Methods

        #region TELREVEX
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;

            try
            {
                // Bytes 0 to 3 of the read result hold the whole area.
                TimeMsec = pTELREVEXResult.GetIntFromSubByteArray(0, 4);

                myRet = true;
            }
            catch
            {
                myRet = false;
            }

            return myRet;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Writes the local field, not the aggregate getter value.
                pArgs.SetIntInSubByteArray(_TimeMsec, 0, 4);
            }
            catch { throw; }
        }

        public override int TELREVEXAddress
        {
            get { return 41; }
        }

        public override int SAETNOfBytes
        {
            get { return (4); }
        }
        #endregion TELREVEX
    }
    #endregion TELREVEX Wait time between agitations

    #region TELREVEX Ext Out
    /// <summary>
    /// External output configuration: ten items of 10 bytes each, laid out back to back at address
    /// 45 in EEPROM Section1 and persisted in ExtOut.xml. Any PropertyChanged raised by the items
    /// themselves can mark the whole area Outdated through ConfigurationItem_PropertyChanged.
    /// </summary>
    public class TELREVEXWriteExtOutConfigurationArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Always holds ten items after construction, unless replaced through the
        /// ConfigurationsArray setter.
        /// </summary>
        private TELREVEXExtOutItemConfiguration[] _ConfigurationsArray;

        public TELREVEXWriteExtOutConfigurationArgs()
            : this(null)
        {
        }

        public TELREVEXWriteExtOutConfigurationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            // The count of 10 matches the loops in the byte methods and the multiplier in
            // SAETNOfBytes.
            _ConfigurationsArray = new TELREVEXExtOutItemConfiguration[10];

            for (int i = 0; i < _ConfigurationsArray.Length; i++)
            {
                _ConfigurationsArray[i] = new TELREVEXExtOutItemConfiguration();
                // Only the items created here are subscribed. Items in an array assigned later
                // through the setter are not.
                _ConfigurationsArray[i].PropertyChanged += ConfigurationItem_PropertyChanged;
            }

            FileName = "ExtOut.xml";

            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        private void ConfigurationItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // An item change marks the area Outdated unless the area is currently Updating.
                // Changes to bookkeeping properties such as Status or SaveNeeded, and unnamed
                // changes, are ignored, so status handling does not trigger itself.
                if ((!Status.Equals(hStorageManagementPCL.E_SynchronizableItemStatus.Updating))
                        && (e.PropertyName != null)
                        && (!e.PropertyName.Equals(String.Empty))
                        && (!e.PropertyName.Equals("SaveNeeded"))
                        && (!e.PropertyName.Equals("LatestItemStatusChangeDT"))
                        && (!e.PropertyName.Equals("RefreshDrv"))
                        && (!e.PropertyName.Equals("Status")))
                    Status = hStorageManagementPCL.E_SynchronizableItemStatus.Outdated;
            }
            catch(Exception ex)
            {
                // Errors are only logged, so a failure here never reaches the code that raised the
                // item event.
                _Log.Error("Runtime error", ex);
            }
        }
		
		public TELREVEXExtOutItemConfiguration[] ConfigurationsArray
        {
            get
            {
                TELREVEXExtOutItemConfiguration[] myRet = null;

                // With children, the result is the concatenation of every child's array. For
                // example, two children with ten items each give 20 items.
                if (HasChilds)
                {
                    List<TELREVEXExtOutItemConfiguration> myRetList = new List<TELREVEXExtOutItemConfiguration>();

                    foreach (var myChild in Childs)
                    {
                        // A null child contributes SAETNOfBytes (100) null entries instead of an
                        // array.
                        if (myChild != null)
                            myRetList.AddRange(((TELREVEXWriteExtOutConfigurationArgs)myChild).ConfigurationsArray);
                        else
                            myRetList.AddRange(new TELREVEXExtOutItemConfiguration[SAETNOfBytes]);
                    }

                    myRet = myRetList.ToArray();
                }
                else
                    myRet = _ConfigurationsArray;

                return myRet;
            }

            set
            {
                // Reference comparison: assigning the same array instance again does nothing,
                // while any other instance counts as a change and is pushed to every child.
                if (_ConfigurationsArray != value)
                {
                    _ConfigurationsArray = value;

                    if (HasChilds)
                    {
                        foreach (var myVT in Childs)
                        {
                            ((TELREVEXWriteExtOutConfigurationArgs)myVT).ConfigurationsArray = value;
                        }
                    }

                    OnPropertyChanged("ConfigurationsArray");
                }
            }
        }



        #region XML Methods
        /// <summary>
        /// Loads items by position from ConfigurationsArray/TELREVEXExtOutConfiguration elements.
        /// It returns false if any item fails to load or an exception occurs.
        /// </summary>
        public override bool FromXElement(XElement pArgs)
        {
            bool myRet = false;

            try
            {
                XElement myRootNode = pArgs;

                if (!pArgs.Name.LocalName.Equals(ClassName))
                    myRootNode = pArgs.Element(ClassName);

                // Elements are taken in document order, and the n-th XML item is loaded into the
                // n-th array entry.
                var myTELREVEXExtOutConfigurations = myRootNode.Elements(XName.Get("ConfigurationsArray")).Elements(XName.Get("TELREVEXExtOutConfiguration"));

                Int32 myItemIndex = 0;

                myRet = true;

                // More XML items than array entries throws on the index and ends in the catch with
                // false. Fewer items leave the remaining entries unchanged.
                foreach (var myVT in myTELREVEXExtOutConfigurations)
                {
                    // Goes through the getter, so on an aggregate the index runs across the
                    // concatenated child arrays.
                    if (!ConfigurationsArray[myItemIndex].FromXElement(myVT))
                        myRet = false;

                    myItemIndex++;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }

            return myRet;
        }

        public override XElement ToXElement()
        {
            XElement myRet = null;

            try
            {
                // Each item serializes itself. The getter makes an aggregate emit all children's
                // items in sequence.
                myRet = new XElement(ClassName,
                                    new XElement("ConfigurationsArray", 
                                        from myVT in ConfigurationsArray
                                        select myVT.ToXElement()));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = null;
            }

            return myRet;
        }
        #endregion XML Methods

        #region TELREVEX
        /// <summary>
        /// Decodes ten 10-byte records straight into the local items, so children are not updated
        /// here. Any failure returns false with the earlier items already changed.
        /// </summary>
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;

            try
            {
                for(int i=0; i<10; i++)
                {
                    // Item i starts at byte i*10. For example, item 3 has TimeOnMsec at bytes 30
                    // to 33, TimeOffMsec at 34 to 37, BlinkTimeOnDsec at 38 and BlinkTimeOffDsec
                    // at 39.
                    _ConfigurationsArray[i].TimeOnMsec = pTELREVEXResult.GetIntFromSubByteArray((i * 10), 4);
                    _ConfigurationsArray[i].TimeOffMsec = pTELREVEXResult.GetIntFromSubByteArray((i * 10) + 4, 4);
                    // The two blink values are single bytes.
                    _ConfigurationsArray[i].BlinkTimeOnDsec = pTELREVEXResult.GetIntFromSubByteArray((i * 10) + 8, 1);
                    _ConfigurationsArray[i].BlinkTimeOffDsec = pTELREVEXResult.GetIntFromSubByteArray((i * 10) + 9, 1);
                }

                myRet = true;
            }
            catch
            {
                myRet = false;
            }

            return myRet;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // This must use the same 10-byte stride and field order as FromTELREVEXByteArray, or a
                // read after a write will shift values into the wrong outputs.
                for(int i=0; i<10; i++)
                {
                    // Item 9 occupies bytes 90 to 99, the last bytes of the 100-byte area.
                    pArgs.SetIntInSubByteArray(_ConfigurationsArray[i].TimeOnMsec, (i * 10), 4);
                    pArgs.SetIntInSubByteArray(_ConfigurationsArray[i].TimeOffMsec, (i * 10) + 4, 4);
                    pArgs.SetIntInSubByteArray(_ConfigurationsArray[i].BlinkTimeOnDsec, (i * 10) + 8, 1);
                    pArgs.SetIntInSubByteArray(_ConfigurationsArray[i].BlinkTimeOffDsec, (i * 10) + 9, 1);
                }
            }
            catch { throw; }
        }

        /// <summary>
        /// Fixed protocol address for the external output area.
        /// </summary>
        public override int TELREVEXAddress
        {
            get { return 45; }
        }

        public override int SAETNOfBytes
        {
            // 10 bytes per item times 10 items gives 100.
            get { return (4 + 4 + 1 + 1) * 10; }
        }

        /// <summary>
        /// Both external-output areas report EEPROM Section1 through IHasEEPromSection.
        /// </summary>
        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.Section1; }
        }
        #endregion TELREVEX
    }

    /// <summary>
    /// Pump association for the external outputs: 24 one-byte values at consecutive offsets 0 to
    /// 23. It uses address 145, EEPROM Section1 and ExtOutPumpAssociation.xml.
    /// </summary>
    public class TELREVEXWriteExtOutPumpAssociationArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        private Int32[] _PumpsAssociation;

        public TELREVEXWriteExtOutPumpAssociationArgs():
            this(null)
        {
        }

        public TELREVEXWriteExtOutPumpAssociationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            // Starts as 24 zeros. The byte loops iterate over the array's current length.
            _PumpsAssociation = new Int32[24];

            FileName = "ExtOutPumpAssociation.xml";

            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        public Int32[] PumpsAssociation
        {
            get
            {
                Int32[] myRet = null;

                // With children, the result is all child arrays concatenated. A null child is
                // padded with SAETNOfBytes (24) zeros.
                if (HasChilds)
                {
                    List<Int32> myRetList = new List<int>();

                    foreach (var myChild in Childs)
                    {
                        if (myChild != null)
                            myRetList.AddRange(((TELREVEXWriteExtOutPumpAssociationArgs)myChild).PumpsAssociation);
                        else
                            myRetList.AddRange(new Int32[SAETNOfBytes]);
                    }

                    myRet = myRetList.ToArray();
                }
                else
                    myRet = _PumpsAssociation;


                return myRet;
            }

            set
            {
                // Compares content rather than reference, so assigning an equal array raises
                // nothing.
                if (!Enumerable.SequenceEqual(_PumpsAssociation, value))
                {
                    _PumpsAssociation = value;

                    // Unlike the other properties in this document, the value is pushed down only
                    // when there is exactly one child.
                    if (HasChilds && Childs.Count == 1)
                        ((TELREVEXWriteExtOutPumpAssociationArgs)Childs[0]).PumpsAssociation = value;

                    OnPropertyChanged("PumpsAssociation");
                }
            }
        }

        #region XML Methods
        public override bool FromXElement(XElement pArgs)
        {
            bool myRet = false;

            try
            {
                XElement myRootNode = pArgs;

                if (!pArgs.Name.LocalName.Equals(ClassName))
                    myRootNode = pArgs.Element(ClassName);

                // Builds the array from every int element under PumpsAssociation in order, so its
                // length follows the XML element count.
                PumpsAssociation = myRootNode.Element(XName.Get("PumpsAssociation")).Elements(XName.Get("int")).Select(myInt => (Int32)myInt).ToArray();

                myRet = true;
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = false;
            }

            return myRet;
        }

        public override XElement ToXElement()
        {
            XElement myRet = null;

            try
            {
                // Writes one int element per entry. An aggregate writes the concatenated child
                // values.
                myRet = new XElement(ClassName,
                                        new XElement("PumpsAssociation",
                                            from y in PumpsAssociation
                                            select new XElement("int", y)));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                myRet = null;
            }

            return myRet;
        }
        #endregion XML Methods

        #region TELREVEX
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool myRet = false;

            try
            {
                // Entry i is read from byte i. For example, entry 23 is the last byte of the
                // 24-byte area.
                for (int i = 0; i < _PumpsAssociation.Length; i++)
                {
                    // Assigns the local array directly, so no PropertyChanged is raised and
                    // children are not updated.
                    _PumpsAssociation[i] = pTELREVEXResult.GetIntFromSubByteArray(i, 1);
                }

                myRet = true;
            }
            catch
            {
                myRet = false;
            }

            return myRet;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Writes each local entry into its own single byte at offset i.
                for (int i = 0; i < _PumpsAssociation.Length; i++)
                {
                    pArgs.SetIntInSubByteArray(_PumpsAssociation[i], i, 1);
                }
            }
            catch { throw; }
        }

        public override int TELREVEXAddress
        {
            get { return 145; }
        }

        public override int SAETNOfBytes
        {
            // One byte per entry times 24 entries gives 24.
            get { return (1) * 24; }
        }

        /// <summary>
        /// Same EEPROM section as the external output configuration area.
        /// </summary>
        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.Section1; }
        }
        #endregion TELREVEX
    }
    #endregion TELREVEX Ext Out
}
