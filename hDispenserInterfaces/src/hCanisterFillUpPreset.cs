/*
 * Describes one named fill-up preset, a volume in millilitres with an optional barcode, that
 * belongs to a preset collection through Parent. It reads and writes itself as an XML element
 * named after ClassName. Setters notify listeners only on real changes.
 */
using System;
using System.Xml.Linq;
using hStorageManagementPCL;

namespace hDispenserInterfaces
{
    public class hCanisterFillUpPreset :hSynchronizableBaseItem, ICanisterFillUpPreset
    {
        /// <summary>
        /// Name and Barcode start as "", while AmountMl starts at 0.
        /// </summary>
        private string _Name = "";
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private double _AmountMl;
        public double AmountMl
        {
            get
            {
                return _AmountMl;
            }
            set
            {
                if (_AmountMl != value)
                {
                    _AmountMl = value;
                    OnPropertyChanged("AmountMl");
                }
            }
        }
        private string _Barcode= "";
        public string Barcode
        {
            get
            {
                return _Barcode;
            }
            set
            {
                if (_Barcode != value)
                {
                    _Barcode = value;
                    OnPropertyChanged("Barcode");
                }
            }
        }
        private ICanisterFillUpPresets _Parent;

        public ICanisterFillUpPresets Parent
        {
            get
            {
                return _Parent;
            }
            set
            {

                if (value != _Parent)
                {
                    _Parent = value;
                    OnPropertyChanged("Parent");
                }
            }
        }

        #region Serialization

        /// <summary>
        /// Accepts either the ClassName element itself or a parent holding it. Name and Barcode are
        /// read through .Value, so a missing element throws and the method returns false. A value
        /// read before the failure stays assigned.
        /// </summary>
        public bool FromXElement(XElement pArgs)
        {
            bool result = false;
            try
            {
                XElement lContentForLocalName = pArgs;
                if (pArgs.Name.LocalName.Equals(ClassName) == false)
                {
                    lContentForLocalName = pArgs.Element(ClassName);
                }
                Name = lContentForLocalName.Element("Name").Value;
                // The explicit double cast parses the element text and throws on a missing or
                // non-numeric element.
                AmountMl = (double)lContentForLocalName.Element("AmountMl");
                Barcode = lContentForLocalName.Element("Barcode").Value;
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                _Log.Error("Runtime error", ex);
            }
            return result;
        }

        /// <summary>
        /// Produces the element layout that FromXElement expects; it returns null if construction
        /// fails.
        /// </summary>
        public XElement ToXElement()
        {
            XElement xSerializedObject = null;
            try
            {
                xSerializedObject =

                    new XElement(ClassName,

                        new XElement("Name", Name),
                        new XElement("AmountMl", AmountMl),
                        new XElement("Barcode", Barcode)
               );
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                xSerializedObject = null;
            }
            return xSerializedObject;
        }
        #endregion

    }
}
