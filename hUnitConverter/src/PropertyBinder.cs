using System;
using System.ComponentModel;
using velveVex;

namespace hUnitConverter
{
    /// <summary>
    /// Keeps ItemPropertyValue of Source and Destination equal in both directions. A change of the
    /// bound property on either ItemClass is copied to the other side. When the receiving item
    /// raises ValueNotAccepted, the rejecting side's value is written back instead. One handler
    /// serves both items, and the sender tells them apart.
    /// </summary>
    public class PropertyBinder : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// _Source: Source PropertyBinderItem
        /// </summary>
        private PropertyBinderItem _Source;
        /// <summary>
        /// _Destination: Destination PropertyBinderItem
        /// </summary>
        private PropertyBinderItem _Destination;
        /// <summary>
        /// _Log: Logger nel quale scrivere le informazioni di debug, warning ed errori
        /// </summary>
        private ILog _Log = LogManager.GetLogger("PropertyBinder");

        /// <summary>
        /// Source: Source PropertyBinderItem
        /// </summary>
        public virtual PropertyBinderItem Source
        {
            get { return _Source; }
            set
            {
                try
                {
                    // This is a reference comparison, so assigning the same item again neither
                    // resubscribes nor re-pushes the value. The old item is unsubscribed before
                    // the field changes, which keeps at most one subscription per item.
                    if (_Source != value)
                    {
                        if (_Source != null) // Se la vecchia sorgente esiste -> Elimino il gestore di eventi
                            _Source.ItemClass.PropertyChanged -= ItemClass_PropertyChanged;
                        _Source = value;
                        // Propago la notifica della modifica della proprietà
                        OnPropertyChanged(nameof(Source));
                        if (_Source != null) // Se la nuova sorgente esiste -> Creo il gestore di eventi
                        {
                            _Source.ItemClass.PropertyChanged += ItemClass_PropertyChanged;
                            // The first sync always runs Source to Destination, whichever of the
                            // two is assigned last.
                            if (_Destination != null) // Se la destinazione esiste -> Aggiorno la destinazione
                                UpdateDestinationValue();
                        }
                    }
                }
                catch (Exception er)
                {
                    _Log.Error("Runtime error", er);
                    throw;
                }
            }
        }

        /// <summary>
        /// Destination: Destination PropertyBinderItem
        /// </summary>
        public virtual PropertyBinderItem Destination
        {
            get { return _Destination; }
            set
            {
                try
                {
                    if (_Destination != value)
                    {
                        if (_Destination != null) // Se la vecchia destinazione esiste -> Elimino il gestore di eventi
                            _Destination.ItemClass.PropertyChanged -= ItemClass_PropertyChanged;
                        _Destination = value;
                        // Propago la notifica della modifica della proprietà
                        OnPropertyChanged(nameof(Destination));
                        if (_Destination != null) // Se la nuova destinazione esiste -> Creo il gestore di eventi
                        {
                            _Destination.ItemClass.PropertyChanged += ItemClass_PropertyChanged;
                            // Source to Destination here too, not Destination to Source, even
                            // though the Destination is the property being set.
                            if (_Source != null) // Se la sorgente esiste -> Aggiorno la destinazione
                                UpdateDestinationValue();
                        }
                    }
                }
                catch (Exception er)
                {
                    _Log.Error("Runtime error", er);
                    throw;
                }
            }
        }

        /// <summary>
        /// The Destination's handler is detached during the write. Otherwise the Destination's own
        /// PropertyChanged would call UpdateSourceValue and bounce the value back. UpdateValue
        /// catches its own errors, so the handler is always reattached. With no Destination, the
        /// null access is caught and only logged.
        /// </summary>
        public virtual void UpdateDestinationValue()
        {
            try
            {
                // Ne blocco la gestione, così nel caso in cui ci siano degli scambi circolari non entro in un loop infinito
                _Destination.ItemClass.PropertyChanged -= ItemClass_PropertyChanged;
                UpdateValue(Source, Destination);
                // Lo ripristino
                _Destination.ItemClass.PropertyChanged += ItemClass_PropertyChanged;
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
            }
        }

        /// <summary>
        /// Mirror of UpdateDestinationValue. The Source's handler is detached so the write does not
        /// trigger UpdateDestinationValue.
        /// </summary>
        public virtual void UpdateSourceValue()
        {
            try
            {
                // Ne blocco la gestione, così nel caso in cui ci siano degli scambi circolari non entro in un loop infinito
                _Source.ItemClass.PropertyChanged -= ItemClass_PropertyChanged;
                UpdateValue(Destination, Source);
                // Lo ripristino
                _Source.ItemClass.PropertyChanged += ItemClass_PropertyChanged;
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
            }
        }

