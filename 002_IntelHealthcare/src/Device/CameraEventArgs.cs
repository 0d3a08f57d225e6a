using System;
namespace Intel.Healthcare.Device
{
    /// <summary>
    /// Event data that carries the Camera which raised the event
    /// </summary>
    public class CameraEventArgs : EventArgs
    {
        /// <summary>
        /// The camera that raised the event, set once on creation and returned unchanged to
        /// handlers.
        /// </summary>
        private Camera camera;
        internal CameraEventArgs(Camera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Returns the camera which triggered the event
        /// </summary>
        public Camera Camera
        {
            get
            {
                return camera;
            }
        }
    }
}// namespace Intel.Healthcare.Device
