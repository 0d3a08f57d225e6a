/*
 * Root exception type for the device errors shown here. Every other exception in this namespace
 * derives from it.
 */
using System;
using System.Runtime.Serialization;

namespace Intel.Healthcare.Exception
{
    [Serializable()]
    public class HealthcareException : System.Exception
    {
        public HealthcareException()
        { }

        public HealthcareException(string message)
            : base (message)
        { }

        public HealthcareException(string message, System.Exception innerException)
            : base (message, innerException)
        { }

        /// <summary>
        /// Deserialization constructor. Without it, the Serializable attribute alone could not
        /// restore an instance.
        /// </summary>
        protected HealthcareException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }
    }
}
