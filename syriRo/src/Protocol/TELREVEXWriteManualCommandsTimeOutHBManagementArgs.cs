/*
 * Holds a single timeout value, TimeOutS, for the Setup EEPROM section at device address 402, in a
 * one-byte area set by SAETNOfBytes. The value moves between device bytes, XML and bound
 * properties. The getter and setter defer to child instances when HasChilds is true, while the XML
 * and byte writers always use this object's own field.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteManualCommandsTimeOutHBManagementArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        public TELREVEXWriteManualCommandsTimeOutHBManagementArgs()
            : this(null)
        {
        }

        public TELREVEXWriteManualCommandsTimeOutHBManagementArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        {
            FileName = "HBManagementTimeOut.xml";
            if (pRefreshDrv != null)
            {
                RefreshDrv = pRefreshDrv;
            }
        }

        short _TimeOutS;
        public short TimeOutS
        {
            get
            {
                // Starts at -1, but every branch assigns it. The result is the single child's
                // value, -1 for any other child count, or the own field when there are no
                // children.
                short rRes = -1;
                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        rRes = ((TELREVEXWriteManualCommandsTimeOutHBManagementArgs)Childs[0]).TimeOutS;
                    else
                        rRes = -1;
                }
                else
                {
                    rRes = _TimeOutS;
                }
                return rRes;
            }
            set
            {
                // Children are updated only when this object's own field differs from the new
                // value.
                if (_TimeOutS != value)
                {
                    _TimeOutS = value;
                    if (HasChilds)
                    {
                        foreach (var item in Childs)
                        {
                            ((TELREVEXWriteManualCommandsTimeOutHBManagementArgs)item).TimeOutS = value;
                        }
                    }
                    OnPropertyChanged("TimeOutS");
                }
            }
        }

        public override bool FromXElement(System.Xml.Linq.XElement pArgs)
        {
            bool rRes = false;
            try
            {
                XElement wUseArgs = pArgs;
                // The element may be passed directly or wrapped in a parent. A missing or
                // non-numeric TimeOutS makes the conversion throw, which is logged and returns
                // false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                {
                    wUseArgs = pArgs.Element(ClassName);
                }

                TimeOutS = (short)wUseArgs.Element("TimeOutS");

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
                // Uses the backing field, so a parent with several children still writes its own
                // stored timeout.
                rRes = new XElement(ClassName,
                    new XElement("TimeOutS", _TimeOutS));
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
                // The length comes from SAETNOfBytes, so the read and write widths change together
                // if that property changes. The field is set without a change event.
                _TimeOutS = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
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
                // Mirrors the read, using offset 0 with SAETNOfBytes as the length; failures
                // propagate to the caller.
                pArgs.SetInt16InSubByteArray(_TimeOutS, 0, SAETNOfBytes);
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
                return 402;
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
