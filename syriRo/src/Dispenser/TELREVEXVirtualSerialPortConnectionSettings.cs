/*
 * Keeps the serial or virtual serial port settings for a board: a port name, an autodetect switch
 * and a receive timeout. Changes to PortName also announce IsPortNameValid, which is recomputed
 * from the name on every read. ToXElement and FromXElement round-trip the port name and the
 * autodetect switch. ReceiveTimeout is not part of the element and keeps its in-memory value
 * across a load.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;
using velveVex;
using hTELREVEXConnectionHelper;

namespace syriRo.Dispenser
{
    public class TELREVEXVirtualSerialPortConnectionSettings : hStorableBaseItem
        , ISAETVirtualSerialPortConnectionSettings
    {
        private TELREVEXBoardConnectionSettings _Parent;
        private string _PortName = "COM1";
        private bool _AllowAutodetect = true;
        private int _ReceiveTimeout = 300;
        public TELREVEXVirtualSerialPortConnectionSettings() : base()
        {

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
        /// nombre del virtual serial port o serial port a utilizar
        /// </summary>
        public string PortName
        {
            get
            {
                return this._PortName;
            }
            set
            {
                if (this._PortName != value)
                {
                    this._PortName = value;
                    OnPropertyChanged(nameof(PortName));
                    // IsPortNameValid has no backing field, so bindings only refresh it when this
                    // notification is raised.
                    OnPropertyChanged(nameof(IsPortNameValid));
                }
            }
        }

        /// <summary>
        /// Valid means the name starts with COM (case-sensitive) followed by an integer above zero.
        /// COM3 gives 3 and is valid, COM0 gives 0 and is not, and COMX or a bare COM fail to
        /// parse, leave id at 0 and are rejected. int.Parse accepts surrounding whitespace and a
        /// sign, so COM 3 also passes.
        /// </summary>
        public bool IsPortNameValid
        {
            get
            {
                bool oRes = false;
                try
                {
                    if (!string.IsNullOrEmpty(PortName) && PortName.StartsWith("COM"))
                    {
                        string str = PortName.Substring(3, PortName.Length - 3);
                        int id = 0;
                        try
                        {
                            // A parse failure is swallowed so that id stays 0 and the check below
                            // reports the name as invalid.
                            id = int.Parse(str);
                        }
                        catch
                        {
                        }
                        if (id > 0)
                            oRes = true;
                    }
                } catch (Exception e)
                {
                    _Log.Error("Runtime error", e);
                    oRes = true;
                }
                return oRes;
            }
        }

        public bool AllowAutodetect
        {
            get
            {
                return this._AllowAutodetect;
            }
            set
            {
                if (this._AllowAutodetect != value)
                {
                    this._AllowAutodetect = value;
                    OnPropertyChanged(nameof(AllowAutodetect));
                }
            }
        }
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


        public override XElement ToXElement()
        {
            XElement oRes = null;
            try
            {
                oRes = new XElement(ClassName,
                                        new XElement("PortName", _PortName)
                                        , new XElement("AllowAutodetect", _AllowAutodetect)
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

                // A missing PortName element yields null, which IsPortNameValid treats as invalid.
                // A missing AllowAutodetect element makes the bool cast throw, so the load returns
                // false with PortName already applied.
                PortName = (string)x.Element("PortName");
                AllowAutodetect = (bool)x.Element("AllowAutodetect");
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
            // Returns only the port name, matching the Ethernet settings' address:port form used
            // for display.
            return string.Format("{0}", _PortName);
        }
    }
}
