using System;

namespace Intel.Healthcare.Device
{
    /// <summary>
    /// Opaque Handle type used to pass device specific handles between functions.
    /// </summary>
    /// <remarks>Not expected to be used by application developers.</remarks>
    internal struct HCHandle
    {
        /// <summary>
        /// Wraps a raw native handle so it is not mixed up with other IntPtr values.
        /// </summary>
        private IntPtr mHandle;
        internal HCHandle(IntPtr val) { mHandle = val; }
        internal IntPtr rawHandle { get { return mHandle; } }
    }// HCHandle
}// namespace Intel.Healthcare.Device
