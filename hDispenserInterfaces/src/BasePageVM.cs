/*
 * Page view models and the hosts that show them are built here, with change notification but no
 * WPF types. BasePageVM<E, R> stores a result and, when it is set, signals the AutoResetEvent of
 * its Parent host, so a host thread blocked in WaitOne resumes once the child has answered. The
 * host classes pass all their hosting state to one hPageHost, which holds the current status, the
 * current child view model and the wait event. hPageHost reports through the delegates its owner
 * hands in, so its notices come out of the owner's PropertyChanged and hooks. The closeable
 * variants bind the close button, through hRelayCommand, to raising CloseRequired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using velveVex;

namespace hDispenserInterfaces
{
    /// <summary>
    /// The base of every page view model: its host (Parent), window title, logger and change
    /// notification. No WPF type, so view models run anywhere.
    /// </summary>
    public abstract class BasePageVM : IBasePageVM, IDisposable
    {
        /// <summary>
        /// Protected so derived pages log through the same instance; the logger is set once in the
        /// constructor.
        /// </summary>
        protected ILog _Log;
        private IBasePageHostVM _Parent;

        protected BasePageVM()
        {
            // GetType() gives the runtime type, so each derived page logs under its own class name
            // rather than under BasePageVM.
            _Log = LogManager.GetLogger(GetType().Name);
        }

        public IBasePageHostVM Parent
        {
            get { return _Parent; }
            // Like the other setters here, it notifies only when the value really changes; for an
            // interface type that means a different reference.
            set { if (value != _Parent) { _Parent = value; OnPropertyChanged("Parent"); } }
        }

        /// <summary>
        /// Empty by default; pages that need a title override it.
        /// </summary>
        public virtual string WindowTitle { get { return ""; } }

        /// <summary>
        /// Protected so the closeable base constructors can assign it directly, without a change
        /// notice, before anyone can be listening.
        /// </summary>
        protected ICommand _CloseButtonCommand;

        /// <summary>What the close button runs; the closeable pages ask to be closed.</summary>
        public ICommand CloseButtonCommand
        {
            get { return _CloseButtonCommand; }
            set { if (value != _CloseButtonCommand) { _CloseButtonCommand = value; OnPropertyChanged("CloseButtonCommand"); } }
        }

        /// <summary>The title when the page is shown in a popup.</summary>
        public virtual string PopupTitle { get { return ""; } }

        /// <summary>Shown for the pages that can be closed.</summary>
        public virtual bool CloseButtonVisible { get { return this is ICloseableViewModel; } }

        /// <summary>
        /// Raised with the property name, so bindings and the hosts' own subscribers can follow
        /// single properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when none is given; callers in this file
        /// pass names explicitly, and the host classes also hand this method to hPageHost as an
        /// Action&lt;string&gt;.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        /// <summary>
        /// Does nothing here; derived pages override it to release what they hold.
        /// </summary>
        public virtual void Dispose() { }
    }

    /// <summary>
    /// A page with a result: setting Result releases the host waiting for it (UnblockOnSetResult).
    /// E is the host status the page belongs to.
    /// </summary>
    public abstract class BasePageVM<E, R> : BasePageVM, IBasePageVM<E, R>
    {
        /// <summary>
        /// Set to true by the Result setter and never reset there; a page clears it itself if it
        /// must report "no result" again.
        /// </summary>
        private bool _HasResult;
        private E _CurrentRelatedStatus;
        private R _Result;
        /// <summary>
        /// True by default, so a result releases a waiting host unless the page turns this off.
        /// </summary>
        private bool _UnblockOnSetResult = true;

        public bool HasResult
        {
            get { return _HasResult; }
            set { if (value != _HasResult) { _HasResult = value; OnPropertyChanged("HasResult"); } }
        }

        /// <summary>
        /// Returns a new empty list on each call; pages override it to list the host statuses they
        /// belong to.
        /// </summary>
        public virtual IEnumerable<E> RelatedStatusList { get { return new List<E>(); } }

        public E CurrentRelatedStatus
        {
            get { return _CurrentRelatedStatus; }
            // Unlike the other setters, this one notifies on every assignment, even of the same
            // value.
            set { _CurrentRelatedStatus = value; OnPropertyChanged("CurrentRelatedStatus"); }
        }

        public virtual R Result
        {
            get { return _Result; }
            // The order matters: the value is stored, and HasResult and the notices are raised,
            // before the host is signalled, so the thread woken in WaitOne already reads the new
            // Result. Setting the same value again signals again.
            set
            {
                _Result = value;
                HasResult = true;
                OnPropertyChanged("Result");
                // Nothing is signalled without a Parent or with its event set to null. On an
                // AutoResetEvent that no one is waiting on, Set leaves it signalled, so the host's
                // next WaitOne returns at once.
                if (_UnblockOnSetResult && Parent != null && Parent.WaitingARE != null)
                    Parent.WaitingARE.Set();
            }
        }

        public bool UnblockOnSetResult
        {
            get { return _UnblockOnSetResult; }
            set { if (value != _UnblockOnSetResult) { _UnblockOnSetResult = value; OnPropertyChanged("UnblockOnSetResult"); } }
        }
    }

    /// <summary>
    /// The variant for pages that belong to no host status: the status type is fixed to object.
    /// </summary>
    public abstract class BasePageVM<R> : BasePageVM<object, R> { }

    /// <summary>
    /// A page that can ask to be closed (CloseRequired), by its close button or by itself.
    /// </summary>
    public abstract class BaseCloseablePageVM<E, R> : BasePageVM<E, R>, ICloseableViewModel
    {
        protected BaseCloseablePageVM()
        {
            // The command ignores its parameter and always runs OnCloseRequired, so the button and
            // a call from code have the same effect.
            _CloseButtonCommand = new hRelayCommand(OnCloseRequired);
        }

        public event EventHandler CloseRequired;

        /// <summary>
        /// Raises CloseRequired with this page as sender; overrides can do their own work before
        /// calling the base, or instead of it.
        /// </summary>
        public virtual void OnCloseRequired()
        {
            CloseRequired?.Invoke(this, EventArgs.Empty);
        }

    }

    public abstract class BaseCloseablePageVM<R> : BaseCloseablePageVM<object, R> { }

    /// <summary>A page that shows another view model in a popup.</summary>
    public abstract class BasePageVMWithPopup<R> : BasePageVM<R>
    {
        /// <summary>
        /// These popup members are repeated in three classes because each class derives from a
        /// different base.
        /// </summary>
        private object _PopupViewModel;
        private bool _IsPopupVisible;

        public object PopupViewModel { get { return _PopupViewModel; } set { if (value != _PopupViewModel) { _PopupViewModel = value; OnPropertyChanged("PopupViewModel"); } } }
        public bool IsPopupVisible { get { return _IsPopupVisible; } set { if (value != _IsPopupVisible) { _IsPopupVisible = value; OnPropertyChanged("IsPopupVisible"); } } }
    }

    /// <summary>A closeable page that shows another view model in a popup.</summary>
    public abstract class BaseCloseablePageVMWithPopup<R> : BaseCloseablePageVM<R>
    {
        private object _PopupViewModel;
        private bool _IsPopupVisible;

        public object PopupViewModel { get { return _PopupViewModel; } set { if (value != _PopupViewModel) { _PopupViewModel = value; OnPropertyChanged("PopupViewModel"); } } }
        public bool IsPopupVisible { get { return _IsPopupVisible; } set { if (value != _IsPopupVisible) { _IsPopupVisible = value; OnPropertyChanged("IsPopupVisible"); } } }
    }

    /// <summary>
    /// A page that also hosts pages: it moves through statuses (CurrentStatus), shows a child
    /// view model for each, and waits (WaitOne) until the child gives its result.
    /// </summary>
    public abstract class BasePageVMAndHost<ERelated, R, TChild, EStatus> : BasePageVM<ERelated, R>, IBasePageHostVM<TChild, EStatus>
    {
        /// <summary>
        /// Created once in the constructor and never replaced; everything about hosting is
        /// delegated to it.
        /// </summary>
        private readonly hPageHost<TChild, EStatus> _Host;

        protected BasePageVMAndHost()
        {
            // The page is passed as owner, so it is the sender of every host event.
            // OnPropertyChanged is passed so the host's notices come from this page. The lambdas
            // call the virtual hooks, so overrides in derived classes run.
            _Host = new hPageHost<TChild, EStatus>(this, OnPropertyChanged, e => OnCurrentStatusChanging(e), () => OnCurrentStatusChanged());
        }

        public bool IsWaiting { get { return _Host.IsWaiting; } set { _Host.IsWaiting = value; } }
        public AutoResetEvent WaitingARE { get { return _Host.WaitingARE; } set { _Host.WaitingARE = value; } }
        /// <summary>
        /// Blocks the calling thread until WaitingARE is set, normally by a child's Result setter.
        /// With no timeout it returns only if that Set comes from another thread, or was made
        /// before the call.
        /// </summary>
        public bool WaitOne() { return _Host.WaitOne(); }
        public bool WaitOne(int pTimeoutMSec) { return _Host.WaitOne(pTimeoutMSec); }

        /// <summary>
        /// Virtual; an override that does not call the base skips the host's comparison, hooks and
        /// events.
        /// </summary>
        public virtual EStatus CurrentStatus { get { return _Host.CurrentStatus; } set { _Host.CurrentStatus = value; } }
        public TChild CurrentViewModel { get { return _Host.CurrentViewModel; } set { _Host.CurrentViewModel = value; } }

        /// <summary>
        /// The add and remove accessors attach handlers straight to the host's events, which the
        /// host raises with this page as sender.
        /// </summary>
        public event EventHandler CurrentStatusChanged { add { _Host.CurrentStatusChanged += value; } remove { _Host.CurrentStatusChanged -= value; } }
        public event EventHandler<PropertyChangingEventArgs> CurrentStatusChanging { add { _Host.CurrentStatusChanging += value; } remove { _Host.CurrentStatusChanging -= value; } }
        public event EventHandler CurrentViewModelChanged { add { _Host.CurrentViewModelChanged += value; } remove { _Host.CurrentViewModelChanged -= value; } }
        public event EventHandler<PropertyChangingEventArgs> CurrentViewModelChanging { add { _Host.CurrentViewModelChanging += value; } remove { _Host.CurrentViewModelChanging -= value; } }

        /// <summary>
        /// Called before the public changing event and before the new status is stored, so
        /// CurrentStatus still holds the old value here.
        /// </summary>
        protected virtual void OnCurrentStatusChanging(PropertyChangingEventArgs e) { }
        /// <summary>
        /// Called after the status is stored and announced, and before the public
        /// CurrentStatusChanged event.
        /// </summary>
        protected virtual void OnCurrentStatusChanged() { }
    }

    /// <summary>A hosting page that also shows a popup.</summary>
    public abstract class BasePageVMAndHostWithPopup<ERelated, R, TChild, EStatus> : BasePageVMAndHost<ERelated, R, TChild, EStatus>
    {
        private object _PopupViewModel;
        private bool _IsPopupVisible;

        public object PopupViewModel { get { return _PopupViewModel; } set { if (value != _PopupViewModel) { _PopupViewModel = value; OnPropertyChanged("PopupViewModel"); } } }
        public bool IsPopupVisible { get { return _IsPopupVisible; } set { if (value != _IsPopupVisible) { _IsPopupVisible = value; OnPropertyChanged("IsPopupVisible"); } } }
    }

    /// <summary>A closeable hosting page that also shows a popup.</summary>
    public abstract class BaseCloseablePageVMAndHostWithPopup<ERelated, R, TChild, EStatus> : BasePageVMAndHostWithPopup<ERelated, R, TChild, EStatus>, ICloseableViewModel
    {
        protected BaseCloseablePageVMAndHostWithPopup()
        {
            // Same wiring as in BaseCloseablePageVM: the close button raises CloseRequired.
            _CloseButtonCommand = new hRelayCommand(OnCloseRequired);
        }

        public event EventHandler CloseRequired;

        public virtual void OnCloseRequired()
        {
            CloseRequired?.Invoke(this, EventArgs.Empty);
        }

    }

    /// <summary>
    /// A host of pages that is not itself a page.
    /// </summary>
    public abstract class BasePageHostVM<T, E> : IBasePageHostVM<T, E>, IDisposable
    {
        protected ILog _Log;
        /// <summary>
        /// The same delegation as in BasePageVMAndHost, for a host that has no result or Parent of
        /// its own.
        /// </summary>
        private readonly hPageHost<T, E> _Host;

        protected BasePageHostVM()
        {
            _Log = LogManager.GetLogger(GetType().Name);
            // The logger is set before the host is created; in this constructor, this
            // OnPropertyChanged is what reports the host's notices.
            _Host = new hPageHost<T, E>(this, OnPropertyChanged, e => OnCurrentStatusChanging(e), () => OnCurrentStatusChanged());
        }

        public bool IsWaiting { get { return _Host.IsWaiting; } set { _Host.IsWaiting = value; } }
        public AutoResetEvent WaitingARE { get { return _Host.WaitingARE; } set { _Host.WaitingARE = value; } }
        public bool WaitOne() { return _Host.WaitOne(); }
        public bool WaitOne(int pTimeoutMSec) { return _Host.WaitOne(pTimeoutMSec); }

        public virtual E CurrentStatus { get { return _Host.CurrentStatus; } set { _Host.CurrentStatus = value; } }
        public T CurrentViewModel { get { return _Host.CurrentViewModel; } set { _Host.CurrentViewModel = value; } }

        public event EventHandler CurrentStatusChanged { add { _Host.CurrentStatusChanged += value; } remove { _Host.CurrentStatusChanged -= value; } }
        public event EventHandler<PropertyChangingEventArgs> CurrentStatusChanging { add { _Host.CurrentStatusChanging += value; } remove { _Host.CurrentStatusChanging -= value; } }
        public event EventHandler CurrentViewModelChanged { add { _Host.CurrentViewModelChanged += value; } remove { _Host.CurrentViewModelChanged -= value; } }
        public event EventHandler<PropertyChangingEventArgs> CurrentViewModelChanging { add { _Host.CurrentViewModelChanging += value; } remove { _Host.CurrentViewModelChanging -= value; } }

        protected virtual void OnCurrentStatusChanging(PropertyChangingEventArgs e) { }
        protected virtual void OnCurrentStatusChanged() { }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string pPropertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(pPropertyName));
        }

        public virtual void Dispose() { }
    }

    /// <summary>
    /// The hosting state shared by the host view models: status with its changing/changed
    /// notices, the current child view model, and the event a waiting host blocks on.
    /// </summary>
    internal class hPageHost<T, E>
    {
        /// <summary>
        /// Used only as the sender of the four events, so subscribers see the hosting view model
        /// and never this helper.
        /// </summary>
        private readonly object _Owner;
        private readonly Action<string> _OnPropertyChanged;
        private readonly Action<PropertyChangingEventArgs> _OnStatusChanging;
        private readonly Action _OnStatusChanged;
        private E _CurrentStatus;
        private T _CurrentViewModel;

        internal hPageHost(object pOwner, Action<string> pOnPropertyChanged, Action<PropertyChangingEventArgs> pOnStatusChanging, Action pOnStatusChanged)
        {
            _Owner = pOwner;
            _OnPropertyChanged = pOnPropertyChanged;
            _OnStatusChanging = pOnStatusChanging;
            _OnStatusChanged = pOnStatusChanged;
        }

        /// <summary>
        /// A plain field: setting it from outside raises no notice; only WaitOne announces its
        /// changes.
        /// </summary>
        internal bool IsWaiting;
        /// <summary>
        /// Starts unsignalled. Each Set lets one WaitOne through and then resets by itself, so one
        /// result releases one wait.
        /// </summary>
        internal AutoResetEvent WaitingARE = new AutoResetEvent(false);

        internal event EventHandler CurrentStatusChanged;
        internal event EventHandler<PropertyChangingEventArgs> CurrentStatusChanging;
        internal event EventHandler CurrentViewModelChanged;
        internal event EventHandler<PropertyChangingEventArgs> CurrentViewModelChanging;

        internal bool WaitOne()
        {
            // Timeout.Infinite is -1, so this waits with no time limit and returns true once it is
            // released.
            return WaitOne(Timeout.Infinite);
        }

        /// <summary>
        /// IsWaiting is true only while the thread is blocked. Its notices are raised on the
        /// waiting thread, before and after the wait. For example, WaitOne(5000) with no Set within
        /// five seconds returns false, and IsWaiting goes back to false.
        /// </summary>
        internal bool WaitOne(int pTimeoutMSec)
        {
            IsWaiting = true;
            _OnPropertyChanged("IsWaiting");
            bool res = WaitingARE.WaitOne(pTimeoutMSec);
            IsWaiting = false;
            _OnPropertyChanged("IsWaiting");
            return res;
        }

        internal E CurrentStatus
        {
            get { return _CurrentStatus; }
            set
            {
                // The default comparer compares enums and other value types by value, so setting
                // the current status again raises nothing.
                if (!EqualityComparer<E>.Default.Equals(value, _CurrentStatus))
                {
                    // One args object is shared by the owner's hook and the public event. The
                    // order is: changing hook, changing event, store, PropertyChanged, changed
                    // hook, changed event. Handlers that run before the store see the old status.
                    var args = new PropertyChangingEventArgs("CurrentStatus");
                    _OnStatusChanging(args);
                    CurrentStatusChanging?.Invoke(_Owner, args);
                    _CurrentStatus = value;
                    _OnPropertyChanged("CurrentStatus");
                    _OnStatusChanged();
                    CurrentStatusChanged?.Invoke(_Owner, EventArgs.Empty);
                }
            }
        }

        internal T CurrentViewModel
        {
            get { return _CurrentViewModel; }
            set
            {
                // For reference types this is reference equality unless T overrides Equals.
                if (!EqualityComparer<T>.Default.Equals(value, _CurrentViewModel))
                {
                    // Unlike CurrentStatus, a view model change calls no owner hook, only the
                    // public events.
                    CurrentViewModelChanging?.Invoke(_Owner, new PropertyChangingEventArgs("CurrentViewModel"));
                    _CurrentViewModel = value;
                    _OnPropertyChanged("CurrentViewModel");
                    CurrentViewModelChanged?.Invoke(_Owner, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>A command that runs an action.</summary>
    public class hRelayCommand : ICommand
    {
        private readonly Action _Execute;

        public hRelayCommand(Action pExecute)
        {
            _Execute = pExecute;
        }

        /// <summary>
        /// Handlers given to add are discarded, so the event is never raised; CanExecute always
        /// returns true, so there is no state change to announce.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) { return true; }

        /// <summary>
        /// The parameter is ignored; the stored action runs on the calling thread.
        /// </summary>
        public void Execute(object parameter) { _Execute(); }
    }
}
