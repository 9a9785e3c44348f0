/*
 * Lists read-only capabilities of a can elevator: whether it is automatic, whether it has an
 * encoder and its resolution, maximum height, a move-at command, and how it moves around placing
 * and removing cans.
 */
using System.ComponentModel;

namespace hDispenserInterfaces
{
    public interface IElevatorFeatures
        :
            INotifyPropertyChanged
    {
        bool IsAutomatic { get; }

        bool HasEncoder { get; }

        double EncoderResolutionMm { get;  }
        
        double MaxHeightMm { get; }

        bool HasMoveAtCommand { get; }

        E_InProductionElevatorMoveUpBehaviour BeforePlaceCanElevatorMoveUpBehaviour { get; }

        E_InProductionElevatorMoveDownBehaviour AfterRemoveCanElevatorMoveDownBehaviour { get; }

        E_InProductionElevatorMoveDownBehaviour AfterLastRemoveCanElevatorMoveDownBehaviour { get; }
    }
}
