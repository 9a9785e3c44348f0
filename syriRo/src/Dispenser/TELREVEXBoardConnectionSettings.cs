/*
 * Holds how the application reaches one board. A connection type chooses between an Ethernet
 * settings object and a virtual serial port settings object. Both are created in the constructor
 * with a back-reference to this instance and registered as children. Setters raise change
 * notifications only when the value actually differs, and the derived visibility flags are
 * notified together with ConnectionType. ToXElement writes the type, both child elements and the
 * last connection time under one element, and FromXElement reads them back by handing the same
 * element to each child so it can find its own nested element by class name.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;
using velveVex;
using System.Collections.ObjectModel;

namespace syriRo.Dispenser
{
    public class TELREVEXBoardConnectionSettings : hStorableBaseItem
    {
        private TELREVEXConnectionSettings _Parent;
        private E_TELREVEXConnectionType _ConnectionType = E_TELREVEXConnectionType.Ethernet;
        private TELREVEXVirtualSerialPortConnectionSettings _VirtualSerialPortSettings;
        private TELREVEXEthernetConnectionSettings _EthernetSettings;
        private DateTime _LastConnection = DateTime.MinValue;

        public TELREVEXBoardConnectionSettings() : base()
        {

            // Parent must be set on the children because the Ethernet settings resolve their time
            // units by walking Parent three levels up; without it those unit properties return
            // null.
            this._VirtualSerialPortSettings = new TELREVEXVirtualSerialPortConnectionSettings() { Parent = this };
            this._EthernetSettings = new TELREVEXEthernetConnectionSettings() { Parent = this };


            this.AddChild(this._VirtualSerialPortSettings);
            this.AddChild(this._EthernetSettings);
        }
        public TELREVEXConnectionSettings Parent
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
        public E_TELREVEXConnectionType ConnectionType
        {
            get { return this._ConnectionType; }
            set
            {
                if (this._ConnectionType != value)
                {
                    this._ConnectionType = value;
                    OnPropertyChanged(nameof(ConnectionType));
                    // The two visibility flags are computed from _ConnectionType and have no
                    // setters, so their change has to be announced here. For Ethernet only
                    // EthernetVisible is true, for VirtualSerialPort only SerialPortVisible, and
                    // any other value makes both false.
                    OnPropertyChanged(nameof(EthernetVisible));
                    OnPropertyChanged(nameof(SerialPortVisible));
                }

            }
        }

        public bool EthernetVisible
        {
            get { return _ConnectionType == E_TELREVEXConnectionType.Ethernet; }
        }
        public bool SerialPortVisible
        {
            get { return _ConnectionType == E_TELREVEXConnectionType.VirtualSerialPort; }
        }

        public TELREVEXVirtualSerialPortConnectionSettings VirtualSerialPortSettings
        {
            get { return this._VirtualSerialPortSettings; }
            set
            {
                if (this._VirtualSerialPortSettings != value)
                {
                    this._VirtualSerialPortSettings = value;
                    OnPropertyChanged(nameof(VirtualSerialPortSettings));
                }
            }
        }


        public ObservableCollection<string> AvailablePorts
        {
            // Reads through to the owning connection settings object; with no Parent the getter
            // yields null.
            get { return _Parent?.AvailablePorts; }
            set { this._Parent.AvailablePorts = value; }
        }

        public TELREVEXEthernetConnectionSettings EthernetSettings
        {
            get { return this._EthernetSettings; }
            set
            {
                if (this._EthernetSettings != value)
                {
                    this._EthernetSettings = value;
                    OnPropertyChanged(nameof(EthernetSettings));
                }
            }
        }

        public DateTime LastConnection
        {
            get { return this._LastConnection; }
            set
            {
                if (this._LastConnection != value)
                {
                    this._LastConnection = value;
                    OnPropertyChanged(nameof(LastConnection));
                }
            }
        }



        /// <summary>
        /// Internal round-trip accessor: reading serializes the current state via ToXElement, which
        /// is null if that failed, and writing calls FromXElement and ignores its success flag.
        /// </summary>
        internal XElement ParentXElement
        {
            get
            {
                return this.ToXElement();
            }

            set
            {
                FromXElement(value);
            }
        }

        public override XElement ToXElement()
        {
            XElement oRes = null;
            try
            {
                // Child elements are nested directly under this class's element, which is the
                // shape the children's FromXElement expects when it is handed this element.
                oRes = new XElement(ClassName,
                                        new XElement("ConnectionType", this._ConnectionType),
                                        _EthernetSettings.ToXElement(),
                                        _VirtualSerialPortSettings.ToXElement(),
                                        new XElement("LastConnection", this._LastConnection)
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
                // Accepts either this class's own element or a container holding it as a direct
                // child; a deeper nesting is not found, and the resulting null access is caught
                // below.
                if (pArgs.Name.LocalName.Equals(this.ClassName) == false)
                    x = pArgs.Element(ClassName);

                E_TELREVEXConnectionType tmp = E_TELREVEXConnectionType.Ethernet;
                // Parsing ignores case. Assigning through the ConnectionType setter rather than
                // the field also raises the visibility notifications.
                Enum.TryParse<E_TELREVEXConnectionType>(x.Element("ConnectionType").Value, true, out tmp);
                ConnectionType = tmp;

                _VirtualSerialPortSettings.FromXElement(x);
                // The child object is updated in place, so the property setter would see the same
                // reference and stay silent; the notification is raised explicitly so bindings
                // refresh.
                OnPropertyChanged(nameof(VirtualSerialPortSettings));

                _EthernetSettings.FromXElement(x);
                OnPropertyChanged(nameof(EthernetSettings));

                // The explicit cast throws when LastConnection is missing, so such an element
                // makes the whole load return false even though the type and child settings were
                // already applied.
                LastConnection = (DateTime)x.Element("LastConnection");
                oRes = true;
            }
            catch (Exception e)
            {
                _Log.Error("Runtime error", e);
                oRes = false;
            }

            return oRes;
        }
    }
}
