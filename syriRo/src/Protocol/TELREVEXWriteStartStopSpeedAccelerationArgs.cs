/*
 * Holds one 16-bit start/stop speed acceleration value for the Setup EEPROM section at device
 * address 227, in a two-byte area. The value moves between device bytes, XML and bound properties.
 * When HasChilds is true, the getter reads the single child and the setter copies the value into
 * every child. The XML writer and the byte writer use the backing field, but the device read goes
 * through the property.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteStartStopSpeedAccelerationArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        public TELREVEXWriteStartStopSpeedAccelerationArgs()
            : this(null)
        {
        }

        public TELREVEXWriteStartStopSpeedAccelerationArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "StartStopSpeedAcceleration.xml";
            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        short _Value;
        public short Value
        {
            get
            {
                // Returns the only child's value, -1 for any other child count, or the own field
                // when there are no children.
                short rRes = 0;
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        rRes = ((TELREVEXWriteStartStopSpeedAccelerationArgs)Childs[0]).Value;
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
                // The change test uses the own field, so children are written only when that field
                // changes.
                if (_Value != value)
                {
                    _Value = value;
                    if (HasChilds)
                    {
                        foreach (var item in Childs)
                        {
                            ((TELREVEXWriteStartStopSpeedAccelerationArgs)item).Value = value;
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
                    // Falls back to a child element named ClassName. A missing element or a bad
                    // number throws, is logged and yields false.
                    wUseArgs = pArgs.Element(ClassName);
                }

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
                // Uses the backing field, so a parent writes its own value even when its getter
                // returns -1.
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
                // Assigned through the property. When the value differs, a device read raises a
                // change event and, on a parent, overwrites every child.
                Value = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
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
                // Writes two bytes from offset 0, matching the read, and rethrows errors to the
                // caller.
                pArgs.SetInt16InSubByteArray(_Value, 0, SAETNOfBytes);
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
                return 227;
            }
        }

        public override int SAETNOfBytes
        {
            get
            {
                return 2;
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
