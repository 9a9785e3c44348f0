/*
 * Holds one 16-bit filter time for a two-byte device area, saved to its own XML file and shared
 * with any child instances. Device reads and XML loads both assign through the property, so
 * children are updated and listeners notified. Device writes and XML output take the backing
 * field.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteMinimumTimeLevelStatusArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        /// <summary>
        /// 0 until loaded or assigned.
        /// </summary>
        private Int16 _FilterCsec;

        public TELREVEXWriteMinimumTimeLevelStatusArgs() : this(null) { }

        public TELREVEXWriteMinimumTimeLevelStatusArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
        : base()
        {
            FileName = "MinimumTimeLevelStatus.xml";

            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        public Int16 FilterCsec
        {
            get
            {
                var _res = (short)0;

                if (HasChilds)
                {
                    // One child: its value. More than one: -1, marking that no single value is
                    // shown.
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteMinimumTimeLevelStatusArgs)Childs[0]).FilterCsec;
                    else
                        _res = -1;
                }
                else
                    _res = _FilterCsec;

                return _res;
            }
            set
            {
                // Unchanged values are ignored, avoiding a notification and a pass over the
                // children.
                if (_FilterCsec != value)
                {
                    _FilterCsec = value;
                    // The value is pushed to every child.
                    if (HasChilds)
                        foreach (ISAETCmdResult _pump in Childs)
                            ((TELREVEXWriteMinimumTimeLevelStatusArgs)_pump).FilterCsec = value;

                    OnPropertyChanged("FilterCsec");
                }
            }
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool _res = false;

            try
            {
                XElement _myElem = pArgs;
                // The element can be given directly or inside a parent. If it or FilterCsec is
                // missing, the exception is logged and false returned.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    _myElem = pArgs.Element(ClassName);

                FilterCsec = (short)_myElem.Element("FilterCsec");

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
                // Writes the own field, not the getter, so no -1 marker reaches the file.
                _res = new XElement(ClassName,
                    new XElement("FilterCsec", _FilterCsec));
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
                // Loads through the property, with propagation to children and change
                // notification.
                FilterCsec = pTELREVEXResult.GetInt16FromSubByteArray(0, SAETNOfBytes);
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
                // Two bytes at offset 0, matching the read; exceptions propagate unchanged.
                pArgs.SetInt16InSubByteArray(_FilterCsec, 0, SAETNOfBytes);
            }
            catch
            {
                throw;
            }
        }

        public override int TELREVEXAddress
        {
            get { return 405; }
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
