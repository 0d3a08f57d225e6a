/*
 * Obsolete with error set to true, so any reference to this type fails to compile.
 */
using System;
namespace Intel.Healthcare.Exception
{
    [Obsolete("ServiceCommunicationException is deprecated and has been replaced by InterprocessCommunicationException", true)]
    public class ServiceCommunicationException : HealthcareException
    {
        public ServiceCommunicationException()
        { }
    }
}
