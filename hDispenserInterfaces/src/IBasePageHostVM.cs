using System;
using System.ComponentModel;
using System.Threading;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Interface that defines something used to store pages.
    /// Pages are be used in the DispenserMaintenancePage
    /// </summary>
    public interface IBasePageHostVM : INotifyPropertyChanged
    {
        /// <summary>
        /// True if this object has been set to wait.
        /// </summary>
        bool IsWaiting { get; set; }

        /// <summary>
        /// Gets or sets the waiting ARE.
        /// </summary>
        AutoResetEvent WaitingARE { get; set; }

        /// <summary>
        /// Method used to wait for the ARE without a TimeoutMSec.
        /// </summary>
        /// <returns></returns>
        bool WaitOne();

        /// <summary>
        /// Method used to wait for the ARE with a TimeoutMSec.
        /// </summary>
        /// <param name="pTimeoutMSec"></param>
        /// <returns></returns>
        bool WaitOne(int pTimeoutMSec);
    }

    /// <summary>
    /// Interface that defines something used to store pages.
    /// Pages are be used in the DispenserMaintenancePage
    /// </summary>
    public interface IBasePageHostVM<E> : IBasePageHostVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the current status.
        /// </summary>
        E CurrentStatus { get; set; }

        /// <summary>
        /// Raised when current CurrentStatus has been changed.
        /// </summary>
        event EventHandler CurrentStatusChanged;

        /// <summary>
        /// Raised before current CurrentStatus has been changed
        /// </summary>
        event EventHandler<PropertyChangingEventArgs> CurrentStatusChanging;
    }

    /// <summary>
    /// Interface that defines something used to store pages.
    /// Pages are be used in the DispenserMaintenancePage
    /// </summary>
    public interface IBasePageHostVM<T, E> : IBasePageHostVM<E>, IBasePageHostVM, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the current view model.
        /// </summary>
        T CurrentViewModel { get; set; }

        /// <summary>
        /// Raised when current CurrentViewModel has been changed.
        /// </summary>
        event EventHandler CurrentViewModelChanged;

        /// <summary>
        /// Raised before current CurrentViewModel has been changed
        /// </summary>
        event EventHandler<PropertyChangingEventArgs> CurrentViewModelChanging;
    }
}
