using System.IO;
using System.Runtime.InteropServices;
using System;

using Intel.Healthcare.Device;
using System.Drawing;

namespace Intel.Healthcare
{
  /// <summary>
  ///   Holds a frame of camera image data.
  /// </summary>
  /// <remarks>
  /// Instances of Frame are usually captured by the user
  /// pressing the device camera button.
  /// </remarks>
  public class Frame
  {
    internal Camera mCamera;

    internal IntPtr mImgHandle = IntPtr.Zero;
    internal System.Drawing.Size mImgSize = new System.Drawing.Size(0, 0);
    internal System.Drawing.Imaging.PixelFormat mImgPixelFormat;

    internal Frame(
        Camera camera,
        IntPtr imgHandle,
        Size imgSize,
        int imgPixeldepth)
    {
      this.mCamera = camera;
      this.mImgHandle = imgHandle;
      this.mImgSize = imgSize;

      // Depth is rounded down to the nearest bit count listed: 32 gives Format24bppRgb, 12 gives
      // Format8bppIndexed, and 3 or less, including 0 or a negative value, gives Undefined.
      if (24 <= imgPixeldepth)
      {
        mImgPixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
      }
      else if (16 <= imgPixeldepth)
      {
        mImgPixelFormat = System.Drawing.Imaging.PixelFormat.Format16bppRgb555;
      }
      else if (8 <= imgPixeldepth)
      {
        mImgPixelFormat = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
      }
      else if (4 <= imgPixeldepth)
      {
        mImgPixelFormat = System.Drawing.Imaging.PixelFormat.Format4bppIndexed;
      }
      else
      {
        mImgPixelFormat = System.Drawing.Imaging.PixelFormat.Undefined;
      }
    }


    #region public methods

    /// <summary>
    /// Uses only the image handle. Equals also requires the same handle, so equal frames hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
    {
      return this.mImgHandle.GetHashCode();
    }


    public override bool Equals(Object obj)
    {
      // The runtime types must match exactly, so a Frame never equals an instance of a derived
      // class.
      if ((null == obj) || (this.GetType() != obj.GetType()))
      {
        return false;
      }

      Frame other = (Frame)obj;

      return ((other.mCamera == this.mCamera) &&
          (other.mImgHandle == this.mImgHandle) &&
          (other.mImgSize.Equals(this.mImgSize)) &&
          (other.mImgPixelFormat == this.mImgPixelFormat));
    }

    #endregion

    #region public properties

    /// <summary>Gets the captured camera image.</summary>
    /// <value>
    ///   A System.Drawing.Image built from the captured camera image data.
    /// </value>
    /// <remarks>
    /// Each call reads the image data from the device into memory.
    /// </remarks>
    public System.Drawing.Image Image
    {
      get
      {
        System.Drawing.Bitmap bmp = null;

        HCStatus status;
        UInt32 bufferSize = 0;
        Byte[] buffer;

        // The first call passes no buffer and only asks for the size. HC_TargetTooSmall is the
        // expected answer there and is not handed on; every other status, including HC_Ok, is.
        status = NativeMethods.CA_GetImage(
          this.mCamera.deviceHandle.rawHandle, this.mImgHandle,
          System.IntPtr.Zero, ref bufferSize);

        // don't report the error, we're just figuring out the image size.
        if (HCStatus.HC_TargetTooSmall != status)
        {
          this.mCamera.HandleReturnStatus(status);
        }

        // allocate the buffer size required.
        buffer = new Byte[bufferSize];

        // get the data for this image result.
        status = NativeMethods.CA_GetImage(
          this.mCamera.deviceHandle.rawHandle, this.mImgHandle,
          buffer, ref bufferSize);
        // The second call fills the buffer that was sized from the first call's answer.
        this.mCamera.HandleReturnStatus(status);

        // use a memory stream to support the bitmap creation.
        bmp = new System.Drawing.Bitmap(new MemoryStream(buffer));

        // The MemoryStream is left open because a Bitmap made from a stream needs that stream for
        // its whole lifetime. The bytes must be an encoded image file, since Bitmap(Stream)
        // decodes a file format, not raw pixels. Each get returns a new Bitmap, which the caller
        // owns.
        return bmp;
      }
    }

    /// <summary>
    /// Gets the dimensions of the captured camera image.
    /// </summary>
    /// <value>
    /// System.Drawing.Size instance containing the height and width of the captured image.
    /// </value>
    public System.Drawing.Size ImageSize
    {
      get
      {
        return this.mImgSize;
      }
    }

    /// <summary>
    /// Gets the pixel format of the camera image.
    /// </summary>
    /// <value>
    /// System.Drawing.Imaging.PixelFormat instance representing the pixel format of the captured camera image.
    /// </value>
    public System.Drawing.Imaging.PixelFormat PixelFormat
    {
      get
      {
        return this.mImgPixelFormat;
      }
    }

    #endregion public properties

    #region native methods and types

    private class NativeMethods
    {
      #region native methods P/Invoke

      [DllImport(
         "IntelHealthcareSDK.dll",
         EntryPoint = "CA_GetImage"
         )]
      public static extern HCStatus
        CA_GetImage(IntPtr cameraHandle,
        IntPtr imageHandle,
        IntPtr image,
        ref UInt32 size);

      /// <summary>
      /// Same entry point as the IntPtr overload, which passes IntPtr.Zero to query the size. [In,
      /// Out] makes the bytes written by the native side visible in the managed array.
      /// </summary>
      [DllImport(
        "IntelHealthcareSDK.dll",
        EntryPoint = "CA_GetImage"
        )]
      public static extern HCStatus
        CA_GetImage(IntPtr cameraHandle,
        IntPtr imageHandle,
        [In, Out] Byte[] image,
        ref UInt32 size);

      #endregion
    }

    #endregion
  }
}
