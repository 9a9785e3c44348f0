using System.Collections.Generic;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Interface that defines "something" that will be a page managed by a IBasePageHostVM
    /// </summary>
    public interface IBasePageVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        IBasePageHostVM Parent { get; set; }
    }

    /// <summary>
    /// Interface that defines "something" that will be a page managed by a IBasePageHostVM
    /// </summary>
    public interface IBasePageVM<E, R> : IBasePageVM
    {
        /// <summary>
        /// True if this object has a result to obtain. False means that operrator can't set a Result.
        /// </summary>
        bool HasResult { get; set; }

        /// <summary>
        /// Defines a list of status this object can have.
        /// </summary>
        IEnumerable<E> RelatedStatusList { get; }

        /// <summary>
        /// Gets or sets the current related status.
        /// </summary>
        E CurrentRelatedStatus { get; set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        R Result { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [should have a SetResult after CurrentRelatedStatus change].
        /// If this is true, when CurrentRelatedStatus changes a result is generated, else the Result property has to be set.
        /// </summary>
        bool UnblockOnSetResult { get; set; }
    }
}
