/*
 * Reports failed communication between processes. ServiceCommunicationException's Obsolete message
 * names this type as its replacement, and each constructor here simply forwards to
 * HealthcareException.
 */
using System;
using System.Runtime.Serialization;
using Intel.Healthcare.Exception;

namespace Intel.Healthcare.Exception
{
    [Serializable()]
    public class InterprocessCommunicationException : HealthcareException
    {
        public InterprocessCommunicationException()
        { }

        public InterprocessCommunicationException(string message)
            : base (message)
        { }

        public InterprocessCommunicationException(string message, System.Exception innerException)
            : base (message, innerException)
        { }

        /// <summary>
        /// Restores a serialized instance through the base chain down to System.Exception.
        /// </summary>
        protected InterprocessCommunicationException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }
    }
}
