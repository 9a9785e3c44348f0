/*
 * Keeps an observable collection of child items that raise property-change notifications, and
 * subscribes to each child's PropertyChanged only while that child is in the collection. AddChild
 * creates the collection on first use through ResetChilds. Every collection change then flows into
 * OnChilds_CollectionChanged, which attaches or detaches the child handler, keeps a parallel list
 * of subscribed children, and raises "Childs" as changed. When the concrete instance is itself a
 * T, a child's property changes are re-raised on this object under the same name, so notifications
 * bubble up through nested levels.
 */
using velveVex;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace hStorageManagementPCL
{
    public abstract class AbstractWithChildsClass<T> :
        INotifyPropertyChanged,
        IAbstractWithChildsClass<T>
        where T : INotifyPropertyChanged
    {
        #region AbstractWithChildsClass Constructors
        public AbstractWithChildsClass()
        {
            // The logger is named after the runtime type, so each derived class logs under its own
            // class name.
            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        #endregion

        #region AbstractWithChildsClass Data Members
        protected ILog _Log;

        /// <summary>
        /// Null until ResetChilds or AddChild runs; HasChilds treats null the same as empty.
        /// </summary>
        protected ObservableCollection<T> _Childs;

        /// <summary>
        /// Records which children currently have the handler attached, so a Reset, which carries no
        /// OldItems, can still find and detach them.
        /// </summary>
        private List<T> _SubscribedChilds = new List<T>();
        #endregion

        #region AbstractWithChildsClass Properties
        public virtual ObservableCollection<T> Childs
        {
            get { return _Childs; }
        }

        public virtual bool HasChilds
        {
            get
            {
                return
                    _Childs != null &&
                    _Childs.Count > 0;
            }
        }

        /// <summary>
        /// True only when the concrete object is also a T, meaning it could itself be a child of
        /// another instance.
        /// </summary>
        public virtual bool PropagateChildsPropertyChanged
        {
            get
            {
                return this is T;
            }
        }
        #endregion

        #region AbstractWithChildsClass Methods
        /// <summary>
        /// Installs fresh empty lists and hooks the change handler, which is what makes children
        /// added later get subscribed.
        /// </summary>
        public virtual void ResetChilds()
        {
            _Childs = new ObservableCollection<T>();
            _SubscribedChilds = new List<T>();
            _Childs.CollectionChanged += OnChilds_CollectionChanged;
        }

        public virtual void AddChild(T pChild)
        {
            try
            {
                if (_Childs == null)
                {
                    ResetChilds();
                }

                // Duplicates are skipped, so an item appears at most once and raises a single Add
                // notification.
                if (!_Childs.Contains(pChild))
                {
                    _Childs.Add(pChild);
                }
            }
            catch(Exception ex)
            {
                _Log.Error("Runtime error", ex);
                // The error is logged and then rethrown, so the caller still sees it.
                throw;
            }
        }
        #endregion

        #region INotifyPropertyChannged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When called without an argument, CallerMemberName supplies the calling property's name.
        /// </summary>
        public virtual bool OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pPropertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }

            return true;
        }

        #region Events
        public virtual void OnChilds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Move:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null && e.NewItems.Count > 0)
                        {
                            foreach (T lChild in e.NewItems)
                            {
                                // Detaching before attaching means a child that arrives twice ends
                                // up with exactly one handler, not two.
                                lChild.PropertyChanged -= OnChild_PropertyChanged;
                                lChild.PropertyChanged += OnChild_PropertyChanged;
                                if (!_SubscribedChilds.Contains(lChild))
                                {
                                    _SubscribedChilds.Add(lChild);
                                }
                            }

                            // For a Replace, OldItems holds the displaced items, which lose their
                            // handler here.
                            if (e.OldItems != null)
                            {
                                try
                                {
                                    foreach (T lChild in e.OldItems)
                                    {
                                        lChild.PropertyChanged -= OnChild_PropertyChanged;
                                        _SubscribedChilds.Remove(lChild);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Reset:
                        // A Reset, such as one from Clear, carries no OldItems. Subscribed
                        // children are therefore compared with what the sender still holds, and
                        // any that are missing are detached. ToList copies the list because it is
                        // modified inside the loop.
                        if (e.Action == NotifyCollectionChangedAction.Reset)
                        {
                            ObservableCollection<T> lCurrent = sender as ObservableCollection<T>;
                            foreach (T lChild in _SubscribedChilds.ToList())
                            {
                                // If the sender is not an ObservableCollection<T>, every
                                // subscribed child is detached.
                                if (lCurrent == null || !lCurrent.Contains(lChild))
                                {
                                    lChild.PropertyChanged -= OnChild_PropertyChanged;
                                    _SubscribedChilds.Remove(lChild);
                                }
                            }
                        }
                        if (e.OldItems != null)
                        {
                            try
                            {
                                foreach (T lChild in e.OldItems)
                                {
                                    lChild.PropertyChanged -= OnChild_PropertyChanged;
                                    _SubscribedChilds.Remove(lChild);
                                }
                            }
                            catch
                            {
                            }
                        }
                        break;
                }
                // Raised after every action, so anything bound to Childs is told the contents
                // changed.
                OnPropertyChanged("Childs");
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown, so the collection change that raised this
                // event still completes.
                _Log.Error("Runtime error", ex);
            }
        }

        protected virtual void OnChild_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For example, a child raising "Name" makes this object raise "Name" too, but only
            // when PropagateChildsPropertyChanged is true.
            if (this.PropagateChildsPropertyChanged)
            {
                this.OnPropertyChanged(e.PropertyName);
            }
        }
        #endregion
        #endregion
    }
}
