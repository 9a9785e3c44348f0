/*
 * Implements an ICommand that wraps delegates for execution and enablement, and raises
 * CanExecuteChanged again when chosen properties of observed INotifyPropertyChanged sources
 * change. AddCanExecuteOnPropertyChanged creates one catcher per (source, property) registration.
 * Each catcher subscribes to its source's PropertyChanged and calls the relay's
 * OnCanExecuteChanged when the property name matches. OnCanExecuteChanged raises the event inline
 * when it is already on the captured SynchronizationContext, and otherwise posts it there.
 * Disposing the relay clears its delegates and disposes every catcher, which unsubscribes it from
 * its source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Windows.Input;
using System.Threading;
using System.Runtime.CompilerServices;

namespace syriRo.ViewModels
{
    public class BaseCommandRelay : ICommand, IDisposable
    {
        #region Fields

        /// <summary>
        /// Both constructor families reduce the execute delegate to this object-in, object-out
        /// form; Execute discards the returned value.
        /// </summary>
        protected Func<object, object> _ExecuteAction;

        /// <summary>
        /// When null, CanExecute returns true for any parameter, including after disposal.
        /// </summary>
        protected Func<object, bool> _CanExecuteEvaluator;

        /// <summary>
        /// Created lazily by the first AddCanExecuteOnPropertyChanged call, and set back to null by
        /// DoDispose.
        /// </summary>
        protected List<CanExecuteOnPropertyChangedCatcher> _PropertyChangedList;

        #region IDisposable Support
        /// <summary>
        /// Set after the first Dispose(bool) call so that later calls do nothing.
        /// </summary>
        private bool disposedValue = false; // Per rilevare chiamate ridondanti
        #endregion
        #endregion

        #region Constructors
        /// <summary>
        /// BaseCommandRelay class constructor.
        /// </summary>
        /// <param name="pExecuteMethod">Function called at the beginning of the action.</param>
        /// <param name="pCanExecuteEvaluator">Called everytime one of the catched property changed is raised.</param>
        /// <param name="pSynchronizationContext">SynchronizationContext on which to execute CanExecuteChanged eventhandler. Optional. If not specified, the context is the Current SynchronizationContext.</param>
        /// 
        public BaseCommandRelay(Action pExecuteAction) : this(pExecuteAction, (SynchronizationContext)null)
        {
        }

        /// <summary>
        /// Passes a null evaluator and a null context, so the command is always enabled and keeps
        /// the context captured at construction.
        /// </summary>
        public BaseCommandRelay(Func<object, object> pExecuteMethod) : this(pExecuteMethod, null, null)
        {
        }
        
        /// <summary>
        /// No evaluator is given, so CanExecute always returns true.
        /// </summary>
        public BaseCommandRelay(Action pExecuteAction, SynchronizationContext pSynchronizationContext)
            : this(pExecuteAction, (Func<bool>) null, pSynchronizationContext)
        {
        }
        #endregion

        /// <summary>
        /// The field initializer runs on the constructing thread, so this captures that thread's
        /// context; constructors replace it only when given a non-null context.
        /// </summary>
        private SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public BaseCommandRelay(Func<object, object> pExecuteAction, Func<object, bool> pCanExecuteEvaluator, SynchronizationContext pSynchronizationContext)
        {
            _ExecuteAction = pExecuteAction;
            _CanExecuteEvaluator = pCanExecuteEvaluator;
            if (pSynchronizationContext != null)
            {
                _synchronizationContext = pSynchronizationContext;
            }

        }

        /// <summary>
        /// Wraps the parameterless delegates in adapters that ignore the command parameter; the
        /// execute adapter returns null. A null delegate leaves its field unset.
        /// </summary>
        public BaseCommandRelay(Action pExecuteAction, Func<bool> pCanExecuteEvaluator, SynchronizationContext pSynchronizationContext = null)
        {
            if (pExecuteAction != null)
            {
                _ExecuteAction = (myArgs) =>
                {
                    pExecuteAction();
                    return null;
                };
            }
            if (pCanExecuteEvaluator != null)
            {
                _CanExecuteEvaluator = (myArgs) =>
                {
                    return pCanExecuteEvaluator();
                };
            }
            if (pSynchronizationContext != null)
            {
                _synchronizationContext = pSynchronizationContext;
            }

        }
        #region ICommand members
        ///<summary>
        /// Qualify commands if itâ€™s relevant for execution.
        ///</summary>
        ///<param name="parameter">Parameter that helps to decide if the command
        ///could be executed or not.</param>
        ///<returns>True, if the command could be executed otherwise false</returns>
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return (_CanExecuteEvaluator == null) || _CanExecuteEvaluator(parameter);
        }

        ///<summary>
        ///Specifies the method to be called when the command is invoked
        ///</summary>
        ///<param name="pArgs">Delegate to attach as a command</param>
        [DebuggerStepThrough]
        public void Execute(object pArgs)
        {
            // The delegate's return value is dropped.
            _ExecuteAction(pArgs);
        }

        /// <summary>
        /// Duplicate registrations are not detected, so the same pair registered twice raises
        /// CanExecuteChanged twice for each change.
        /// </summary>
        public void AddCanExecuteOnPropertyChanged(System.ComponentModel.INotifyPropertyChanged pSourceClass, string pPropertyName)
        {
            try
            {
                if (_PropertyChangedList == null)
                {
                    _PropertyChangedList = new List<CanExecuteOnPropertyChangedCatcher>();
                }
                _PropertyChangedList.Add(new CanExecuteOnPropertyChangedCatcher(this, pSourceClass, pPropertyName));
            }
            catch
            {
                throw;
            }
        }

        public event EventHandler CanExecuteChanged;
        /// <summary>
        /// May be called from any thread; the param value is not passed on to handlers.
        /// </summary>
        public void OnCanExecuteChanged(object param) // di fatto segnala a tutti che potrebbe cambiare (di qui la possibilitÃ  del controllo di CanExecute)
        {
            // Example: a relay built on the UI thread and notified from a Task sees a different
            // Current, so the event is queued with Post and its handlers run later on the UI
            // context.
            if (SynchronizationContext.Current == this._synchronizationContext || this._synchronizationContext == null)
                RaiseCollectionChanged(param);
            else
                this._synchronizationContext.Post(RaiseCollectionChanged, param);
        }

        /// <summary>
        /// Handlers receive this relay as sender and EventArgs.Empty.
        /// </summary>
        private void RaiseCollectionChanged(object param)
        {
            if (this.CanExecuteChanged != null)
                this.CanExecuteChanged(this, EventArgs.Empty);
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// Only the first call does any work; a call with disposing false just marks the relay as
        /// disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    DoDispose();
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Exceptions raised while disposing catchers are swallowed, so any catchers after the
        /// failing one stay subscribed.
        /// </summary>
        protected virtual void DoDispose()
        {
            try
            {
                _CanExecuteEvaluator = null;
                _ExecuteAction = null;
                if (_PropertyChangedList != null)
                {
                    foreach (CanExecuteOnPropertyChangedCatcher lCanExState in _PropertyChangedList)
                    {
                        lCanExState.Dispose();
                    }
                    _PropertyChangedList = null;
                }
            }
            catch
            {

            }

        }
        #endregion
    }


    public class CanExecuteOnPropertyChangedCatcher : IDisposable
    {

        #region Constructors
        /// <summary>
        /// The properties are assigned before subscribing, so a null source makes the += throw a
        /// NullReferenceException, which is rethrown to the caller.
        /// </summary>
        public CanExecuteOnPropertyChangedCatcher(BaseCommandRelay pParent, System.ComponentModel.INotifyPropertyChanged pSourceClass, string  pPropertyName)
        {
            try
            {
                Parent = pParent;
                SourceClass = pSourceClass;
                PropertyName = pPropertyName;

                SourceClass.PropertyChanged += SourceClass_PropertyChanged;
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Properties
        public BaseCommandRelay Parent { get; set; }

        public System.ComponentModel.INotifyPropertyChanged SourceClass { get; set; }

        public string  PropertyName { get; set; }
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // Per rilevare chiamate ridondanti

        /// <summary>
        /// Removing the handler drops the source's reference to this catcher. Exceptions are
        /// swallowed so that disposal still marks the catcher as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        Parent = null;
                        SourceClass.PropertyChanged -= SourceClass_PropertyChanged;
                        SourceClass = null;
                        PropertyName = null;
                    }
                    catch
                    {
                    }

                }
                disposedValue = true;
            }
        }

        private void SourceClass_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Parent is null after disposal, so late events are ignored. The name match is
                // case-sensitive. A null e.PropertyName throws inside the try, so that
                // notification is ignored.
                if (Parent != null && e.PropertyName.Equals(PropertyName))
                {
                    Parent.OnCanExecuteChanged(this);
                }
            }
            catch
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion
    }

}
