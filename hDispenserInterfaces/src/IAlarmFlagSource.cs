using System.Linq;
using velveVex;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines something that has a flag / alarm.
    /// </summary>
    public interface IAlarmFlagSource
    {
        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        IAlarm Parent { get; set; }

        /// <summary>
        /// Gets or sets the flag.
        /// </summary>
        int Flag { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        IHasGetFlag Source { get; set; }

        /// <summary>
        /// True if property has to catch the ProperChanged events from the source.
        /// </summary>
        bool CatchPropertyChanged { get; set; }

        /// <summary>
        /// Gets or sets the name of the property to be catched.
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// Returns the flag on the source.
        /// </summary>
        /// <returns></returns>
        bool GetFlagOnSource();
    }
}
