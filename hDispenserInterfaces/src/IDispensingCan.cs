using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    /// <summary>
    /// Defines a can to be dispensed.
    /// </summary>
    public interface IDispensingCan : IList<IDispensingCanItem>, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        E_DispensingCanStatus Status { get; set; }

        /// <summary>
        /// Gets the total amount.
        /// </summary>
        IDispensingAmount TotalAmount { get; }

        /// <summary>
        /// Gets or sets the info.
        /// </summary>
        IDispensingCanInfo Info { get; set; }

        /// <summary>
        /// Gets or sets the dispensing type.
        /// </summary>
        E_DispensingType DispensingType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to proceed anyway.
        /// </summary>
        bool ProceedAnyway { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to abort if there is not enough quantity.
        /// </summary>
        bool AbortIfNotEnoughtQty { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to abort if in purge alarm.
        /// </summary>
        bool AbortIfInPurgeAlarm { get; set; }

        /// <summary>
        /// Gets or sets the completation counter.
        /// </summary>
        int CompletationCounter { get; set; }

        /// <summary>
        /// Gets or sets the dispenser calibration info.
        /// </summary>
        object DispenserCalibrationInfo { get; set; }

        /// <summary>
        /// Gets or sets the application specific info.
        /// </summary>
        object[] ApplicationSpecificInfo { get; set; }

        /// <summary>
        /// Gets or sets the current prepare can to dispense result.
        /// </summary>
        E_PrepareCanToDispenseResult CurrentPrepareCanToDispenseResult { get; set; }

        /// <summary>
        /// Gets or sets the current device.
        /// </summary>
        object CurrentDevice { get; set; }

        /// <summary>
        /// True if the can is busy.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Resets the current prepare can to dispense results.
        /// </summary>
        void ResetCurrentPrepareCanToDispenseResults();

        /// <summary>
        /// Gets the items involved with the given device.
        /// </summary>
        /// <param name="pDevice"></param>
        /// <returns></returns>
        IEnumerable<IDispensingCanItem> GetDeviceInvolvedItems(object pDevice);

        /// <summary>
        /// True if the can is in tolerance.
        /// </summary>
        bool IsInTolerance { get; }
    }
}
