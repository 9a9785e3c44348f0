/*
 * Maps Modbus addresses, given as GARDENIAAddress, to board addresses, given as TELREVEXAddress.
 * The list is stored in an XML file, and a separate Info_ file holds the address offset and the
 * board index address. LoadAll deserializes a new list from XMLFullFileName, reads its info from
 * XMLInfoFullFileName when that file exists, then copies both into this instance; SaveAll writes
 * the same two files. The path properties are XmlIgnore, so they are not saved. Lookups go through
 * GetItemFromGARDENIA, which matches on address and word count and shows a message box when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace HERO_MPUSBDrv 
{
    public class TELREVEXAddressConverterList : List<TELREVEXAddressConverter>
    {
        private string _XMLPath = "";
        private string _XMLFileName = "";
        /// <summary>
        /// Starts as a default object, so AddressesOffset is 0 and BoardIndexAddress is a zeroed
        /// address until a load replaces it.
        /// </summary>
        TELREVEXAddressesInformation _AddressesInfo = new TELREVEXAddressesInformation();

        #region Constructors...

        public TELREVEXAddressConverterList() { }

        /// <summary>
        /// Loads from the application's startup folder using the fixed file name
        /// TELREVEXAddressConverter.xml.
        /// </summary>
        public TELREVEXAddressConverterList(bool pLoadData) : 
            this(Application.StartupPath, "TELREVEXAddressConverter.xml", pLoadData) { }

        public TELREVEXAddressConverterList(string pXMLPath, string pXMLFileName, bool pLoadData)
        {
            _XMLPath = pXMLPath;
            _XMLFileName = pXMLFileName;
            // When pLoadData is false, the list stays empty until LoadAll is called. The
            // constructor ignores LoadAll's return value, so a failed load is not reported here.
            if (pLoadData)
            {
                LoadAll();
            }
        }
        #endregion

        #region Properties...

        /// <summary>
        /// XmlSerializer writes only the items of a List-derived type, so this property is saved
        /// and loaded through the separate info file instead.
        /// </summary>
        public TELREVEXAddressesInformation AddressesInfo
        {
            get { return _AddressesInfo; }
            set { _AddressesInfo = value; }
        }


        [XmlIgnore()]
        public string XMLPath
        {
            get { return _XMLPath; }
            set { _XMLPath = value; }
        }

        [XmlIgnore()]
        public string XMLFileName
        {
            get { return _XMLFileName; }
            set { _XMLFileName = value; }
        }

        [XmlIgnore()]
        public string XMLFullFileName
        {
            get {
                return _XMLPath + "\\" + _XMLFileName; 
            }
        }

        [XmlIgnore()]
        public string XMLInfoFullFileName
        {
            get
            {
                // The info file sits beside the main file with an Info_ prefix, for example
                // C:\App\Info_TELREVEXAddressConverter.xml.
                return _XMLPath + "\\Info_" + _XMLFileName;
            }
        }
        #endregion

        #region Private & Public Methods...
        /// <summary>
        /// Scans from the start and stops at the first item whose Modbus address and word count
        /// both match, so among duplicates the earliest entry wins. On a miss it shows a warning
        /// box and returns null, which callers must handle.
        /// </summary>
        public TELREVEXAddressConverter GetItemFromGARDENIA(int pAddressModBus, int pNumberOfWords)
        {
            TELREVEXAddressConverter item = null;

            try
            {
                bool vFind = false;
                for (int i = 0; i < this.Count && !vFind; i++)
                {
                    if (this[i].GARDENIA.AddressModBus == pAddressModBus &&
                        this[i].GARDENIA.NumberOfWords == pNumberOfWords)
                    {
                        vFind = true;
                        item = this[i];
                    }
                }
            }
            catch { item = null; }

            if (item == null)
            {
                MessageBox.Show("Failed to find Address " + pAddressModBus.ToString(), "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);              
            }
            
            return item;
        }

        public TELREVEXAddressConverter GetItemFromGARDENIA(GARDENIAAddress pGARDENIA)
        {
            return GetItemFromGARDENIA(pGARDENIA.AddressModBus, pGARDENIA.NumberOfWords);
        }
        
        public TELREVEXAddressConverter GetItemFromGARDENIA(int pAddressModBus)
        {
            // Two words is the default word count, matching the default of
            // GARDENIAAddress.NumberOfWords.
            return GetItemFromGARDENIA(pAddressModBus, 2);
        }



        /// <summary>
        /// in caso di eccezione imposto il valore di ritorno a false
        /// </summary>
        /// <returns></returns>
        public bool LoadAll()
        {
            bool vRet = false;

            try
            {
                // Clearing first means a failed load leaves the list empty rather than holding the
                // previous items, while AddressesInfo keeps its previous value.
                this.Clear();

                if (this.XMLFullFileName != "")
                {
                    if (File.Exists(this.XMLFullFileName))
                    {
                        // The data is read into a separate list because the deserializer creates a
                        // new instance; CloneInfoFrom then moves its contents into this one.
                        XmlSerializer serializer = new XmlSerializer(this.GetType());
                        StreamReader file = new StreamReader(this.XMLFullFileName);
                        TELREVEXAddressConverterList vToLoad;
                        try
                        {
                            vToLoad = (TELREVEXAddressConverterList)serializer.Deserialize(XmlReader.Create(file));

                            try
                            {
                                // The info file is optional: if it is missing or fails to parse,
                                // the loaded list keeps a default AddressesInfo with offset 0.
                                if (File.Exists(this.XMLInfoFullFileName))
                                {
                                    serializer = new XmlSerializer(this.AddressesInfo.GetType());
                                    StreamReader vInfoFile = new StreamReader(this.XMLInfoFullFileName);
                                    vToLoad.AddressesInfo = (TELREVEXAddressesInformation)serializer.Deserialize(XmlReader.Create(vInfoFile));
                                    vInfoFile.Close();
                                }
                            }
                            catch 
                            { 

                            }

                            // Runs only after the main file has parsed, so the info file cannot
                            // change this list's offset unless the main file is valid too.
                            this.CloneInfoFrom(vToLoad);

                        }
                        catch 
                        {
                            file.Close();
                            return false;
                        }
                        
                        file.Close();
                    }

                    // This is reached whenever the path is non-empty and deserialization did not
                    // fail, so true is returned even when the file does not exist.
                    vRet = true;
                }
            }
            catch { vRet = false; }

            return vRet;
        }

        /// <summary>
        /// Aggiorna le AddressInfo e aggiunge tutti gli Item a questa List dalla List passata come parametro
        /// </summary>
        /// <param name="pLoad"></param>
        private void CloneInfoFrom(TELREVEXAddressConverterList pLoad) 
        {
            try
            {
                // The info object is shared with pLoad, not copied. Items are appended after any
                // existing ones, so a caller that did not clear first would get both sets.
                _AddressesInfo = pLoad.AddressesInfo;
            
                for (int i = 0; i < pLoad.Count; i++)
                {
                    this.Add(pLoad[i]);
                }
            }
            catch (Exception ex) { throw ex; }
        }

        /// <summary>
        /// in caso di eccezione imposto il valore di ritorno a false
        /// </summary>
        /// <returns></returns>
        public bool SaveAll()
        {
            // Writes the item list first and the info file second; if the second write throws, the
            // first file has already been replaced and false is returned.
            bool vRet = false;

            try
            {
                if (this.XMLFullFileName != "")
                {
                    XmlSerializer serializer = new XmlSerializer(this.GetType());
                    StreamWriter file = new StreamWriter(this.XMLFullFileName);
                    serializer.Serialize(file, this);
                    file.Close();

                    serializer = new XmlSerializer(this.AddressesInfo.GetType());
                    file = new StreamWriter(this.XMLInfoFullFileName);
                    serializer.Serialize(file, this.AddressesInfo);
                    file.Close();

                    vRet = true;
                }

            }
            catch { vRet = false; }

            return vRet;
        }

        #endregion
    }

    /// <summary>
    /// Settings for the whole map rather than one entry: an offset the redirector adds to board
    /// addresses on register reads and writes, and the address the board index is read from.
    /// </summary>
    public class TELREVEXAddressesInformation
    {
        #region Private variables...
        TELREVEXAddress _BoardIndexAddress = new TELREVEXAddress();
        int _AddressesOffset;
        #endregion

        #region Properties...
        public int AddressesOffset
        {
            get { return _AddressesOffset; }
            set { _AddressesOffset = value; }
        }

        public TELREVEXAddress BoardIndexAddress
        {
            get { return _BoardIndexAddress; }
            set { _BoardIndexAddress = value; }
        }
        #endregion
    }

    /// <summary>
    /// One map entry pairing a Modbus address with a board address; the lookup does not read
    /// Description, which only travels through the XML file.
    /// </summary>
    public class TELREVEXAddressConverter
    {
        #region Private variables...
        private GARDENIAAddress _GARDENIA = new GARDENIAAddress();
        private TELREVEXAddress _TELREVEX = new TELREVEXAddress();
        string _Description = "";
        #endregion

        #region Properties...
        public GARDENIAAddress GARDENIA
        {
            get { return _GARDENIA; }
            set { _GARDENIA = value; }
        }
        public TELREVEXAddress TELREVEX
        {
            get { return _TELREVEX; }
            set { _TELREVEX = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        #endregion

        #region Constructors...
        public TELREVEXAddressConverter() { }
        #endregion
    }

    public class GARDENIAAddress
    {
        #region Private variables...
        int _AddressModBus;
        /// <summary>
        /// A deserialized entry without a NumberOfWords element keeps 2.
        /// </summary>
        int _NumberOfWords = 2;
        #endregion

        #region Properties...
        public int AddressModBus
        {
            get { return _AddressModBus; }
            set { _AddressModBus = value; }
        }

        public int NumberOfWords
        {
            get { return _NumberOfWords; }
            set { _NumberOfWords = value; }
        }
        #endregion

        #region Constructors...

        public GARDENIAAddress() { }

        #endregion

    }

    public class TELREVEXAddress
    {
        #region Protected variables...
        /// <summary>
        /// The board address is three bytes: low, high and upper. Only low and high make up
        /// Address; AddressU is sent as a separate packet field.
        /// </summary>
        protected byte _AddressL;
        protected byte _AddressH;
        protected byte _AddressU;
        /// <summary>
        /// Byte count read from or written to this register; reads copy at most four of the
        /// returned bytes.
        /// </summary>
        protected byte _DataLenght;
        #endregion

        #region Properties...
        public byte AddressL
        {
            get { return _AddressL; }
            set { _AddressL = value; }
        }
        public byte AddressH
        {
            get { return _AddressH; }
            set { _AddressH = value; }
        }
        public byte AddressU
        {
            get { return _AddressU; }
            set { _AddressU = value; }
        }
        public byte DataLenght
        {
            get { return _DataLenght; }
            set { _DataLenght = value; }
        }

        /// <summary>
        /// Excluded from XML because AddressL and AddressH already hold the same value.
        /// </summary>
        [XmlIgnore()]
        public int Address
        {
            // Combines the bytes low byte first, e.g. AddressL 0x44 and AddressH 0x01 give 0x0144.
            get { return _AddressL + 256 * _AddressH; }
            set
            {
                try
                {
                    // Only the two lowest bytes are kept, e.g. 0x12345 becomes 0x2345 and -1
                    // becomes 65535. The reverse on big-endian hosts puts the low byte at index 0.
                    byte[] vBytes = BitConverter.GetBytes(value);
                    if (!BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(vBytes);
                    }
                    _AddressL = vBytes[0];
                    _AddressH = vBytes[1];
                }
                catch (Exception ex) { throw ex; }
            }
        }
        #endregion

        #region Constructors...

        public TELREVEXAddress() { }

        #endregion
    }
}
