/*
 * Holds one scale reservation: whether it is a generic connection or tied to a board's gravimetric
 * dispensing item, plus the last scale-weight write and when it happened. Board index and parent
 * can are read through the linked item, and a short label for logs is built from the reservation
 * type.
 */
using hDispenserInterfaces;
using syriRo.Protocol;
using System;

namespace syriRo.Dispenser
{
    public class ScaleReservation
    {
        public enum E_ScaleReservationType
        {
            GenericConnection, BoardConnection,
            None,
        }
        /// <summary>
        /// Starts as a generic connection with no weight written yet; LastWrittenWeightDateTime
        /// stays at MinValue until a time is set.
        /// </summary>
        public ScaleReservation()
        {
            ReservationType = E_ScaleReservationType.GenericConnection;
            LastWrittenWeightDateTime = DateTime.MinValue;
            LastWrittenWeightArgs = null;
        }

        /// <summary>
        /// Returns -1 when no board item is linked, so a board connection without an item is logged
        /// as BoardConnection_-1.
        /// </summary>
        public int BoardIndex
        {
            get
            {
                if (SingleBoardGravimetricDispensingItem != null)
                    return SingleBoardGravimetricDispensingItem.BoardIndex;
                return -1;
            }
        }

        public E_ScaleReservationType ReservationType { get; set; }
        public ScaleReservationService Parent { get; set; }

        public TELREVEXGravimetricDispensingItem SingleBoardGravimetricDispensingItem { get; set; }

        public IDispensingCanItem ParentDispensingCan
        {
            get
            {
                if (SingleBoardGravimetricDispensingItem != null)
                    return SingleBoardGravimetricDispensingItem.ParentDispensingCanItem;
                return null;
            }
        }

        public TELREVEXWriteScaleWeightArgs LastWrittenWeightArgs { get; set; }
        public DateTime LastWrittenWeightDateTime { get; set; }

        internal string ReservationLogInfo
        {
            get
            {
                string returnValue = "";

                // None has no case here, so it yields an empty string.
                switch (ReservationType)
                {
                    case E_ScaleReservationType.GenericConnection:
                        returnValue = "GenericConnection";
                        break;
                    case E_ScaleReservationType.BoardConnection:
                        returnValue = "BoardConnection_" + BoardIndex;
                        break;
                }
                return returnValue;
            }
        }
    }
}
