using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;
using System;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Write arguments definition for cap time out TELREVEX STM area
    /// </summary>
    public class TELREVEXWriteCapTimeOutArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Create an instance of TELREVEXWriteCapTimeOutArgs
        /// </summary>
        public TELREVEXWriteCapTimeOutArgs()
            : this(null)
        { }

        /// <summary>
        /// Default of 30 tenths, i.e. 3 seconds, used until the value is loaded from XML or read
        /// from the board.
        /// </summary>
        private int _TimeOutDsec = 30;

        /// <summary>
        /// Create an instance of TELREVEXWriteCapTimeOutArgs
        /// </summary>
        /// <param name="pRefreshDrv"><see cref="hTELREVEXBoardCmdDrv"/> used to refresh this data</param>
        public TELREVEXWriteCapTimeOutArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            :base()
        {
            // File name under which this area is saved as XML; keep it distinct from the other
            // areas so their files do not overwrite each other.
            FileName = "CapTimeOut.xml";
            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// Gets or sets the cap time out in tenths of second
        /// </summary>
        public int TimeOutDsec
        {
            get
            {
                int
                    lReturn = -1;
                // With child boards the value is only defined when there is exactly one child;
                // with two or more the getter returns -1 because the boards may differ.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        lReturn = ((TELREVEXWriteCapTimeOutArgs)Childs[0]).TimeOutDsec;
                    else
                        lReturn = -1;
                }
                else
                    lReturn = _TimeOutDsec;
                return lReturn;
            }
            set
            {
                // Setting the same value does nothing, so no change notification is raised and
                // children are not touched.
                if (_TimeOutDsec != value)
                {
                    _TimeOutDsec = value;
                    // A new value is pushed to every child board, so after a set all boards share
                    // it even though the getter reports -1 for several children.
                    if (HasChilds)
                        foreach (ISAETCmdResult lItem in Childs)
                            ((TELREVEXWriteCapTimeOutArgs)lItem).TimeOutDsec = value;
                    OnPropertyChanged("TimeOutDsec");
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
                // Accepts either this class's own element or a parent element that contains it; if
                // neither matches, lArgs is null and the catch returns false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    lArgs = pArgs.Element(ClassName);
                // The explicit int conversion throws when the element is missing or not an
                // integer; the method then logs and returns false, leaving the old value.
                TimeOutDsec = (int)lArgs.Element("TimeOutDsec");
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
                // Writes the local field, not the property, so with children the saved value is
                // this object's own copy and not the child-derived one.
                lReturn = new XElement(ClassName,
                    new XElement("TimeOutDsec", _TimeOutDsec)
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
        /// <param name="pTELREVEXResult"><see cref="TelrevexSTMReadAreaResult"/> to populate from (only supported in main TELREVEX_1_V_0 protocol version)</param>
        /// <returns>True if populated successfully, false on error</returns> 
        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            Boolean
                lReturn = false;
            try
            {
                // The value is two bytes on the wire, so values beyond the two-byte range cannot
                // round-trip through the board.
                TimeOutDsec = pTELREVEXResult.GetIntFromSubByteArray(0, SAETNOfBytes);
                lReturn = true;
            }
            catch
            {
                lReturn = false;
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
                // Writes the local field into the first two bytes of the write buffer, matching
                // the read layout at offset 0.
                pArgs.SetIntInSubByteArray(_TimeOutDsec, 0, SAETNOfBytes);
            }
            catch
            {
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
                // Read address of this area; the neighbouring areas sit at 201, 203 and so on, two
                // bytes apart, matching SAETNOfBytes.
                return 199;
            }
        }

        /// <summary>
        /// Get number of bytes in parameter area
        /// </summary>
        override public int SAETNOfBytes
        {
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
