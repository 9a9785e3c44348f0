using System;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a view model that can require to be closed.
    /// </summary>
    public interface ICloseableViewModel
    {
        /// <summary>
        /// Raised when a close is required.
        /// </summary>
        event EventHandler CloseRequired;
    }
}
