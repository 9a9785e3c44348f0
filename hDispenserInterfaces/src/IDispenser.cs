using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a dispenser.
    /// </summary>
    public interface IDispenser : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// True if the dispenser manages canisters.
        /// </summary>
        bool ManageCanisters { get; }

        /// <summary>
        /// Gets or sets the available colorants.
        /// </summary>
        ObservableCollection<IColorantInfo> AvailableColorants { get; set; }

        /// <summary>
        /// Gets the canisters.
        /// </summary>
        ICanisters Canisters { get; }

        /// <summary>
        /// Gets the circuits.
        /// </summary>
        ICircuits Circuits { get; }

        /// <summary>
        /// Gets the dispenser mode.
        /// </summary>
        E_DispenserMode DispenserMode { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the dispenser mode can be changed.
        /// </summary>
        bool CanChangeDispenserMode { get; set; }

        /// <summary>
        /// Gets or sets the data path.
        /// </summary>
        string DataPath { get; set; }

        /// <summary>
        /// Gets the path for the given section.
        /// </summary>
        /// <param name="pSection"></param>
        /// <param name="pOwner"></param>
        /// <returns></returns>
        string GetPathForSection(E_StorableItemSection pSection, E_StorableItemSectionOwner pOwner);

        /// <summary>
        /// Gets the path for the given section.
        /// </summary>
        /// <param name="pSection"></param>
        /// <param name="pOwner"></param>
        /// <param name="pCreate"></param>
        /// <returns></returns>
        string GetPathForSection(E_StorableItemSection pSection, E_StorableItemSectionOwner pOwner, bool pCreate);

        /// <summary>
        /// Gets the features.
        /// </summary>
        IDispenserFeatures Features { get; }

        /// <summary>
        /// Gets the commands.
        /// </summary>
        IDispenserCommands Commands { get; }

        /// <summary>
        /// True if the dispenser has a settings page.
        /// </summary>
        bool HasSettingsPage { get; }

        /// <summary>
        /// Shows the settings page.
        /// </summary>
        void ShowSettingsPage();

        /// <summary>
        /// True if the dispenser has a maintenance page.
        /// </summary>
        bool HasMaintenancePage { get; }

        /// <summary>
        /// Shows the maintenance page.
        /// </summary>
        void ShowMaintenancePage();

        /// <summary>
        /// True if the dispenser needs maintenance.
        /// </summary>
        bool NeedMaintenance { get; }

        /// <summary>
        /// True if the dispenser has a calibration page.
        /// </summary>
        bool HasCalibrationPage { get; }

        /// <summary>
        /// Shows the calibration page.
        /// </summary>
        void ShowCalibrationPage();

        /// <summary>
        /// True if the dispenser has a manual commands page.
        /// </summary>
        bool HasManualCommandsPage { get; }

        /// <summary>
        /// Shows the manual commands.
        /// </summary>
        void ShowManualCommands();

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <returns></returns>
        bool OpenConnection();

        /// <summary>
        /// Closes the connection.
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Changes the dispenser mode.
        /// </summary>
        /// <param name="pNewMode"></param>
        /// <returns></returns>
        bool ChangeDispenserMode(E_DispenserMode pNewMode);

        /// <summary>
        /// Returns True if the dispenser is in alarm.
        /// </summary>
        /// <param name="pRefreshStatus"></param>
        /// <returns></returns>
        bool IsInAlarms(bool pRefreshStatus);

        /// <summary>
        /// Returns True if the dispenser is ready to dispense.
        /// </summary>
        /// <param name="pRefreshStatus"></param>
        /// <returns></returns>
        bool IsReadyToDispense(bool pRefreshStatus);

        /// <summary>
        /// Gets the alarms manager.
        /// </summary>
        IAlarmsManager AlarmsManager { get; }
    }
}
