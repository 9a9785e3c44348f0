/*
 * Holds the controller's network settings as an 11-byte device area and a four-field XML file, and
 * mirrors them to a single child instance when one exists. Device bytes are turned into dotted
 * strings and integers on read, and dotted strings are split back into bytes on write. The area is
 * laid out as: address at offsets 0 to 3, mask at 4 to 7, port at 8 to 9, and timeout at 10. Reads
 * from the device set the fields directly, while XML loads go through the properties.
 */
using hCommunicationProtocol.TELREVEX;
using System;
using System.Xml.Linq;

namespace syriRo.Protocol
{
    public class TELREVEXWriteEthernetConnectionSettingsArgs : TELREVEXBaseRefreshableWriteableSerializableArea, IHasEEPromSection
    {
        public TELREVEXWriteEthernetConnectionSettingsArgs() : this(null) { }

        private String _IP = "192.168.1.80";
        private String _NetMaskIP = "255.255.0.0";
        private int _TCPPort = 56789;
        /// <summary>
        /// Defaults to 30, the same value FromXElement falls back to when its element is absent.
        /// </summary>
        private int _PacketReceptionTimeoutSec = 30;


        public TELREVEXWriteEthernetConnectionSettingsArgs(hTELREVEXBoardCmdDrv pRefreshDrv)
            : base()
        {
            FileName = "EthernetConnectionSettings.xml";

            if (pRefreshDrv != null)
                RefreshDrv = pRefreshDrv;
        }

