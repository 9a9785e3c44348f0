using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;
using System;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Write arguments definition for elevator time out TELREVEX STM area
    /// </summary>
    public class TELREVEXWriteElevatorTimeOutArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Create an instance of TELREVEXWriteElevatorTimeOutArgs
        /// </summary>
        public TELREVEXWriteElevatorTimeOutArgs()
            : this(null)
        { }

        /// <summary>
        /// Default of 200 tenths, i.e. 20 seconds.
        /// </summary>
        private int _TimeOutDsec = 200;

        /// <summary>
        /// Create an instance of TELREVEXWriteElevatorTimeOutArgs
        /// </summary>
        /// <param name="pRefreshDrv"><see cref="hTELREVEXBoardCmdDrv"/> used to refresh this data</param>
        public TELREVEXWriteElevatorTimeOutArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            :base()
        {
            // File name under which this area is saved as XML; keep it distinct from the other
            // areas.
            FileName = "ElevatorTimeOut.xml";
            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// Gets or sets the elevator time out in tenths of second
        /// </summary>
        public int TimeOutDsec
        {
            get
            {
                int
                    lReturn = -1;
                // With more than one child board the value is ambiguous and -1 is returned; with
                // exactly one, the child's value is returned.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        lReturn = ((TELREVEXWriteElevatorTimeOutArgs)Childs[0]).TimeOutDsec;
                    else
                        lReturn = -1;
                }
                else
                    lReturn = _TimeOutDsec;
                return lReturn;
            }
            set
            {
                // Only a real change updates the children and raises the notification.
                if (_TimeOutDsec != value)
                {
                    _TimeOutDsec = value;
                    if (HasChilds)
                        foreach (ISAETCmdResult lItem in Childs)
                            ((TELREVEXWriteElevatorTimeOutArgs)lItem).TimeOutDsec = value;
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
                // Accepts either this class's own element or a parent holding it; a missing
                // element makes the lookup throw and the method returns false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    lArgs = pArgs.Element(ClassName);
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
                // Serializes the local field, not the child-derived property value.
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
                // Two-byte value from offset 0, so its range is limited by the wire size and not
                // by int.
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
                // The write layout mirrors the read: two bytes at offset 0.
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
                // Read address; two bytes after the cap time out area at 199.
                return 201;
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
