/*
 * Event data for a change in communication state. It carries the send result that triggered the
 * change, a status of error or restored, and the time the object was created.
 */
using System;

namespace VelvoVex
{
    [Serializable()]
    public class CommunicationErrorEventArgs : EventArgs
    {
        private SendMessageResult _MessageResult;
        private E_CommunicationErrorStatus _Status;
        /// <summary>
        /// Stamped with the local time when the object is built; the setter allows it to be
        /// overwritten later.
        /// </summary>
        private DateTime _Time = DateTime.Now;

        public CommunicationErrorEventArgs()
        {
        }

        /// <summary>
        /// Derives the status from the result: NoErrors gives Restored, and any other eResult gives
        /// Error. A null pMessageResult throws NullReferenceException, which the catch passes on.
        /// </summary>
        public CommunicationErrorEventArgs(SendMessageResult pMessageResult)
        {
            try
            {
                this._MessageResult = pMessageResult;
                if (this._MessageResult.eResult == E_MessageResult.NoErrors)
                {
                    this._Status = E_CommunicationErrorStatus.Restored;
                }
                else
                {
                    this._Status = E_CommunicationErrorStatus.Error;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes the status as given without checking it against the result's eResult, so the two
        /// values can disagree.
        /// </summary>
        public CommunicationErrorEventArgs(SendMessageResult pMessageResult, E_CommunicationErrorStatus pStatus)
        {
            this._MessageResult = pMessageResult;
            this._Status = pStatus;
        }

        public DateTime Time
        {
            get { return _Time; }
            set { _Time = value; }
        }

        public SendMessageResult MessageResult
        {
            get { return _MessageResult; }
            set { _MessageResult = value; }
        }

        public E_CommunicationErrorStatus Status
        {
            get { return _Status; }
            set { _Status = value; }
        }
    }
}
