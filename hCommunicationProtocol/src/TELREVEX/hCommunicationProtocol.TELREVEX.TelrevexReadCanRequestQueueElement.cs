using System;
using System.Collections.Generic;
using hCommunicationProtocol.Virtual;
using velveVex;
using System.Threading;

namespace hCommunicationProtocol.TELREVEX
{
    /// <summary>
    /// Class used to store parameters and results of read CAN requests.
    /// </summary>
    public class TelrevexReadCanRequestQueueElement
    {
        #region Fields

        private velveVex.ILog _Log;
        #endregion


        #region Constructors
        public TelrevexReadCanRequestQueueElement()
        {
            _Log = velveVex.LogManager.GetLogger(this.GetType().Name);
            Status = E_ReadCanQueueElementStatus.New;
            // Starts unsignalled, and an AutoResetEvent releases one waiter per Set and then
            // resets itself.
            WaitingARE = new AutoResetEvent(false);
            // Taken from local time at construction. Age checks compare against DateTime.Now, so a
            // change to the clock shifts the measured age.
            CreationDateTime = DateTime.Now;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read CAN packet arguments
        /// </summary>
        public TelrevexWriteCanPacketArgs CanPacketArgs { get; set; }

        /// <summary>
        /// Read CAN packet result
        /// </summary>
        public TelrevexCanPacketMessage CanPacketResult { get; set; }

        /// <summary>
        /// Waiting handle for the queue element
        /// </summary>
        public AutoResetEvent WaitingARE { get; set; }

        /// <summary>
        /// Sender device address
        /// </summary>
        public byte DeviceAddress
        {
            get 
            {
                try
                {
                    // Throws NullReferenceException while CanPacketArgs is unset, because the
                    // constructor does not set it.
                    return CanPacketArgs.CanId.DeviceAddress;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Status of the queue element processing.
        /// </summary>
        public E_ReadCanQueueElementStatus Status { get; set; }

        /// <summary>
        /// Queue element creation date time.
        /// </summary>
        public DateTime CreationDateTime { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Checks if the request is there since more than pMsec
        /// </summary>
        /// <param name="pMsec">Time limit in milliseconds.</param>
        /// <returns>True if the request has been there since more than pMsec, false otherwise.</returns>
        public bool IsWaitingFromMoreThan(int pMsec)
        {
            try
            {
                var diff = DateTime.Now - CreationDateTime;
                // Strictly greater than, so a request exactly pMsec old is not yet counted as
                // waiting too long.
                return (diff.TotalMilliseconds > pMsec);
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
                throw;
            }
        }
        #endregion
    }
}
