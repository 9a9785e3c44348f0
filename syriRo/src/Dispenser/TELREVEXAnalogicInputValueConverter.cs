using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using velveVex;
using hStorageManagementPCL;

namespace syriRo.Dispenser
{
    /// <summary>
    /// Representa un item del conversor de temperatura analogico
    /// </summary>
    public class TELREVEXAnalogicInputValueConverterItem
    {
        ILog _Log;

        public TELREVEXAnalogicInputValueConverterItem()
        {
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Temperatura (°C) del valor
        /// </summary>
        public int Temperature { get; set; }
        /// <summary>
        /// Valor binario correspondiente a la temperatura
        /// </summary>
        public int Bit { get; set; }

        /// <summary>
        /// Obtiene el item en formato XML
        /// </summary>
        public XElement ToXElement()
        {
            // Returns null if building the element fails, so callers must check before adding it
            // to a document.
            XElement result = null;

            try
            {
                result = new XElement("Value", 
                    new XElement("Temperature", Temperature),
                    new XElement("Bit", Bit));
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
            }

            return result;
        }

        /// <summary>
        /// Obtiene el item a partir del XML
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool res = false;

            try
            {
                XElement xEValue = pArgs;
                // Accepts either a Value element itself or a parent that contains one. If neither
                // holds, the null element throws and the method returns false.
                if (!pArgs.Name.LocalName.Equals("Value")){
                    xEValue = pArgs.Element("Value");
                }

                // The explicit int casts throw on a missing or non-numeric child; Temperature may
                // already be set when Bit fails.
                Temperature = (int)xEValue.Element("Temperature");
                Bit = (int)xEValue.Element("Bit");
                res = true;
            }
            catch (Exception exc)
            {
                _Log.Error("Runtime error", exc);
                res = false;
            }

            return res;
        }
    }

    /// <summary>
    /// Representa un conversor de valores de entrada analogica a Temperatura de cartucho
    /// </summary>
    public class TELREVEXAnalogicInputValueConverter
    {
        ILog _Log;

        public List<TELREVEXAnalogicInputValueConverterItem> Items = new List<TELREVEXAnalogicInputValueConverterItem>();
        
        public TELREVEXAnalogicInputValueConverter(){
            _Log = LogManager.GetLogger(GetType().Name);
        }

        /// <summary>
        /// Carga los valores de conversion desde un archivo XML
        /// </summary>
        /// <param name="pXMLFilePath">Direccion del archivo en el que estan contenidos los valores</param>
        public bool LoadFromXDocument(string pXMLFilePath)
        {
            bool res = true;
            if (Common.ExistsFile(pXMLFilePath))
            {
                using (System.IO.TextReader textReader = Common.GetStreamReader(pXMLFilePath))
                {
                    try
                    {
                        XDocument doc = XDocument.Load(textReader);
                        var tmpItems = new List<TELREVEXAnalogicInputValueConverterItem>();                        

                        // Every child of AnalogData is treated as an entry whatever its name. A
                        // missing AnalogData root throws, which is logged and returns false while
                        // leaving the previous Items untouched.
                        foreach (var value in doc.Element("AnalogData").Elements())
                        {
                            tmpItems.Add(new TELREVEXAnalogicInputValueConverterItem());
                            if (!tmpItems.Last().FromXElement(value))
                            {
                                res = false;
                            }
                        }

                        // Items is replaced only when the whole document was read without an
                        // exception, and then sorted by ascending temperature. Entries that failed
                        // to parse are still kept, with whatever values they held, and the method
                        // returns false for them.
                        Items = tmpItems.OrderBy(item => item.Temperature).ToList();

                    }
                    catch (Exception exc)
                    {
                        _Log.Error("Runtime error", exc);
                        res = false;
                    }
                }
            }
            else
            {
                _Log.Warn(string.Format("Unable to load the file '{0}' (doesn't exist).", pXMLFilePath));
                // A missing file is reported by a warning and false; Items stays as it was.
                res = false;
            }

            return res;
        }
    }
}
