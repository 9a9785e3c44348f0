/*
 * Holds one 16-bit timeout for a two-byte device area, saved to its own XML file and mirrored to
 * any child instances. The setter accepts only positive values. Device reads write the field
 * directly and skip that check.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteTimeoutBlockedPumpArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// Starts at 0, a value the setter itself never produces.
        /// </summary>
        private Int16 _TimeOutCsec;

        public TELREVEXWriteTimeoutBlockedPumpArgs() : this(null) { }

        public TELREVEXWriteTimeoutBlockedPumpArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        : base()
        {
            FileName = "BlockedPumpTimeOut.xml";

            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;

        }

        public Int16 TimeOutCsec
        {
            get
            {
                var _res = (short)0;

                if (HasChilds)
                {
                    // A single child gives its value; several give -1.
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteTimeoutBlockedPumpArgs)Childs[0]).TimeOutCsec;
                    else
                        _res = -1;
                }
                else
                    _res = _TimeOutCsec;

                return _res;
            }
            set
            {
                if (_TimeOutCsec != value)
                {
                    // Zero and negative values are dropped silently, so the old value stays,
                    // children are untouched, and nothing is notified. For example, an XML value
                    // of 0 leaves the previous timeout in place while FromXElement still returns
                    // true.
                    if (value > 0)
                    {
                        _TimeOutCsec = value;
                        // Each child gets the value through its own setter, which applies the same
                        // positive check.
                        if (HasChilds)
                            foreach (ISAETCmdResult _pump in Childs)
                                ((TELREVEXWriteTimeoutBlockedPumpArgs)_pump).TimeOutCsec = value;

                        OnPropertyChanged("TimeOutCsec");
                    }
                }
            }
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool _res = false;

            try
            {
                XElement _myElem = pArgs;
                // Either the class element or a parent containing it is accepted. A missing
                // element throws, which is logged, and the result is false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    _myElem = pArgs.Element(ClassName);

                TimeOutCsec = (short)_myElem.Element("TimeOutCsec");

                _res = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _res = false;
            }
            return _res;
        }

        public override XElement ToXElement()
        {
            XElement _res = null;

            try
            {
                _res = new XElement(ClassName,
                    new XElement("TimeOutCsec", _TimeOutCsec));

            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _res = null;
            }

            return _res;
        }

        public override bool FromTELREVEXByteArray(TelrevexSTMReadAreaResult pTELREVEXResult)
        {
            Boolean _res = false;

            try
            {
                // Assigned to the field, so device values below 1 are stored as they are, and
                // children and listeners are not updated.
                _TimeOutCsec = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
                _res = true;
            }
            catch
            {
                _res = false;
            }

            return _res;
        }

        public override void PopulateWriteAreaByteArray(TelrevexSTMWriteAreaArgs pArgs)
        {
            try
            {
                // Two bytes at offset 0, the span the read uses; failures reach the caller.
                pArgs.SetInt16InSubByteArray(_TimeOutCsec, 0, SAETNOfBytes);
            }
            catch
            {
                throw;
            }
        }

        public override int TELREVEXAddress
        {
            get { return 403; }
        }

        public override int SAETNOfBytes
        {
            get { return 2; }
        }

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            get { return E_TelrevexSTMEEPromSections.DISPENSER_GENERIC_ARGS; }
        }
    }
}
