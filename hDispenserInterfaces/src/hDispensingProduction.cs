using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// A production: the cans of one formula, dispensed one after the other.
    /// </summary>
    public interface IDispensingProduction : IList<IDispensingCan>
    {
        /// <summary>The can that further cans are copied from.</summary>
        IDispensingCan BaseCan { get; set; }

        /// <summary>Adds a copy of the base can.</summary>
        void AddNewBaseCanClone();
    }

    /// <summary>
    /// A production: the cans of one formula, dispensed one after the other.
    /// </summary>
    public class hDispensingProduction : ObservableCollection<IDispensingCan>, IDispensingProduction
    {
        public IDispensingCan BaseCan { get; set; }

        /// <summary>
        /// Adds a copy of the base can as the next can.
        /// </summary>
        public void AddNewBaseCanClone()
        {
            if (BaseCan is hDispensingCan)
            {
                hDispensingCan myClone = ((hDispensingCan)BaseCan).Clone();
                myClone.Info.CurrentCan = Count + 1;
                Add(myClone);
            }
        }
    }
}
