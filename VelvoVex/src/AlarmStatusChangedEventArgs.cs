/*
 * Event data for one alarm status transition. The constructor derives the inherited on/off flags
 * from the two statuses through IsFlagOn, so On to OnRecognized gives PreviousFlag true and
 * NewFlag true. Listeners can therefore tell a change in visibility apart from an acknowledgement.
 */
using System;
using hDispenserInterfaces;


namespace VelvoVex
{    
    [Serializable()]
    public class AlarmStatusChangedEventArgs : AlarmFlagChangedEventArgs
    {
        public E_AlarmStatus PreviousStatus;
        /// <summary>
        /// Holds the new status; the parameterless constructor leaves it On.
        /// </summary>
        public E_AlarmStatus NewStatusStatus = E_AlarmStatus.On;

        public AlarmStatusChangedEventArgs()
        { }

        public AlarmStatusChangedEventArgs(int pEnumIndex, E_AlarmStatus pPreviousStatus, E_AlarmStatus pNewStatus)
        {
            try
            {
                EnumIndex = pEnumIndex;
                PreviousStatus = pPreviousStatus;
                NewStatusStatus = pNewStatus;

                PreviousFlag = AlarmManagerBaseClass.IsFlagOn(pPreviousStatus);
                NewFlag = AlarmManagerBaseClass.IsFlagOn(pNewStatus);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
