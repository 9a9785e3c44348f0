using System;
using System.Linq;
using System.Xml.Linq;

namespace hStorageManagementPCL
{
    /// <summary>
    /// <para>Gestor de las condiciones que se aplican sobre un dato.</para>
    /// <para>Una condición aplicada sobre un dato puede producir una alerta y/o el bloqueo del valor e incluso debe poder queda registrada al cntrario que un evento generico (por ej. guardar el fichero). </para>
    /// <para>Existe un gestor centralizado que se encarga de gestionar estos eventos que lo hemos desarrollado con estos objetivos.</para>
    /// </summary>
    public class hAdvancedDataValidationManager : hStorableBaseItem<hAdvancedDataValidationItem>
    {
        /// <summary>La gestión de valores avanzada está habilitada? false=> Sólo se mirará y crearán los items de hAdvancedDataValidationItem</summary>
        public bool Enabled { get; set; } = true;


        #region Constructor        
        /// <summary>Constructor de la clase</summary>
        public hAdvancedDataValidationManager() : base()
        {
            // Starts with an empty child list so a new manager has no items until Load.
            ResetChilds();
        }        
        #endregion

        #region API Methods        
        /// <summary>Notifica un aviso de validación a los suscriptores del evento ShowAdvise</summary>
        /// <param name="pArgs">Datos del aviso</param>
        public void CreateNewAlarmForValidationAdvise(hAdvancedDataValidationAdviseEventArgs pArgs)
        {
            try
            {
                OnAdviseRequired(pArgs); // Llamada al evento Advise                
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region Event Broadcasting
        /// <summary>Evento de aviso de validación</summary>
        public event ManageDataValidationAdvise ShowAdvise;

        /// <summary>Disparar el evento
        /// <para>=> Si no hay suscriptores no se hace nada</para>
        /// </summary>
        /// <param name="pArgs"></param>
        private void OnAdviseRequired(hAdvancedDataValidationAdviseEventArgs pArgs)
        {
            try
            {
                // With no subscribers nothing happens; a subscriber exception is logged and not
                // passed back to the caller.
                ShowAdvise?.Invoke(this, pArgs);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }

        }
        #endregion

        #region Load / Save
        /// <summary>Función que devuelve si la carga ha sido correcta o no.</summary>
        /// <param name="pArgs">Objeto guardado en formato XML</param>
        public override bool FromXElement(XElement pArgs)
        {
            bool _Return = false;
            try
            {
                XElement _T = pArgs;
                if (!pArgs.Name.LocalName.Equals(ClassName)) _T = pArgs.Element(ClassName);
                // Children are cleared before reading, so a failed or disabled load leaves an
                // empty list rather than stale items.
                ResetChilds();
                // A missing Enabled element means disabled, unlike the constructor default of
                // true.
                Enabled = _T.Element("Enabled") != null ? (bool)_T.Element("Enabled") : false;
                // => Si la validación está activada cargamos el resto, dejaremos el hijo sin nada y gestionaremos eso mirando si esta "Enabled"
                if (Enabled)
                {
                    var _ChildElement = _T.Element("Items");
                    if (_ChildElement != null)
                    {
                        foreach (var _itemChild in _ChildElement.Elements())
                        {
                            var _AdvancedDataValidationItem = new hAdvancedDataValidationItem();
                            // The child's load result is ignored; a failing item is still added
                            // with whatever fields it read.
                            _AdvancedDataValidationItem.FromXElement(_itemChild);
                            AddChild(_AdvancedDataValidationItem);
                        }
                    }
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
        public override XElement ToXElement()
        {
            XElement _Return = null;
            try
            {
                _Return = new XElement(ClassName,
                    new XElement("Enabled", Enabled),
                    new XElement("Items", Childs.Select(myItem => myItem.ToXElement())));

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
