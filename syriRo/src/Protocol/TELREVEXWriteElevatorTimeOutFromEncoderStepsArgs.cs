using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;
using System;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Write arguments definition for elevator time out from encoder steps TELREVEX STM area
    /// </summary>
    public class TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Create an instance of TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs
        /// </summary>
        public TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs()
            : this(null)
        { }

        /// <summary>
        /// Default of 250 milliseconds allowed between encoder steps.
        /// </summary>
        private short _Msec = 250;

        /// <summary>
        /// Create an instance of TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs
        /// </summary>
        /// <param name="pRefreshDrv"><see cref="hTELREVEXBoardCmdDrv"/> used to refresh this data</param>
        public TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            :base()
        {
            // File name under which this area is saved as XML; keep it unique among the areas.
            FileName = "ElevatorTimeOutFromEncoderSteps.xml";
            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// Gets or sets the time out in milliseconds between encoder steps
        /// </summary>
        public short Msec
        {
            get
            {
                short
                    lReturn = 0;
                // With several children -1 signals differing values; a single child supplies its
                // own value.
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        lReturn = ((TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs)Childs[0]).Msec;
                    else
                        lReturn = -1;
                }
                else
                    lReturn = _Msec;
                return lReturn;
            }
            set
            {
                if (_Msec != value)
                {
                    _Msec = value;
                    // The new value is copied to every child board.
                    if (HasChilds)
                        foreach (ISAETCmdResult lItem in Childs)
                            ((TELREVEXWriteElevatorTimeOutFromEncoderStepsArgs)lItem).Msec = value;
                    OnPropertyChanged("Msec");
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
                // Read as int and then cast to short, so an XML value outside the short range
                // wraps silently and does not fail.
                Msec = (short)(int)lArgs.Element("Msec");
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
                    new XElement("Msec", _Msec)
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
                // Read as a signed 16-bit value, matching the short property.
                Msec = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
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
                pArgs.SetInt16InSubByteArray(_Msec, 0, SAETNOfBytes);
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
                // Read address of this two-byte area, right after 201.
                return 203;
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
