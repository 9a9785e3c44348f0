/*
 * Describes the share of a can item handled by one circuit: its amount, status, colorant batch,
 * start and end times, and calibration data, with Parent pointing back to the owning
 * IDispensingCanItem.
 */
using hStorageManagementPCL;
using System;
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IDispensingCanItemCircuit
        :
        INotifyPropertyChanged  
    {
        ICircuit Circuit { get; set; }

        IDispensingAmount Amount { get; set; }

        E_DispensingType DispensingType { get; set; }

        E_DispensingCanItemStatus CanItemStatus { get; set; }

        bool IsDispensing { get; }

        string ColorantBatch { get; set; }

        IDispensingCanItem Parent { get; set; }

        bool RefillAfterDispenseNeeded { get; set; }

        bool IsRecirculation { get; set; }

        DateTime StartedDateTime { get; set; }
        
        DateTime TerminatedDateTime { get; set; }
        
        TimeSpan DispensingTime { get; }

        object DispenserCalibrationInfo { get; set; }
        
        object[] ApplicationSpecificInfo { get; set; }

        /// <summary>
        /// Create and commit are separate calls with no arguments or return values, so nothing
        /// passes between them through this interface.
        /// </summary>
        void CreateCanisterReservation();

        void CommitCanisterReservation();
    }
}