        public String IP
        {
            get
            {
                var _res = "";

                if (HasChilds)
                {
                    // One child supplies the address; with several, the getter returns an empty
                    // string instead of choosing one.
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).IP;
                    else
                        _res = "";
                }
                else
                    _res = _IP;

                return _res;
            }
            set
            {
                if (_IP != value)
                {
                    _IP = value;
                    // Unlike the single-value areas, propagation happens only when there is
                    // exactly one child. With several children, only this instance changes.
                    if (HasChilds)
                        if (Childs.Count == 1)
                            ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).IP = value;

                    OnPropertyChanged("IP");
                }
            }
        }

        public String NetMaskIP
        {
            get
            {
                var _res = "";

                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).NetMaskIP;
                    else
                        _res = "";
                }
                else
                    _res = _NetMaskIP;

                return _res;
            }
            set
            {
                if (_NetMaskIP != value)
                {
                    _NetMaskIP = value;
                    if (HasChilds)
                        if (Childs.Count == 1)
                            ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).NetMaskIP = value;


                    OnPropertyChanged("NetMaskIP");
                }
            }
        }

        public Int32 TCPPort
        {
            get
            {
                // Starts at -1, which is also what several children produce, so that value marks
                // an ambiguous group.
                var _res = -1;

                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).TCPPort;
                    else
                        _res = -1;
                }
                else
                    _res = _TCPPort;

                return _res;
            }
            set
            {
                if (_TCPPort != value)
                {
                    _TCPPort = value;
                    if (HasChilds)
                        if (Childs.Count == 1)
                            ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).TCPPort = value;


                    OnPropertyChanged("TCPPort");
                }
            }
        }

        public Int32 PacketReceptionTimeoutSec
        {
            get
            {
                // With several children the timeout reads as 0 rather than any child's value.
                var _res = 0;

                if (HasChilds)
                {
                    if (Childs.Count == 1)
                        _res = ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).PacketReceptionTimeoutSec;
                    else
                        _res = 0;
                }
                else
                    _res = _PacketReceptionTimeoutSec;

                return _res;
            }
            set
            {
                if (value != _PacketReceptionTimeoutSec)
                {
                    _PacketReceptionTimeoutSec = value;
                    if (HasChilds)
                        if (Childs.Count == 1)
                            ((TELREVEXWriteEthernetConnectionSettingsArgs)Childs[0]).PacketReceptionTimeoutSec = value;

                    OnPropertyChanged("PacketReceptionTimeoutSec");
                }
            }
        }


        public override bool FromXElement(XElement pArgs)
        {
            bool _res = false;

            try
            {
                XElement _myElem = pArgs;
                // Accepts the class element or a parent containing it.
                if (!pArgs.Name.LocalName.Equals(ClassName))
                    _myElem = pArgs.Element(ClassName);

                // The (String) conversion yields null for a missing element instead of throwing,
                // while the (Int32) conversion for TCPPort throws. Properties are assigned in
                // order, so a failure on TCPPort leaves IP and NetMaskIP already changed when
                // false is returned.
                IP = (String)_myElem.Element("IP");
                NetMaskIP = (String)_myElem.Element("NetMaskIP");
                TCPPort = (Int32)_myElem.Element("TCPPort");
                // An absent timeout element falls back to 30 instead of throwing.
                PacketReceptionTimeoutSec = _myElem.Element("PacketReceptionTimeoutSec") != null ? (Int32)_myElem.Element("PacketReceptionTimeoutSec") : 30;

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
                    new XElement("IP", _IP),
                    new XElement("NetMaskIP", _NetMaskIP),
                    new XElement("TCPPort", _TCPPort),
                    new XElement("PacketReceptionTimeoutSec", _PacketReceptionTimeoutSec)
                    );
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
                // Each string is rebuilt from empty. The four bytes are printed in decimal and
                // joined with a dot between them but not after the last.
                _IP = "";
                var _myDPBArray = pTELREVEXResult.GetSubByteArray(0, 4);
                for (int _i = 0; _i < _myDPBArray.Length; _i++)
                {
                    _IP += _myDPBArray.GetValue(_i).ToString();
                    if (_i != _myDPBArray.Length - 1)
                        _IP += ".";
                }

                _NetMaskIP = "";
                _myDPBArray = pTELREVEXResult.GetSubByteArray(4, 4);
                for (int _i = 0; _i < _myDPBArray.Length; _i++)
                {
                    _NetMaskIP += _myDPBArray.GetValue(_i).ToString();
                    if (_i != _myDPBArray.Length - 1)
                        _NetMaskIP += ".";
                }

                // Port comes from two bytes at offset 8, and the timeout from the single byte at
                // offset 10. Both are assigned to fields, so no change notification is raised.
                _TCPPort = pTELREVEXResult.GetIntFromSubByteArray(8, 2);
                _PacketReceptionTimeoutSec = pTELREVEXResult.GetIntFromSubByteArray(10, 1);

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
                // Each dotted part is parsed as a decimal integer and cast to a byte. The address
                // fills slots 0 to 3 and the mask fills slots 4 to 7.
                var _myDPBArray = _IP.Split('.');
                for (int _i = 0; _i < _myDPBArray.Length; _i++)
                    pArgs.ByteArray[_i] = (Byte)int.Parse(_myDPBArray.GetValue(_i).ToString());

                _myDPBArray = _NetMaskIP.Split('.');
                for (int _i = 0; _i < _myDPBArray.Length; _i++)
                    pArgs.ByteArray[_i + 4] = (Byte)int.Parse(_myDPBArray.GetValue(_i).ToString());

                // Port and timeout use the same offsets and widths as the read, completing the
                // 11-byte layout.
                pArgs.SetIntInSubByteArray(_TCPPort, 8, 2);
                pArgs.SetIntInSubByteArray(_PacketReceptionTimeoutSec, 10, 1);
            }
            catch (Exception ex)
            {
                // Errors are logged before being rethrown, so the caller still sees the failure.
                _Log.Error("Runtime error", ex);
                throw;
            }
        }

        public override int TELREVEXAddress
        {
            get { return 427; }
        }

        public override int SAETNOfBytes
        {
            // 4 address bytes, 4 mask bytes, 2 port bytes and 1 timeout byte give 11.
            get { return 11; }
        }

        public E_TelrevexSTMEEPromSections EEPromSection
        {
            // Belongs to a different EEPROM section than the single-value areas, which use
            // DISPENSER_GENERIC_ARGS.
            get { return E_TelrevexSTMEEPromSections.CONTROLLER_CONFIGURATION; }
        }
    }
}
