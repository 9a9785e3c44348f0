using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace hStorageManagementPCL
{
    /// <summary>
    /// <para> Información de una condición avanzada aplicada sobre un dato. Una condición aplicada sobre un dato puede producir una alerta y/o el bloqueo del valor e incluso debe poder queda registrada al cntrario que un evento generico (por ej. guardar el fichero). </para>
    /// <para>Existe un gestor centralizado que se encarga de gestionar estos eventos que lo hemos desarrollado con estos objetivos.</para>
    /// </summary>
    public class hAdvancedDataValidationThreshold : hSynchronizableBaseItem, IXElementSerializableItem
    {
        private hAdvancedDataValidationItem _Parent;

        /// <summary>Valor mínimo</summary>
        public string MinValue { get; set; } = "";

        /// <summary>Valor máximo</summary>
        public string MaxValue { get; set; } = "";

        /// <summary>Acción a realizar</summary>
        public E_AdvancedDataValidationThresholdRequiredActionType ActionType { get; set; }

        /// <summary>Mensaje a mostrar</summary>
        public string CustomMessage { get; internal set; } = "";

        /// <summary>Mensaje a mostrar (codigo para obtener el texto traducido)</summary>
        public string CustomMessageTranslationCode { get; internal set; } = "";

        /// <summary>Ids de los parámetros con los que realizar la evaluación</summary>
        public List<string> CustomData { get; set; }


        #region Constructor

        /// <summary>Constructor de la clase</summary>
        public hAdvancedDataValidationThreshold(hAdvancedDataValidationItem pParent) : base()
        {
            _Parent = pParent;
        }
        #endregion

        #region Load / Save
        /// <summary>Función que devuelve si la carga ha sido correcta o no.</summary>
        /// <param name="pArgs">Objeto guardado en formato XML</param>
        public bool FromXElement(XElement pArgs)
        {
            bool _Return = false;
            try
            {
                XElement _T = pArgs;
                // Accepts either the element itself or a parent that contains it, so both nested
                // and direct XML shapes load.
                if (!pArgs.Name.LocalName.Equals(ClassName)) _T = pArgs.Element(ClassName);
                var _XElement = _T.Element("MinValue");
                // Both "." and "," are replaced by the current culture separator so "1.5" and
                // "1,5" parse the same; a value with thousands separators will turn them into
                // decimal points as well.
                if (_XElement != null) MinValue = (_XElement.Value).Replace(".", _Parent.CurrentCultureSeparatorChar).Replace(",", _Parent.CurrentCultureSeparatorChar);
                _XElement = _T.Element("MaxValue");
                if (_XElement != null) MaxValue = (_XElement.Value).Replace(".", _Parent.CurrentCultureSeparatorChar).Replace(",", _Parent.CurrentCultureSeparatorChar);
                try
                {
                    // A missing or unknown ActionType leaves the current value (None by default)
                    // instead of failing the whole load.
                    ActionType = (E_AdvancedDataValidationThresholdRequiredActionType)Enum.Parse(typeof(E_AdvancedDataValidationThresholdRequiredActionType), _T.Element("ActionType").Value);
                }
                catch { } //En caso de error utiliza el valor por defecto
                _XElement = _T.Element("CustomMessage");
                if (_XElement != null) CustomMessage = _XElement.Value;
                _XElement = _T.Element("CustomMessageTranslationCode");
                if (_XElement != null) CustomMessageTranslationCode = _XElement.Value;
                _XElement = _T.Element("CustomData");
                if (_XElement != null)
                {
                    // CustomData stays null when the element is absent, and ToXElement then omits
                    // it, so absence round-trips.
                    CustomData = new List<string>();
                    foreach (var _item in _XElement.Elements())
                        CustomData.Add(_item.Value);
                }
                _Return = true;
            }
            catch (Exception ex)
            {
                _Return = false;
                _Log.Error("Runtime error", ex);
            }
            // => Nota: En caso de error los datos que hubiera se mantienen tal y como hubieran quedaron
            return _Return;
        }

        /// <summary>
        /// Función que devuelve el objeto en formato XML
        /// </summary>               
        public XElement ToXElement()
        {
            XElement _Return = null;
            try
            {
                _Return = new XElement(ClassName,
                    new XElement("MinValue", MinValue),
                    new XElement("MaxValue", MaxValue),
                    new XElement("ActionType", ActionType),
                    new XElement("CustomMessage", CustomMessage),
                    new XElement("CustomMessageTranslationCode", CustomMessageTranslationCode)
                    );
                // Each entry is written as an "Item" element; FromXElement reads any child names,
                // so the name is not checked on load.
                if (CustomData != null) _Return.Add(new XElement("CustomData", CustomData.Select(item => new XElement("Item", item))));
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                _Return = null;
            }
            return _Return;
        }
        #endregion
    }
}
