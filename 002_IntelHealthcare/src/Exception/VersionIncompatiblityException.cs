/*
 * Reports an incompatible version. It carries no extra data, and every constructor passes its
 * arguments unchanged to HealthcareException.
 */
using System;
using System.Runtime.Serialization;

namespace Intel.Healthcare.Exception
{
    [Serializable()]
    public class VersionIncompatiblityException : HealthcareException
    {
        public VersionIncompatiblityException()
        { }

        public VersionIncompatiblityException(string message)
            : base (message)
        { }

        public VersionIncompatiblityException(string message, System.Exception innerException)
            : base (message, innerException)
        { }

        /// <summary>
        /// Needed so a serialized instance can be deserialized.
        /// </summary>
        protected VersionIncompatiblityException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }
    }
}
