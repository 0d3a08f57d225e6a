/*
 * Reports failed communication with a remote party. The constructors add no state and forward
 * everything to HealthcareException.
 */
using System;
using System.Runtime.Serialization;

namespace Intel.Healthcare.Exception
{
    [Serializable()]
    public class RemoteCommunicationException : HealthcareException
    {
        public RemoteCommunicationException()
        { }

        public RemoteCommunicationException(string message)
            : base (message)
        { }

        public RemoteCommunicationException(string message, System.Exception innerException)
            : base (message, innerException)
        { }

        /// <summary>
        /// Lets a serialized instance be rebuilt through the base constructors.
        /// </summary>
        protected RemoteCommunicationException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }
    }
}
