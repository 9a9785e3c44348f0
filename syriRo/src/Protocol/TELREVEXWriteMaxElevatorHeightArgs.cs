using hCommunicationProtocol.TELREVEX;
using hStorageManagementPCL;
using System;
using System.Linq;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    /// <summary>
    /// Write arguments definition for maximum elevator height TELREVEX STM area
    /// </summary>
    public class TELREVEXWriteMaxElevatorHeightArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Create an instance of TELREVEXWriteMaxElevatorHeightArgs
        /// </summary>
        public TELREVEXWriteMaxElevatorHeightArgs()
            : this(null)
        { }

        /// <summary>
        /// Create an instance of TELREVEXWriteMaxElevatorHeightArgs
        /// </summary>
        /// <param name="pRefreshDrv"><see cref="hTELREVEXBoardCmdDrv"/> used to refresh this data</param>
        public TELREVEXWriteMaxElevatorHeightArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            :base()
        {
            // File name under which this area is saved as XML; keep it unique among the areas.
            FileName = "MaxElevatorHeight.xml";
            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        /// <summary>
        /// Defaults to 0 steps until loaded from XML or read from the board.
        /// </summary>
        private short _Steps;
        /// <summary>
        /// Gest the maximum number of steps desired for elevator
        /// </summary>
        public short Steps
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
                        lReturn = ((TELREVEXWriteMaxElevatorHeightArgs)Childs[0]).Steps;
                    else
                        lReturn = -1;
                }
                else
                    lReturn = _Steps;
                return lReturn;
            }
            set 
            {
                if (_Steps != value)
                {
                    _Steps = value;
                    // The new value is copied to every child board.
                    if (HasChilds)
                        foreach (ISAETCmdResult lItem in Childs)
                            ((TELREVEXWriteMaxElevatorHeightArgs)lItem).Steps = value;
                    OnPropertyChanged("Steps");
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
                // The int-to-short cast wraps values outside the short range instead of failing.
                Steps = (short)(int)lArgs.Element("Steps");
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
                lReturn = new XElement(ClassName,
                    new XElement("Steps", _Steps)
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
                // Signed 16-bit read at offset 0.
                Steps = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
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
                pArgs.SetInt16InSubByteArray(_Steps, 0, SAETNOfBytes);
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
                // Read address of this two-byte area, right after 207.
                return 209;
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
