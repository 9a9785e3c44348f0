/*
 * Holds one 16-bit setting that is exchanged with a two-byte device area and saved to its own XML
 * file, optionally fronting a group of child instances that share the value. Values come in from a
 * device read through FromTELREVEXByteArray, or from the saved file through FromXElement. They go
 * out through PopulateWriteAreaByteArray or ToXElement. With children present, the getter reads
 * from the child and the setter pushes each new value to every child.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        public TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs() : this(null) { }
        
        /// <summary>
        /// Own value, defaulting to 20. The getter returns it only when there are no children, but
        /// ToXElement and PopulateWriteAreaByteArray always use it.
        /// </summary>
        private Int16 _MaxAvailableIncrement = 20;
        public TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            : base()
        {
            FileName = "AnalogicInputMaxAvailableIncrement.xml";

            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        public Int16 MaxAvailableIncrement
        {
            get
            {
                var _res = (short)0;

                if (HasChilds)
                {
                    // With exactly one child, that child's value is reported; with more than one,
                    // the getter returns -1 instead of picking one.
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs)Childs[0]).MaxAvailableIncrement;
                    else
                        _res = -1;
                }
                else
                    _res = _MaxAvailableIncrement;

                return _res;
            }
            set
            {
                // An equal value returns early, so children are not touched and no change is
                // raised.
                if (_MaxAvailableIncrement != value)
                {
                    _MaxAvailableIncrement = value;
                    if (HasChilds)
                        foreach (ISAETCmdResult _pump in Childs)
                            ((TELREVEXWriteAnalogicInputMaxAvailableIncrementArgs)_pump).MaxAvailableIncrement = value;

                    OnPropertyChanged("MaxAvailableIncrement");
                }
            }
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool _res = false;

            try
            {
                XElement _myElem = pArgs;
                // Accepts either the element named after the class or a parent that contains it. A
                // missing element or value throws, which is logged and reported as false.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    _myElem = pArgs.Element(ClassName);

                MaxAvailableIncrement = (short)_myElem.Element("MaxAvailableIncrement");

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
                    new XElement("MaxAvailableIncrement", _MaxAvailableIncrement));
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
                // Written straight to the field, bypassing the setter, so children keep their
                // values and no change notification is raised.
                _MaxAvailableIncrement = pTELREVEXResult.GetInt16FromSubByteArray(0, 2);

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
                // Fills two bytes at offset 0 of the write area, matching SAETNOfBytes; any
                // exception reaches the caller unchanged.
                pArgs.SetInt16InSubByteArray(_MaxAvailableIncrement, 0, 2);
            }
            catch
            {
                throw;
            }
        }

        public override int TELREVEXAddress
        {
            get { return 411; }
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
