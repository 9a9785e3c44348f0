/*
 * Describes an item that exposes monitored validation entries and load status, reacts to a
 * monitored item changing, and shows validation advice through event arguments.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace hStorageManagementPCL
{

    public interface IHasAdvancedDataValidationItem : INotifyPropertyChanged
    {

        List<hAdvancedDataValidationMonitoredItem> AdvancedDataValidationMonitoringItems { get; }

        hStorageManagementPCL.E_AdvancedDataValidationLoadStatus AdvancedDataValidationLoadStatus { get; }

        hStorageManagementPCL.E_AdvancedDataValidationLoadStatus AdvancedDataValidationRefreshDefaultStatus { get; }

        void LoadAdvancedDataValidationItems(bool pOnlyChilds);

        void RefreshDefaultData();

        bool ManageMonitoredItemChanging(hAdvancedDataValidationMonitoredItem pItem, bool pIsMonitoringChilds);

        void ShowValidationAdvise(hAdvancedDataValidationAdviseEventArgs pArgs);

    }

}
