/*
 * Holds a camera's frames and deletes their images on the device through the native CA_DeleteImage
 * call, changing the local list only when the device succeeds. DeleteImage needs mCamera for the
 * raw handle and status handling, and only the internal constructor sets it.
 */
using System;
using System.Runtime.InteropServices;
using Intel.Healthcare;
using Intel.Healthcare.Device;
using Intel.Healthcare.Exception;

namespace Intel.Healthcare
{
    public class Frames : GenericCollection<Frame>
    {
        internal Camera mCamera;

        public Frames()
        {
        }

        internal Frames(Camera camera)
        {
            mCamera = camera;
        }

        internal int Add(Frame value)
        {
            return InnerList.Add(value);
        }

        public void DeleteImage(HCHandleType framesHandle)
        {
            DeleteImage((int)framesHandle);
        }

        public void DeleteImage(int index)
        {
            HCStatus status = HCStatus.HC_Success;
            Frame frame;

            // HC_HANDLE_ALL (-3) deletes every image in one call. HC_NoMoreItems counts as
            // success, so an empty device still clears the list.
            if ((int)HCHandleType.HC_HANDLE_ALL == index)
            {
              status = NativeMethods.CA_DeleteImage(mCamera.deviceHandle.rawHandle, (IntPtr)(int)HCHandleType.HC_HANDLE_ALL);
              if (HCStatus.HC_NoMoreItems == status)
                        status = HCStatus.HC_Success;
              if (HCStatus.HC_Success != status)
                        mCamera.HandleReturnStatus(status);
              else
                        InnerList.Clear();
              // exit this function
                return;
            }

            // Otherwise index is a list position. The frame is removed only after the device
            // confirms deleting its image.
            frame = (Frame)InnerList[index];
            
            status = NativeMethods.CA_DeleteImage(mCamera.deviceHandle.rawHandle, frame.mImgHandle);
            if (HCStatus.HC_Success == status)
                InnerList.RemoveAt(index);
            else
                mCamera.HandleReturnStatus(status);
        }

        // Implement CA_DeleteImage by declaring with the correct signature as defined in the SDK PRD
        private class NativeMethods 
        {
            [DllImport("IntelHealthcareSDK.dll", EntryPoint = "CA_DeleteImage")]
            internal extern static HCStatus CA_DeleteImage(IntPtr cameraHandle, IntPtr imageHandle);
        }
    }
}
