/*
 * Holds the maximum number of simultaneous circuits as an integer that its setter keeps between 0
 * and 24. It is stored in a one-byte area at device address 401 in the Setup EEPROM section.
 * Values set from XML or through the property pass through the clamp, but a value read from device
 * bytes goes straight into the field. The getter and setter defer to child instances when
 * HasChilds is true.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteMaxSimultaneousCircuitsNumberArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        public TELREVEXWriteMaxSimultaneousCircuitsNumberArgs()
            : this(null)
        {
        }

        /// <summary>
        /// Starts at 1, so a fresh instance that is never loaded writes and serializes 1.
        /// </summary>
        int _Value = 1;

        public TELREVEXWriteMaxSimultaneousCircuitsNumberArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "MaxSimultaneous.xml";
            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        public int Value
        {
            get
            {
                int rRes = 0;
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        rRes = ((TELREVEXWriteMaxSimultaneousCircuitsNumberArgs)Childs[0]).Value;
                    else
                        rRes = -1;
                }
                else
                {
                    rRes = _Value;
                }
                return rRes;
            }
            set
            {
                // Clamping happens before the change test. Setting 30 stores 24 and setting -5
                // stores 0. Setting 30 when 24 is already stored raises no event.
                if (value < 0)
                {
                    value = 0;
                }

                if (value > 24)
                {
                    value = 24;
                }

                if (_Value != value)
                {
                    _Value = value;
                    if (HasChilds)
                    {
                        // Children receive the already clamped value.
                        foreach (var item in Childs)
                        {
                            ((TELREVEXWriteMaxSimultaneousCircuitsNumberArgs)item).Value = value;
                        }
                    }
                    OnPropertyChanged("Value");
                }
            }
        }

        public override bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool rRes = false;
            try
            {
                XElement wUseArgs = pArgs;
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    wUseArgs = pArgs.Element(ClassName);
                }

                // The XML value is read as a short and widened to int. Text outside the short
                // range throws and returns false instead of being clamped.
                Value = (short)wUseArgs.Element("Value");

                rRes = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                rRes = false;
            }
            return rRes;
        }

        public override System.Xml.Linq.XElement ToXElement()
        {
            XElement rRes = null;
            try
            {
                rRes = new XElement(ClassName,
                    new XElement("Value", _Value));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                rRes = null;
            }
            return rRes;
        }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            bool rRes = false;
            try
            {
                // Bypasses the 0-24 clamp and raises no change event. The 16-bit read is widened
                // into the int field.
                _Value = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
                rRes = true;
            }
            catch
            {
                rRes = false;
            }
            return rRes;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Writes with SetIntInSubByteArray rather than the 16-bit setter, using one byte
                // from offset 0.
                pArgs.SetIntInSubByteArray(_Value, 0, SAETNOfBytes);
            }
            catch
            {
                throw;
            }
        }

        public override int TELREVEXAddress
        {
            get
            {
                return 401;
            }
        }

        public override int SAETNOfBytes
        {
            get
            {
                return 1;
            }
        }

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get
            {
                return E_TelrevexSTMEEPromSections.Setup;
            }
        }
    }
}
