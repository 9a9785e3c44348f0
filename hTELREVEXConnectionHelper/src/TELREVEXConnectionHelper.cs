/*
 * Abstract base for connection helpers. The settings interface passed to GetCommunicationChannel
 * selects the overload. Every base method returns null until a subclass overrides it.
 */
using velveVex;
using hCommunicationProtocol.Virtual;
using System.Collections.Generic;

namespace hTELREVEXConnectionHelper
{
    public abstract class TELREVEXConnectionHelper
    {
        /// <summary>
        /// Set for each instance and open to subclasses, which all log under this one fixed name.
        /// </summary>
        protected ILog _Log = LogManager.GetLogger("TELREVEXConnectionHelper");

        public TELREVEXConnectionHelper()
        {
        }

        /// <summary>
        /// Callers must handle null here, because this base version never builds a channel.
        /// </summary>
        public virtual ICommunicationChannel GetCommunicationChannel(ISAETVirtualSerialPortConnectionSettings pArgs)
        {
            return null;
        }

        public virtual ICommunicationChannel GetCommunicationChannel(ISAETEthernetConnectionSettings pArgs)
        {
            return null;
        }

        public virtual IEnumerable<string> GetAvailableSerialPorts()
        {
            return null;
        }
    }
}
