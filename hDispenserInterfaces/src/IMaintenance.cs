/*
 * Keeps a dispenser's maintenance operations as an editable list, together with a data path, a
 * Required flag and a call that returns a bool.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IMaintenance 
        :
        IList<IMaintenanceOperation>,
        INotifyPropertyChanged
    {
        string DataPath { get; set; }

        IDispenser Parent { get; }

        bool Required { get; }

        bool ExecuteAllRequired();
    }
}
