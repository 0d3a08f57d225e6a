/*
 * Signals that a requested device could not be found. Each constructor only forwards to
 * HealthcareException, so catching that base also catches this type.
 */
using System;
using System.Runtime.Serialization;

namespace Intel.Healthcare.Exception
{
    [Serializable()]
    public class DeviceNotFoundException : HealthcareException
    {
        public DeviceNotFoundException()
        { }

        public DeviceNotFoundException(string message)
            : base (message)
        { }

        public DeviceNotFoundException(string message, System.Exception innerException)
            : base (message, innerException)
        { }

        /// <summary>
        /// Rebuilds the exception from serialized data, which deserialization of a Serializable
        /// exception needs.
        /// </summary>
        protected DeviceNotFoundException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }
    }
}
