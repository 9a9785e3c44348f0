/*
 * Stores the network parameters for reaching a board over TCP: address, subnet mask, port, a reply
 * timeout and a discovery timeout, plus validity flags that this class only stores and notifies.
 * Setting the address or mask raises a change flag, IPOrSubnetChanged, which stays set until
 * FromXElement finishes loading or ResetIPChangedFlag is called, so callers can tell edited
 * network settings from loaded ones. The time unit properties are resolved lazily through the
 * Parent chain up to the object that owns BaseUnits, and they are cached once found. ToXElement
 * and FromXElement round-trip the five values, using defaults for the two timeouts when an element
 * lacks them.
 */
using System;
using System.Xml.Linq;
using velveVex;
using hStorageManagementPCL;
using hUnitConverter;
using hTELREVEXConnectionHelper;

namespace syriRo.Dispenser
{
    public class TELREVEXEthernetConnectionSettings : hStorableBaseItem
        , ISAETEthernetConnectionSettings
    {
        private string _IPAddress = "192.168.1.80";
        private int _TCPPort = 56789;
        /// <summary>
        /// Set by the IPAddress and SubnetMask setters only on a real change; assigning the same
        /// value leaves it untouched.
        /// </summary>
        private bool _IPOrSubnetChanged;
        private string _SubnetMask = "255.255.0.0";
        private TELREVEXBoardConnectionSettings _Parent;
        private bool _IsSubnetMaskAddressValid = true;
        private bool _IsIPAddressValid = true;
        private IUnit _TimeOutUnit;
        private int _ReceiveTimeout = 300;
        private IUnit _SecUnit;
        private int _PacketReceptionTimeoutSec = 30;
        public TELREVEXEthernetConnectionSettings() : base()
        {
        }
        /// <summary>
        /// Read-only from outside; it is cleared through ResetIPChangedFlag or at the end of a
        /// successful FromXElement.
        /// </summary>
        public bool IPOrSubnetChanged
        {
            get { return _IPOrSubnetChanged; }
        }


        public TELREVEXBoardConnectionSettings Parent
        {
            get { return this._Parent; }

            set

            {
                if (this._Parent != value)
                {
                    this._Parent = value;
                    OnPropertyChanged(nameof(Parent));

                }
            }
        }

        /// <summary>
        /// dirección ip de la placa
        /// </summary>
        public string IPAddress
        {
            get
            {
                return this._IPAddress;
            }
            set
            {
                if (this._IPAddress != value)
                {
                    this._IPAddress = value;
                    OnPropertyChanged(nameof(IPAddress));
                    // The flag is set after the notification, so a handler reacting to the
                    // IPAddress change still sees the previous flag value.
                    _IPOrSubnetChanged = true;
                }
            }
        }

        /// <summary>
        /// Not computed from IPAddress: it keeps whatever value was last assigned and starts as
        /// true.
        /// </summary>
        public bool IsIPAddressValid
        {
            get { return _IsIPAddressValid; }
            set
            {
                if (value != _IsIPAddressValid)
                {
                    _IsIPAddressValid = value;
                    OnPropertyChanged(nameof(IsIPAddressValid));
                }
            }
        }

        /// <summary>
        /// puerto tcp al que escuchara la placa
        /// </summary>
        public int TCPPort
        {
            get
            {
                return this._TCPPort;
            }
            set
            {
                if (this._TCPPort != value)
                {
                    this._TCPPort = value;
                    OnPropertyChanged(nameof(TCPPort));
                }
            }
        }



        /// <summary>
        /// subnetmask del dispositivo
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return this._SubnetMask;
            }
            set
            {
                if (this._SubnetMask != value)
                {
                    this._SubnetMask = value;
                    OnPropertyChanged(nameof(SubnetMask));
                    _IPOrSubnetChanged = true;
                }
            }
        }
        public bool IsSubnetMaskAddressValid
        {
            get { return _IsSubnetMaskAddressValid; }
            set
            {
                if (value != _IsSubnetMaskAddressValid)
                {
                    _IsSubnetMaskAddressValid = value;
                    OnPropertyChanged(nameof(IsSubnetMaskAddressValid));
                }
            }
        }

        /// <summary>
        /// tiempo máximo que se espera que la placa conteste
        /// </summary>
        public int ReceiveTimeout
        {
            get
            {
                return this._ReceiveTimeout;
            }
            set
            {
                if (value != this._ReceiveTimeout)
                {
                    this._ReceiveTimeout = value;
                    OnPropertyChanged(nameof(ReceiveTimeout));
                }
            }
        }
        /// <summary>
        /// durante los procesos de descubrimiento de placas, toda placa que no responda en este tiempo será descartada
        /// </summary>
        public int PacketReceptionTimeoutSec
        {
            get { return _PacketReceptionTimeoutSec; }
            set
            {
                if (value != _PacketReceptionTimeoutSec)
                {
                    _PacketReceptionTimeoutSec = value;
                    OnPropertyChanged(nameof(PacketReceptionTimeoutSec));
                }
            }
        }


        public IUnit TimeOutUnit
        {
            get
            {
                IUnit oRes = this._TimeOutUnit;
                if (oRes == null)
                {
                    try
                    {
                        // Each link is checked so an unattached object returns null instead of
                        // throwing. A null result is not cached, so the lookup is retried on the
                        // next read once the object is attached. With the board constructor, the
                        // first hop is the board settings object and the second is its
                        // TELREVEXConnectionSettings owner.
                        if (this._Parent != null && this._Parent.Parent != null && this._Parent.Parent.Parent != null && this._Parent.Parent.Parent.BaseUnits != null)
                        {
                            oRes = this._Parent.Parent.Parent.BaseUnits.MillisecondsUnit;
                            // Once cached, later changes to the parent chain no longer affect the
                            // returned unit.
                            this._TimeOutUnit = oRes;
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Runtime error", e);
                    }
                }
                return oRes;

            }
        }
        /// <summary>
        /// Same lazy lookup and caching as TimeOutUnit, but it resolves the seconds unit.
        /// </summary>
        public IUnit SecUnit
        {
            get
            {
                IUnit oRes = this._SecUnit;
                if (oRes == null)
                {
                    try
                    {
                        if (this._Parent != null && this._Parent.Parent != null && this._Parent.Parent.Parent != null && this._Parent.Parent.Parent.BaseUnits != null)
                        {
                            oRes = this._Parent.Parent.Parent.BaseUnits.SecondsUnit;
                            this._SecUnit = oRes;
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Runtime error", e);
                    }
                }
                return oRes;

            }
        }



        public override XElement ToXElement()
        {
            XElement oRes = null;
            try
            {
                // The validity flags and the change flag are not part of the element, and
                // FromXElement does not touch the validity flags either.
                oRes = new XElement(ClassName,
                                        new XElement("IPAddress", _IPAddress),
                                        new XElement("TCPPort", _TCPPort),
                                        new XElement("SubnetMask", _SubnetMask),
                                        new XElement("ReceiveTimeout", _ReceiveTimeout),
                                        new XElement("PacketReceptionTimeoutSec", _PacketReceptionTimeoutSec)
                                        );
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                oRes = null;
            }
            return oRes;
        }

        public override bool FromXElement(XElement pArgs)
        {
            bool oRes = false;
            try
            {
                XElement x = pArgs;
                if (pArgs.Name.LocalName.Equals(this.ClassName) == false)
                    x = pArgs.Element(ClassName);

                // A missing IPAddress or SubnetMask element yields null through the string cast,
                // while a missing TCPPort element makes the int cast throw, so the load fails
                // after IPAddress has already been applied.
                IPAddress = (string)x.Element("IPAddress");
                TCPPort = (int)x.Element("TCPPort");
                SubnetMask = (string)x.Element("SubnetMask");
                // When their element is absent, these two fall back to 300 and 30, the same values
                // the fields start with; a present but non-numeric value still throws.
                ReceiveTimeout = (x.Element("ReceiveTimeout") != null) ? (int)x.Element("ReceiveTimeout") : 300;
                PacketReceptionTimeoutSec = (x.Element("PacketReceptionTimeoutSec") != null) ? (int)x.Element("PacketReceptionTimeoutSec") : 30;
                // This has to come after the IPAddress and SubnetMask assignments, whose setters
                // raise the flag, so loaded values do not count as edits. If an earlier line
                // throws, the flag is left as those setters set it.
                _IPOrSubnetChanged = false;
                oRes = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                oRes = false;
            }

            return oRes;
        }
        public override string ToString()
        {
            // Produces IPAddress and TCPPort joined by a colon; for example, port 5000 gives the
            // address followed by :5000.
            return string.Format("{0}:{1}", _IPAddress, _TCPPort);
        }

        /// <summary>
        /// Lets a caller clear the flag once it has acted on the new address or mask.
        /// </summary>
        public void ResetIPChangedFlag()
        {
             this._IPOrSubnetChanged = false;
        }
    }
}
