/*
 * Holds, for one property of one container class, a default value, a logging flag and a list of
 * thresholds, and maps a live value to the first threshold it breaks. FromXElement reads the
 * element and rebuilds the threshold list sorted by action type, descending. ToXElement writes the
 * same element names back out. GetThreshold walks that ordered list, skipping thresholds with no
 * action, parses each threshold's Min/Max text into the value's own type (or into string length
 * bounds) and returns the first threshold the value falls outside. GetManagedDefaultValue adapts
 * the default text to the current culture's decimal separator. Each method except ToString catches
 * exceptions, logs them and returns null or false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.ComponentModel;
using System.Globalization;

namespace hStorageManagementPCL
{
    /// <summary>
    /// <para>Lista de las propiedades a las que se le aplica una condición avanzada.</para>
    /// <para>Una condición aplicada sobre un dato puede producir una alerta y/o el bloqueo del valor e incluso debe poder queda registrada al cntrario que un evento generico (por ej. guardar el fichero). </para>
    /// <para>Existe un gestor centralizado que se encarga de gestionar estos eventos que lo hemos desarrollado con estos objetivos.</para>
    /// </summary>
    public class hAdvancedDataValidationItem : hSynchronizableBaseItem<hAdvancedDataValidationThreshold>, IXElementSerializableItem
    {
        /// <summary>Separador decimal de la cultura actual del sistema</summary>
        public string CurrentCultureSeparatorChar { get => System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }

        /// <summary>Clase que contiene la propiedad</summary>
        public string ContainerClassName { get; set; }

        /// <summary>Propiedad</summary>
        public string PropertyName { get; set; }

        /// <summary>Valor por defecto de la propiedad (caso de no cumplirse ninguna condición)</summary>
        public string DefaultValue { get; set; } = "";

        /// <summary>Indica si se debe registrar el cambio de la propiedad</summary>
        public bool LogPropertyChangedRequired { get; set; } = true;


        #region API Methods        
        /// <summary>Dado un parámetro con un valor devuelve si existe un umbral/default en función de los manejados en la instancia de la clase.</summary>
        /// <param name="pValue">Valor a comprobar</param>
        public hAdvancedDataValidationThreshold GetThreshold(object pValue)
        {
            // The result stays null when the value is null, there are no thresholds, the runtime
            // type has no branch below, no threshold is broken, or a bound fails to parse.
            hAdvancedDataValidationThreshold _Return = null;
            try
            {
                // A null value or an empty threshold list skips all evaluation and returns null.
                if ((pValue != null) && (HasChilds))
                {
                    // Thresholds whose action is None never match. The list keeps the Childs
                    // order, which FromXElement builds highest ActionType first, so the first
                    // match is the highest-ranked action that the value breaks.
                    var _Childs = Childs.Where(item => item.ActionType != E_AdvancedDataValidationThresholdRequiredActionType.None).ToList(); // Filter only thresholds with an action
                    if (_Childs != null)
                    {
                        // Each branch tests the exact boxed runtime type. A boxed short does not
                        // enter the int branch, and types such as byte, float or decimal match no
                        // branch and give null.
                        if (pValue is short)
                        {
                            var _pValue = (short)pValue;
                            // The loop ends at the first threshold that matches, so later
                            // thresholds are never parsed once a result exists.
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                // An empty bound becomes the type's extreme value, which then
                                // serves as the "no bound" marker. A bound written as exactly that
                                // extreme acts the same as an empty one. Text that does not parse
                                // or does not fit in the type throws, is logged, and the method
                                // returns null.
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToInt16(_AdvancedItem.MinValue) : Convert.ToInt16(Int16.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToInt16(_AdvancedItem.MaxValue) : Convert.ToInt16(Int16.MaxValue);
                                // There are four cases: both bounds set, only the minimum set,
                                // only the maximum set, or neither set.
                                if (_TVminValue != Int16.MinValue)
                                {
                                    if (_TVmaxValue != Int16.MaxValue)
                                    {
                                        // The allowed range is inclusive. Example with Min "10"
                                        // and Max "20": 25 or 9 returns this threshold, while 10,
                                        // 15 and 20 go on to the next one.
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        // With only a minimum set, a value strictly below it
                                        // matches. Example with Min "10": 9 matches and 10 does
                                        // not.
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != Int16.MaxValue)
                                    {
                                        // With only a maximum set, a value strictly above it
                                        // matches.
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        // A threshold with both bounds empty matches every value
                                        // of this type that reaches it. Any threshold after it in
                                        // the list is never reached.
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is int)
                        {
                            // This is the same four-case evaluation as the short branch, using
                            // Int32 bounds and Int32 extremes as the "no bound" markers.
                            var _pValue = (int)pValue;
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToInt32(_AdvancedItem.MinValue) : Convert.ToInt32(Int32.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToInt32(_AdvancedItem.MaxValue) : Convert.ToInt32(Int32.MaxValue);
                                if (_TVminValue != Int32.MinValue)
                                {
                                    if (_TVmaxValue != Int32.MaxValue)
                                    {
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != Int32.MaxValue)
                                    {
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is Int64)
                        {
                            // This is the same evaluation using Int64 bounds. Only a boxed long
                            // enters here.
                            var _pValue = (long)pValue;
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToInt64(_AdvancedItem.MinValue) : Convert.ToInt64(Int64.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToInt64(_AdvancedItem.MaxValue) : Convert.ToInt64(Int64.MaxValue);
                                if (_TVminValue != Int64.MinValue)
                                {
                                    if (_TVmaxValue != Int64.MaxValue)
                                    {
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != Int64.MaxValue)
                                    {
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is UInt16)
                        {
                            var _pValue = (ushort)pValue;
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                // For unsigned types the "no bound" marker for the minimum is 0,
                                // so Min "0" acts as no lower bound. That changes nothing, since
                                // no value is below zero. A negative bound text throws
                                // OverflowException and leads to null.
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToUInt16(_AdvancedItem.MinValue) : Convert.ToUInt16(UInt16.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToUInt16(_AdvancedItem.MaxValue) : Convert.ToUInt16(UInt16.MaxValue);
                                if (_TVminValue != UInt16.MinValue)
                                {
                                    if (_TVmaxValue != UInt16.MaxValue)
                                    {
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != UInt16.MaxValue)
                                    {
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is UInt32)
                        {
                            // This is the same evaluation using UInt32 bounds.
                            var _pValue = (uint)pValue;
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToUInt32(_AdvancedItem.MinValue) : Convert.ToUInt32(UInt32.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToUInt32(_AdvancedItem.MaxValue) : Convert.ToUInt32(UInt32.MaxValue);
                                if (_TVminValue != UInt32.MinValue)
                                {
                                    if (_TVmaxValue != UInt32.MaxValue)
                                    {
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != UInt32.MaxValue)
                                    {
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is UInt64)
                        {
                            // This is the same evaluation using UInt64 bounds.
                            var _pValue = (ulong)pValue;
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToUInt64(_AdvancedItem.MinValue) : Convert.ToUInt64(UInt64.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToUInt64(_AdvancedItem.MaxValue) : Convert.ToUInt64(UInt64.MaxValue);
                                if (_TVminValue != UInt64.MinValue)
                                {
                                    if (_TVmaxValue != UInt64.MaxValue)
                                    {
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != UInt64.MaxValue)
                                    {
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is double)
                        {
                            var _pValue = (double)pValue;
                            // The separator is read once here and reused for every threshold
                            // instead of being queried from the culture on each pass.
                            var _CurrentCultureSeparatorChar = CurrentCultureSeparatorChar; // como mucho cuatro iteraciones asi que lo sacamos para no estar cada iteración para encontrar el valor
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToDouble(_AdvancedItem.MinValue.Replace(".", _CurrentCultureSeparatorChar).Replace(",", _CurrentCultureSeparatorChar)) : Convert.ToDouble(Double.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToDouble(_AdvancedItem.MaxValue.Replace(".", _CurrentCultureSeparatorChar).Replace(",", _CurrentCultureSeparatorChar)) : Convert.ToDouble(Double.MaxValue);
                                // Double.MinValue is the most negative finite double, not the
                                // smallest positive one, so it marks a missing minimum the same
                                // way the integer extremes do.
                                if (_TVminValue != Double.MinValue)
                                {
                                    if (_TVmaxValue != Double.MaxValue)
                                    {
                                        if ((_pValue < _TVminValue) || (_pValue > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != Double.MaxValue)
                                    {
                                        if (_pValue > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                        else if (pValue is String)
                        {
                            // For strings the bounds limit the text length, parsed as int. Example
                            // with Min "3" and Max "8": "ab" (length 2) matches, while "abcd" and
                            // "abcdefgh" do not.
                            var _pValue = (String)pValue;
                            for (int i = 0; (i < _Childs.Count) && (_Return == null); i++)
                            {
                                var _AdvancedItem = _Childs[i];
                                var _TVminValue = (!string.IsNullOrEmpty(_AdvancedItem.MinValue)) ? Convert.ToInt32(_AdvancedItem.MinValue) : Convert.ToInt32(Int32.MinValue);
                                var _TVmaxValue = (!string.IsNullOrEmpty(_AdvancedItem.MaxValue)) ? Convert.ToInt32(_AdvancedItem.MaxValue) : Convert.ToInt32(Int32.MaxValue);
                                if (_TVminValue != Int32.MinValue)
                                {
                                    if (_TVmaxValue != Int32.MaxValue)
                                    {
                                        if ((_pValue.Length < _TVminValue) || (_pValue.Length > _TVmaxValue)) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        if (_pValue.Length < _TVminValue) _Return = _AdvancedItem;
                                    }
                                }
                                else
                                {
                                    if (_TVmaxValue != Int32.MaxValue)
                                    {
                                        if (_pValue.Length > _TVmaxValue) _Return = _AdvancedItem;
                                    }
                                    else
                                    {
                                        // Both bounds are empty, so any string of any length
                                        // matches here, the empty string included.
                                        _Return = _AdvancedItem;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Bounds parsed before the failure were only candidates, and the loop stops at the
                // first match, so the result here is still null.
                _Log.Error("Runtime error", ex);
            }
            return _Return;
        }

        /// <summary>Dado un valor por defecto: si es una propiedad decimal le aplica el cambio del separador decimal en función de la cultura</summary>
        /// <param name="pIsPropertyDouble">Propiedad double?</param>
        public string GetManagedDefaultValue(bool pIsPropertyDouble)
        {
            // When the property is not double, the default text is returned exactly as stored.
            string _Return = DefaultValue;
            try
            {
                //En caso de que la propiedad sea double cambiamos el separador decimal que incluimos en la configuración de las validaciones avanzadas con la del soporte en cuestión si no coinciden (x=>","; .=>"." etc)
                if (pIsPropertyDouble) _Return = _Return.Replace(".", CurrentCultureSeparatorChar).Replace(",", CurrentCultureSeparatorChar); // También lo hacemos en el valor por defecto
            }
            catch (Exception ex)
            {
                // A null DefaultValue makes Replace throw. The error is logged and null is
                // returned, since the result was copied from DefaultValue.
                _Log.Error("Runtime error", ex);
            }

            return _Return;
        }
        #endregion

        #region Load / Save
        /// <summary>Función que devuelve si la carga ha sido correcta o no.</summary>
        /// <param name="pArgs">Objeto guardado en formato XML</param>
        public bool FromXElement(XElement pArgs)
        {
            // On any failure this returns false and keeps whatever fields were already assigned;
            // nothing is rolled back.
            bool _Return = false;
            try
            {
                XElement _T = pArgs;
                // The argument may be this class's element itself or a parent that contains it. If
                // neither is true, _T is null and the next line's exception makes the load return
                // false.
                if (!pArgs.Name.LocalName.Equals(ClassName)) _T = pArgs.Element(ClassName);
                // ContainerClassName and PropertyName are required. If either element is missing,
                // access through null throws and the load fails.
                ContainerClassName = _T.Element("ContainerClassName").Value;
                PropertyName = _T.Element("PropertyName").Value;
                // DefaultValue and LogPropertyChangedRequired are optional. When their elements
                // are absent, the current values (initially "" and true) are kept.
                var _XElement = _T.Element("DefaultValue");
                if (_XElement != null) DefaultValue = _XElement.Value;
                _XElement = _T.Element("LogPropertyChangedRequired");
                // The explicit XElement-to-bool cast accepts XML boolean text such as "true",
                // "false", "1" or "0". Other text throws and aborts the load after the earlier
                // fields have been assigned.
                if (_XElement != null) LogPropertyChangedRequired = (bool)_XElement;
                // Existing thresholds are cleared only at this point. A failure above leaves the
                // old thresholds in place, and a failure below leaves a partly rebuilt list.
                ResetChilds();
                var _ChildElement = _T.Element("Thresholds");
                if (_ChildElement != null)
                {
                    //Necesitamos ordenar los umbrales de mayor a menor según el tipo de umbral/acción Error > Warning > None (podría hacerse de forma numérica). Establecemos el "ordered by" primero para carga los datos en el orden correcto para poder validar correctamente. El orden por tanto no depende del orden de los ficheros en local.
                    var _AddedTresholds = new List<hAdvancedDataValidationThreshold>();
                    foreach (var _itemChild in _ChildElement.Elements())
                    {
                        // Each threshold gets this item as parent so that its own parsing can swap
                        // Min/Max separators through CurrentCultureSeparatorChar.
                        var _AdvancedDataValidationItem = new hAdvancedDataValidationThreshold(this);
                        // The threshold's success flag is ignored. A threshold that failed partway
                        // is still added with whatever fields it managed to read.
                        _AdvancedDataValidationItem.FromXElement(_itemChild);
                        _AddedTresholds.Add(_AdvancedDataValidationItem);
                    }
                    // The sort uses the numeric ActionType value, descending. OrderByDescending is
                    // stable, so thresholds with equal action keep their order from the file, and
                    // GetThreshold checks them in exactly this sequence.
                    _AddedTresholds = _AddedTresholds.OrderByDescending(item => item.ActionType).ToList();
                    foreach (var _myTh in _AddedTresholds)
                    {
                        // Children are added only after sorting, so the Childs order never depends
                        // on element order in the file beyond ties.
                        AddChild(_myTh);
                    }
                }

                // True here means every required element was read, even if individual thresholds
                // loaded badly.
                _Return = true;
            }
            catch (Exception ex)
            {
                // The partial state described above remains in the object; callers must rely on
                // this return value.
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
                // The element names mirror the ones FromXElement reads, so the output loads back.
                // Thresholds are written in their sorted Childs order, and a threshold whose
                // ToXElement returned null adds no content.
                _Return = new XElement(ClassName,
                    new XElement("ContainerClassName", ContainerClassName),
                    new XElement("PropertyName", PropertyName),
                    new XElement("DefaultValue", DefaultValue),
                    new XElement("LogPropertyChangedRequired", LogPropertyChangedRequired),
                    new XElement("Thresholds", Childs.Select(myTh => myTh.ToXElement())));

            }
            catch (Exception ex)
            {
                // Any exception yields null instead of a partial element.
                _Log.Error("Runtime error", ex);
                _Return = null;
            }
            return _Return;
        }

        /// <summary>Devuelve la información del dato</summary>
        public override string ToString()
        {
            // With ContainerClassName "A" and PropertyName "B", this returns "A - B". Null parts
            // become empty text.
            return $@"{ContainerClassName} - {PropertyName}";
        }
        #endregion
    }
}