        /// <summary>
        /// Method that Update destination PropertyBinderItem Value from source PropertyBinderItem Value
        /// </summary>
        /// <param name="pSource">Source PropertyBinderItem</param>
        /// <param name="pDestination">Destination PropertyBinderItem</param>
        public void UpdateValue(PropertyBinderItem pSource, PropertyBinderItem pDestination)
        {
            // The public overload always listens for a rejection and falls back to the reverse
            // copy.
            UpdateValue(pSource, pDestination, true);
        }

        /// <summary>
        /// Method that Update destination PropertyBinderItem Value from source PropertyBinderItem Value
        /// </summary>
        /// <param name="pSource">Source PropertyBinderItem</param>
        /// <param name="pDestination">Destination PropertyBinderItem</param>
        public virtual void UpdateValue(PropertyBinderItem pSource, PropertyBinderItem pDestination, bool pCatchNotAcceptedValue)
        {
            // ValueNotAccepted is subscribed only for the duration of this one assignment, so
            // rejections from unrelated writes are not handled. The fallback passes false, so a
            // second rejection does not start another reversal.
            try
            {
                if ((pSource != null) && (pDestination != null))
                {
                    // I define the new event handler
                    if (pCatchNotAcceptedValue)
                        pDestination.ValueNotAccepted += Item_ValueNotAccepted;
                    // Uso il metodo in grado di recuperare anche le informazioni sul tipo
                    pDestination.ItemPropertyValue = pSource.ItemPropertyValue;
                    // I remove the event Handler
                    if (pCatchNotAcceptedValue)
                        pDestination.ValueNotAccepted -= Item_ValueNotAccepted;
                }
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
            }
        }

        // Gestisco l'evento di destinazione non accettata. Corrisponde all'invertirsi dei ruoli.
        protected virtual void Item_ValueNotAccepted(object sender, PropertyBinderItemValueNotAcceptedEventArgs e)
        {
            try
            {
                if (sender != null)
                {
                    if (sender.Equals(Source))
                    {
                        _Destination.ItemClass.PropertyChanged -= ItemClass_PropertyChanged;
                        UpdateValue(Source, Destination, false);
                        _Destination.ItemClass.PropertyChanged += ItemClass_PropertyChanged;
                    }
                    else if (sender.Equals(Destination))
                    {
                        _Source.ItemClass.PropertyChanged -= ItemClass_PropertyChanged;
                        UpdateValue(Destination, Source, false);
                        _Source.ItemClass.PropertyChanged += ItemClass_PropertyChanged;
                    }
                }
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
            }
        }

        // Gestisco un cambio di proprietà nell'item
        private void ItemClass_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Both ends must be set. Changes on any other property name of the ItemClass are
                // ignored. If both items share one ItemClass, only the Source branch runs.
                if ((Source != null) && (Destination != null))
                {
                    // Se la proprietà è quella che dovevo controllare e la modifica è avvenuta nella sorgente
                    if (sender.Equals(Source.ItemClass))
                    {
                        if (Source.ItemPropertyName.Equals(e.PropertyName))
                            UpdateDestinationValue();
                    }
                    // Se la proprietà è quella che dovevo controllare e la modifica è avvenuta nella destinazione
                    else if (sender.Equals(Destination.ItemClass))
                    {
                        if (Destination.ItemPropertyName.Equals(e.PropertyName))
                            UpdateSourceValue();
                    }
                }
            }
            catch (Exception er)
            {
                _Log.Error("Runtime error", er);
            }
        }

        // IMPLEMENTO INOTIFYPROPERTYCHANGED

        // Event che avvisa che una delle mie proprietà è stata modificata
        public event PropertyChangedEventHandler PropertyChanged;

        // Metodo che avverte chi di dovere delle modifiche fatte
        protected virtual void OnPropertyChanged(string pPropertyName)
        {
            // Notifico l'avvenuto cambiamento
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
        }

        // IMPLEMENTO IDisposable (Gestisce i gestori di eventi)
        #region " IDisposable Support "
        // To detect redundant calls
        bool disposedValue;

        /// <summary>
        /// Clearing through the properties runs their setters, which detach the PropertyChanged
        /// handlers from both items. A second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Source = null;
                    Destination = null;
                }
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
