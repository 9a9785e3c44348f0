/*
 * Event data for an alarm whose on/off reading changed, giving the alarm's index and its flag
 * before and after; AlarmStatusChangedEventArgs builds on it.
 */
using System;


namespace VelvoVex
{
    [Serializable()]   
    public class AlarmFlagChangedEventArgs : EventArgs
    {
        public bool PreviousFlag;
        /// <summary>
        /// -1 means no alarm index was given; the parameterless constructor leaves it at -1.
        /// </summary>
        public int EnumIndex = -1;
        public bool NewFlag = true;

        public AlarmFlagChangedEventArgs()
        { }

        public AlarmFlagChangedEventArgs(int pEnumIndex, bool pPreviousFlag, bool pNewFlag)
        {
            try
            {
                EnumIndex = pEnumIndex;
                PreviousFlag = pPreviousFlag;
                NewFlag = pNewFlag;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
