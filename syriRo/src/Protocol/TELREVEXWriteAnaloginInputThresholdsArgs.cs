/*
 * Holds a pair of 16-bit analog input thresholds, a minimum and a maximum. They live in a 4-byte
 * area at device address 397 in the Setup EEPROM section. The values move three ways: they are
 * read from device bytes in FromTELREVEXByteArray, written to them in PopulateWriteAreaByteArray,
 * and converted to and from XML in ToXElement and FromXElement. When HasChilds is true, the
 * property getters read from the children and the setters copy each new value into every child.
 * The byte and XML writers use only this object's own fields.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteAnaloginInputThresholdsArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Chains to the driver constructor with null, so FileName is set but RefreshDrv keeps
        /// whatever the base class gives it.
        /// </summary>
        public TELREVEXWriteAnaloginInputThresholdsArgs()
            : this(null)
        {
        }

        public TELREVEXWriteAnaloginInputThresholdsArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "AnalogicInputThreshold.xml";
            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        short _MinimunAnaloginInputThreshold;
        public short MinimunAnaloginInputThreshold
        {
            get
            {
                short rRes = 0;
                if (HasChilds)
                {
                    // With exactly one child, that child's value is returned. With any other child
                    // count, -1 is returned, even if all children hold the same threshold.
                    if (Childs.Count == 1)
                        rRes = ((TELREVEXWriteAnaloginInputThresholdsArgs)Childs[0]).MinimunAnaloginInputThreshold;
                    else
                        rRes = -1;
                }
                else
                {
                    rRes = _MinimunAnaloginInputThreshold;
                }
                return rRes;
            }
            set
            {
                // The change test uses this object's own field, not the getter. Children are
                // rewritten and the event is raised only when that field actually changes.
                if (_MinimunAnaloginInputThreshold != value)
                {
                    _MinimunAnaloginInputThreshold = value;
                    if (HasChilds)
                    {
                        foreach (var item in Childs)
                        {
                            ((TELREVEXWriteAnaloginInputThresholdsArgs)item).MinimunAnaloginInputThreshold = value;
                        }
                    }
                    OnPropertyChanged("MinimunAnaloginInputThreshold");
                }
            }
        }

        short _MaximumAnaloginInputThreshold;
        public short MaximumAnaloginInputThreshold
        {
            get
            {
                short rRes = 0;
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        rRes = ((TELREVEXWriteAnaloginInputThresholdsArgs)Childs[0]).MaximumAnaloginInputThreshold;
                    else
                        rRes = -1;
                }
                else
                {
                    rRes = _MaximumAnaloginInputThreshold;
                }
                return rRes;
            }
            set
            {
                if (_MaximumAnaloginInputThreshold != value)
                {
                    _MaximumAnaloginInputThreshold = value;
                    if (HasChilds)
                    {
                        foreach (var item in Childs)
                        {
                            ((TELREVEXWriteAnaloginInputThresholdsArgs)item).MaximumAnaloginInputThreshold = value;
                        }
                    }
                    OnPropertyChanged("MaximumAnaloginInputThreshold");
                }
            }
        }

        public override bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool rRes = false;
            try
            {
                XElement wUseArgs = pArgs;
                // Accepts either the ClassName element itself or a parent that contains it. If
                // neither holds it, Element returns null and the short conversion below throws;
                // the exception is caught, logged and reported as false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    wUseArgs = pArgs.Element(ClassName);
                }

                // Assigning through the properties pushes the values to children and raises change
                // events. If the maximum fails to parse, the minimum has already been applied.
                MinimunAnaloginInputThreshold = (short)wUseArgs.Element("MinimunAnaloginInputThreshold");
                MaximumAnaloginInputThreshold = (short)wUseArgs.Element("MaximumAnaloginInputThreshold");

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
                // Serializes the backing fields, so a parent writes its stored values even when
                // its getter would report -1.
                rRes = new XElement(ClassName,
                    new XElement("MinimunAnaloginInputThreshold", _MinimunAnaloginInputThreshold),
                    new XElement("MaximumAnaloginInputThreshold", _MaximumAnaloginInputThreshold));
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
                // Bytes 0-1 hold the minimum and bytes 2-3 the maximum. The fields are set
                // directly, so no change event fires and children are not updated. Any failure
                // returns false without logging.
                _MinimunAnaloginInputThreshold = pTELREVEXResult.GetInt16FromSubByteArray(0, 2);
                _MaximumAnaloginInputThreshold = pTELREVEXResult.GetInt16FromSubByteArray(2, 2);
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
                // Writes the same layout that FromTELREVEXByteArray reads, and rethrows errors to
                // the caller.
                pArgs.SetInt16InSubByteArray(_MinimunAnaloginInputThreshold, 0, 2);
                pArgs.SetInt16InSubByteArray(_MaximumAnaloginInputThreshold, 2, 2);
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
                return 397;
            }
        }

        public override int SAETNOfBytes
        {
            get
            {
                // Four bytes: two 2-byte thresholds.
                return 4;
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
