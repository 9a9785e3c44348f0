/*
 * Event data for one step of an add, change or remove on a grid row. AlarmManagerBaseClass raises
 * one instance twice: first with a step such as Adding, then with the matching step such as Added,
 * changing EventType in between.
 */
using System;

namespace VelvoVex
{
    [Serializable]
    public class AlarmGridItemEventArgs : EventArgs
    {
        public AlarmGridItem Item;

        public E_AlarmGridItemEventType EventType = E_AlarmGridItemEventType.Unknown;

        public AlarmGridItemEventArgs()
        { }

        /// <summary>
        /// Builds args with no row attached, so Item is null.
        /// </summary>
        public AlarmGridItemEventArgs(E_AlarmGridItemEventType pEventType)
            : this(null, pEventType)
        { }

        public AlarmGridItemEventArgs(AlarmGridItem pItem, E_AlarmGridItemEventType pEventType)
        {
            Item = pItem;
            EventType = pEventType;
        }

        public enum E_AlarmGridItemEventType
        {
            Adding,
            Added,
            Changing,
            Changed,
            Removing,
            Removed,
            Unknown
        }
    }
}
