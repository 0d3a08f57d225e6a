using System;
using System.Drawing;
using Intel.Healthcare;
using Intel.Healthcare.Properties;
using System.Runtime.InteropServices;
using System.Text;

namespace Intel.Healthcare.Device
{
	/// <summary>
	/// Handles connection and interaction with a camera attached to the computer.
	/// </summary>
	public class Camera: Device
	{
		/// <summary>
		/// Initial capacity of the option buffer for CA_GetSupportedOptions. If the native side
		/// answers HC_TargetTooSmall, the buffer is reallocated from the count it reports, so this
		/// only sizes the first attempt.
		/// </summary>
		private const int CAMERA_INITIAL_OPTIONS_SIZE = 17; //17 is current number of Camera Option Enumerations
		
		private const int MAX_FAULT_STRING_LENGTH = 8000;

	    /// <summary>
	    /// These defaults stand in for a zero video size or frame rate in SetAllParameters.
	    /// ReleaseDevice also resets the cached values to them.
	    /// </summary>
	    private const int DEFAULT_VIDEO_FRAME_RATE = 30;
	    private const int DEFAULT_WIDTH = 640;
	    private const int DEFAULT_HEIGHT = 480;

	    /// <summary>
	    /// First-try capacity for the resolution and frame-rate queries. Each query retries once
	    /// with the exact count the native side reports on HC_TargetTooSmall.
	    /// </summary>
	    private const int CAMERA_RESOLUTION_FRAMERATE_SIZE = 20;
	    /// <summary>
	    /// Illumination value cached while unreserved. SetAllParameters pushes it on the next
	    /// ReserveDevice and clears the flag once applied.
	    /// </summary>
	    private int mIlluminationLevel;
	    private bool mIlluminationLevelSet;

	    /// <summary>
	    /// mVideoSet means a video change is waiting for SetAllParameters. mVideoFrameRateSet and
	    /// mVideoSizeSet record which half was given, so a setter supplying the other half can push
	    /// both at once.
	    /// </summary>
	    private bool mVideoSet;
	    private bool mImageSizeSet;
	    /// <summary>
	    /// Lets ReleaseDevice stop a preview that the caller left running.
	    /// </summary>
	    private bool mPreviewing;

	    private float mVideoFrameRate = DEFAULT_VIDEO_FRAME_RATE;
	    private bool mVideoFrameRateSet;
	    private Size mVideoSize = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);
	    private bool mVideoSizeSet;
	    private Size mImageSize = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);
		
		/// <summary>
		/// HCImageProperties structure used in obtaining image and its properties
		/// </summary>
		private struct HCImageProperties
		{
			/// <summary>
			/// These fields are marshalled in this order into CA_GetImageProperties, with
			/// Marshal.SizeOf as the size. Reordering or retyping them changes the layout the
			/// native call fills.
			/// </summary>
			internal int imageWidth;
			internal int imageHeight;
			internal int imageBitDepth;
			internal HCImageType imageType;

			public int ImageWidth
			{
				get
				{
					return (this.imageWidth);
				}
				set
				{
					this.imageWidth = value;
				}
			}

			public int ImageHeight
			{
				get
				{
					return (this.imageHeight);
				}
				set
				{
					this.imageHeight = value;
				}
			}

			public int ImageBitDepth
			{
				get
				{
					return (this.imageBitDepth);
				}
				set
				{
					this.imageBitDepth = value;
				}
			}

			public HCImageType ImageType
			{
				get
				{
					return (this.imageType);
				}
				set
				{
					this.imageType = value;
				}
			}
		} 

		/// <summary>
		/// Property to find out if the camera was in Portrait Mode
		/// </summary>
	    public bool PortraitMode
	    {
	        get
	        {
	            bool portraitModeFlg = false; //ref boolean value

	            // Unlike the other getters, this does not call ReserveDevice. It queries whatever
	            // handle is currently held.
	            HCStatus returnValue = NativeMethods.CA_GetPortraitMode(mDeviceHandle, ref portraitModeFlg);
	            if (HCStatus.HC_Success != returnValue)
	            {
	                HandleReturnStatus(returnValue);
	            }
	            return portraitModeFlg;
	        }
	    }
		

	    /// <summary>
		/// Create a new connection to a camera
		/// </summary>
		public Camera()
			:
			base("Camera", "")
		{
		}

		/// <summary>
		/// Create a new connection to a camera
		/// </summary>
		/// <param name="friendlyName">Friendly name of the camera to connect to. </param>
		public Camera(String friendlyName)
			:
			base("Camera", friendlyName)
		{
			this.mFriendlyName = friendlyName;
		}

		/// <summary>
		/// Wraps a native handle that already exists.
		/// </summary>
		internal Camera(IntPtr camera)
			:
			base("Camera", camera)
		{
			this.mFriendlyName = "Camera Device";
		}

		/// <summary>
		/// Collection of frames captured from the camera
		/// Camera must be connected and reserved for this to 
		/// return a valid result.
		/// </summary>
		public Frames Frames
		{
			get
			{
				// Returns null instead of reserving, so callers must reserve first.
				if (this.mIsReserved == false)
				{
					//Please note "(ReserveDevice());" can be used here if you need to force
					//the device to be reserved this check is to help maintain VidCap standards
					return (null);
				}

				return (GetFrames());
			}
		}
		
	   /// <summary>
		/// Get the supported options and the related range for a given camera
		/// </summary>
		/// <returns>CameraOptions object representing the available camera options</returns>
		public CameraOptions SupportedOptions
		{
			get
			{
				return this.GetSupportedOptions();
			}
		}
		
		/// <summary>
		/// Gets or sets the Illumination Level of the device.
		/// </summary>
		public int IlluminationLevel
		{
			get
			{
				int illuminationLevel = 0;
				// ReserveDevice also runs SetAllParameters, so settings cached while unreserved
				// are applied before the value is read.
				ReserveDevice();
				HCStatus returnValue = NativeMethods.CA_GetIlluminationLevel(mDeviceHandle, ref illuminationLevel);

				if (HCStatus.HC_Success != returnValue)
				{
					HandleReturnStatus(returnValue);
				}
				return illuminationLevel;
			}
			set
			{
				// 0 to 99 inclusive: -1 and 100 throw.
				if ((value < 0) || (value > 99)) //The valid range for IlluminationLevel is 0 -99
				{
					throw new ArgumentException(Properties.Resources.mustBePostivie, "value");
				}

				// Reserved: written straight to the device. Otherwise it is kept for
				// SetAllParameters.
				if (mIsReserved == true)
				{
					HCStatus returnValue = NativeMethods.CA_SetIlluminationLevel(mDeviceHandle, value);
					HandleReturnStatus(returnValue);
				}
				else
				{
					mIlluminationLevelSet = true;
					mIlluminationLevel = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets Frame Rate of Frame Captured
		/// </summary>
		public float VideoFrameRate
		{
			get
			{				
				int width = 0;
				int height = 0;
				float fps = 0;

				ReserveDevice();

				HCStatus returnValue = NativeMethods.CA_GetVideoParameters(mDeviceHandle, ref width, ref height, ref fps);
				if (HCStatus.HC_Success != returnValue)
				{
					HandleReturnStatus(returnValue);
				}
				return fps;
			}
			set
			{
				if (value < 0)  
				{
					throw new ArgumentException(Properties.Resources.mustBePostivie, "value");
				}

				// CA_SetVideoParameters takes size and rate together. The rate goes out now only
				// if a size is already pending; otherwise it waits for SetAllParameters at the
				// next ReserveDevice.
				if (true == mIsReserved && mVideoSizeSet == true)
				{
					int width = this.mVideoSize.Width;
					int height = this.mVideoSize.Height;

					HCStatus returnValue;

					returnValue = NativeMethods.CA_SetVideoParameters(mDeviceHandle, ref width, ref height, ref value);
					HandleReturnStatus(returnValue);
					// All pending flags are cleared so SetAllParameters does not apply the same
					// change again.
					mVideoSet = false;
					mVideoFrameRateSet = false;
					mVideoSizeSet = false;
				}
				else
				{
					this.mVideoFrameRate = value;
					mVideoSet = true;
					mVideoFrameRateSet = true;			
				}
			}
		}

		/// <summary>
		/// Gets or sets video size of Frame Captured
		/// </summary>
		public Size VideoSize 
		{
			get
			{
				int width = 0;
				int height = 0;
				float fps = 0;

				ReserveDevice();

				HCStatus returnValue = NativeMethods.CA_GetVideoParameters(mDeviceHandle, ref width, ref height, ref fps);
				if (HCStatus.HC_Success != returnValue)
				{
					HandleReturnStatus(returnValue);
				}

				return new Size(width, height);
			}
			set
			{
				if ((value.Height < 0) || (value.Width < 0))
				{
					throw new ArgumentException(Properties.Resources.mustBePostivie, "value");
				}

				// Mirror of the VideoFrameRate setter: applied now only when a rate is already
				// pending.
				if (true == mIsReserved && mVideoFrameRateSet == true)
				{
					//VideoSizeSet can be executed  only if sufficient information has been provided
					// and device is reserved
					HCStatus returnValue;

					int width = value.Width;
					int height = value.Height;

					// The cached rate is passed by reference, so whatever the call writes back
					// stays in the field.
					returnValue = NativeMethods.CA_SetVideoParameters(mDeviceHandle, ref width, ref height, ref mVideoFrameRate);
					if (HCStatus.HC_Success != returnValue)
					{
						HandleReturnStatus(returnValue);
					}
					mVideoSet = false;
					mVideoFrameRateSet = false;
					mVideoSizeSet = false;
				}
				else
				{
					this.mVideoSize = value;
					this.mVideoSet = true;
					this.mVideoSizeSet = true;
				}
			}
		}

	    /// <summary>
	    /// Gets or sets video size of current Image 
	    /// </summary>
	    public Size ImageSize 
		{
			get
			{
				int width = 0;
				int height = 0;

				ReserveDevice();
				HCStatus returnValue = NativeMethods.CA_GetImageParameters(mDeviceHandle, ref width, ref height);
				if (HCStatus.HC_Success != returnValue)
				{
					HandleReturnStatus(returnValue);
				}

				return new Size(width, height);
			}
			set
			{
				if ((value.Height < 0) || (value.Width < 0))
				{
					throw new ArgumentException(Properties.Resources.mustBePostivie, "value");
				}

				// Unlike the video setters, image size needs no partner value, so reservation
				// alone decides.
				if (true == mIsReserved)
				{
					//ImageSize can be set directly only if the device is reserved
					HCStatus returnValue;

					int width = value.Width;
					int height = value.Height;

					returnValue = NativeMethods.CA_SetImageParameters(mDeviceHandle, ref width, ref height);
					HandleReturnStatus(returnValue);
				}
				else
				{
					this.mImageSizeSet = true;
					this.mImageSize = value;
				}
			}

		}

	    public Size[] SupportedImageFrameResolutions
	    {
	        get
	        {
	            ReserveDevice();
				
	            // Two-pass query. Count goes in as the capacity and comes back as the number of
	            // entries. On HC_TargetTooSmall, exact-size arrays are allocated and the call is
	            // repeated.
	            int[] heights = new int[CAMERA_RESOLUTION_FRAMERATE_SIZE];
	            int[] widths = new int[CAMERA_RESOLUTION_FRAMERATE_SIZE];

	            int Count = CAMERA_RESOLUTION_FRAMERATE_SIZE;

	            HCStatus returnValue = NativeMethods.CA_GetSupportedImageFrameResolutions(mDeviceHandle, widths, heights, ref Count);

                if (HCStatus.HC_TargetTooSmall == returnValue)
                {
                    heights = new int[Count];
                    widths = new int[Count];

                    returnValue = NativeMethods.CA_GetSupportedImageFrameResolutions(mDeviceHandle, widths, heights, ref Count);
                }

	            if (HCStatus.HC_Success != returnValue)
	            {
	                HandleReturnStatus(returnValue);
	            }

                // Sized from the returned Count, not the buffer length: 7 entries in a 20-slot
                // buffer give 7 sizes.
                Size[] supportedResolution = new Size[Count];

                for (int i = 0; i < Count; i++)
                {
                    // Size is a struct. Indexing an array element assigns in place, so these
                    // writes reach the array.
                    supportedResolution[i].Width = widths[i];
                    supportedResolution[i].Height = heights[i];
                }
	                
	            return supportedResolution;
	        }
	    }

        /// <summary>
        /// Same two-pass pattern as SupportedImageFrameResolutions.
        /// </summary>
        public Size[] SupportedVideoFrameResolutions
	    {
	        get
	        {
	            ReserveDevice();

	            int[] heights = new int[CAMERA_RESOLUTION_FRAMERATE_SIZE];
	            int[] widths = new int[CAMERA_RESOLUTION_FRAMERATE_SIZE];

	            int Count = CAMERA_RESOLUTION_FRAMERATE_SIZE;

	            HCStatus returnValue = NativeMethods.CA_GetSupportedVideoFrameResolutions(mDeviceHandle, widths, heights, ref Count);
	            //Buffer might be too small so readjust
                if (HCStatus.HC_TargetTooSmall == returnValue)
                {
                    heights = new int[Count];
                    widths = new int[Count];

                    returnValue = NativeMethods.CA_GetSupportedVideoFrameResolutions(mDeviceHandle, widths, heights, ref Count);
                }

	            if (HCStatus.HC_Success != returnValue)
	            {
	                HandleReturnStatus(returnValue);
	            }

	            Size[] supportedResolution = new Size[Count];

	            for (int i = 0; i < Count; i++)
	            {
	                supportedResolution[i].Width = widths[i];
	                supportedResolution[i].Height = heights[i];
	            }

	            return supportedResolution;
	        }
	    }

        /// <summary>
        /// Get supported frame rate for specific resolution
        /// </summary>
        /// <param name="objVideoResolution">Video resolution for which supported frame rates have to be found.
        /// CanBe got through "SupportedVideoFrameResolutions"</param>
        /// <returns>Array of supported frame rates.</returns>
        public float[] GetSupportedVideoFrameRates(Size objVideoResolution)
        {
            // Zero is accepted; only negative dimensions are rejected.
            if ((objVideoResolution.Width < 0) || (objVideoResolution.Height < 0))
            {
                throw new ArgumentException(Properties.Resources.mustBePostivie, "VideoResolution");
            }

            ReserveDevice();
            
            int width = objVideoResolution.Width;
            int height = objVideoResolution.Height;
            float[] supportedVideoFrameRates = new float[CAMERA_RESOLUTION_FRAMERATE_SIZE];
            int size = CAMERA_RESOLUTION_FRAMERATE_SIZE;

            HCStatus returnValue = NativeMethods.CA_GetSupportedVideoFrameRates(mDeviceHandle, width, height, supportedVideoFrameRates, ref size);
            //Buffer might be too small so readjust
            if (HCStatus.HC_TargetTooSmall == returnValue)
            {
                supportedVideoFrameRates = new float[size];

                returnValue = NativeMethods.CA_GetSupportedVideoFrameRates(mDeviceHandle, width, height, supportedVideoFrameRates, ref size);
            }
            if (HCStatus.HC_Success != returnValue)
            {
                HandleReturnStatus(returnValue);
            }
            // Trimmed to the count the native side reported, so unused buffer slots are dropped.
            float[] supportedFrameRates = new float[size];
            for (int i = 0; i < size; i++)
            {
                supportedFrameRates[i] = supportedVideoFrameRates[i];
            }
            return supportedFrameRates;
        }

        /// <summary>
        /// Get supported video resolutions for the frame rate
        /// </summary>
        /// <param name="fps">Supported frame rate CanBe got through GetSupportedVideoFrameRates</param>
        /// <returns>Array of supported resolution corresponding to a Frame Rate.
        ///</returns>
        public Size[] GetSupportedVideoResolutionsForFrameRate(float fps)
        {
            // Zero is accepted; only a negative rate is rejected.
            if (fps < 0)
            {
                throw new ArgumentException(Properties.Resources.mustBePostivie, "FrameRate");
            }

            ReserveDevice();

            int[] heights = new int[CAMERA_RESOLUTION_FRAMERATE_SIZE];
            int[] widths = new int[CAMERA_RESOLUTION_FRAMERATE_SIZE];

            int Count = CAMERA_RESOLUTION_FRAMERATE_SIZE;

            HCStatus returnValue = NativeMethods.CA_GetSupportedVideoResolutionsForFrameRate(mDeviceHandle, fps, widths, heights, ref Count);
            //Buffer might be too small so readjust
            if (HCStatus.HC_TargetTooSmall == returnValue)
            {
                heights = new int[Count];
                widths = new int[Count];

                returnValue = NativeMethods.CA_GetSupportedVideoResolutionsForFrameRate(mDeviceHandle, fps, widths, heights, ref Count);
            }
            if (HCStatus.HC_Success != returnValue)
            {
                HandleReturnStatus(returnValue);
            }

            Size[] supportedResolution = new Size[Count];

            for (int i = 0; i < Count; i++)
            {
                supportedResolution[i].Width = widths[i];
                supportedResolution[i].Height = heights[i];
            }

            return supportedResolution;
        }

		/// <summary>
		/// Private function to call through the C SDK an retrieve the various 
		/// settings from the camera class.
		/// </summary>
		/// <returns></returns>
		private CameraOptions GetSupportedOptions()
		{
			HCStatus returnValue;

			uint returnLength = 0;
			CameraOptions currentCameraOptions = new CameraOptions();
			CameraOption camOption;
			CameraOptionEnum[] options = new CameraOptionEnum[CAMERA_INITIAL_OPTIONS_SIZE];

			// In/out value: capacity on the way in, number of options on the way out.
			returnLength = CAMERA_INITIAL_OPTIONS_SIZE;
			ReserveDevice();
			returnValue = NativeMethods.CA_GetSupportedOptions(mDeviceHandle, options, ref returnLength);
			if (returnValue == HCStatus.HC_TargetTooSmall)
			{
				// The retry allocates one slot more than the reported count.
				options = new CameraOptionEnum[returnLength + 1];
				returnValue = NativeMethods.CA_GetSupportedOptions(mDeviceHandle, options, ref returnLength);
			}
  
			if (returnValue != HCStatus.HC_Success)
			{
				HandleReturnStatus(returnValue);
			}
			
			// Each option costs a further CA_GetOptionRange call, plus a ReserveDevice that reruns
			// SetAllParameters.
			for(uint i = 0; i < returnLength; ++i)
			{
                camOption = new CameraOption();
                camOption = GetOptionRange(options[i]);
				currentCameraOptions.Add(camOption);
			}
		
			return currentCameraOptions;
		}

		/// <summary>
		/// Private helper function to update CameraOptionRange in the given camera Option
		/// </summary>
		/// <param name="optionEnum"></param>
		/// <returns>Camera Option updated with Camera Option Range</returns>
		private CameraOption GetOptionRange(CameraOptionEnum optionEnum)
		{
			HCStatus returnValue;

			CameraOption Option = new CameraOption();
			CameraOption.CameraOptionRange range = new CameraOption.CameraOptionRange();

			ReserveDevice();

			returnValue = NativeMethods.CA_GetOptionRange(mDeviceHandle, optionEnum, ref range);
			// Only HC_TargetTooSmall skips HandleReturnStatus. The range fields are copied
			// whatever the status was.
			if (HCStatus.HC_TargetTooSmall != returnValue)
			{
				HandleReturnStatus(returnValue);
			}

            Option.mStepSize = range.stepSize;
            Option.mMaxValue = range.MaxValue;
            Option.mMinValue = range.MinValue;
            Option.mDefaultValue = range.DefaultValue;
            Option.mDescription = optionEnum;

			return Option;	
		}

		/// <summary>
		/// This method sets values to the supported options
		/// Note: If Camera was opened, it would be reopened to check the 
		/// validity of all settings.
		/// </summary>
		/// <param name="objOptionValue">New value for the option</param>
		/// <param name="option">Option value being set</param>
		public void SetOptionValue(CameraOption option, int objOptionValue)
		{
			ReserveDevice();

			HCStatus returnValue;

			//Check if option is valid
		    CameraOptions objOptions = GetSupportedOptions();
		    for (int i = 0; i < objOptions.Count; i++)
		    {
		        if (option.mDescription == objOptions[i].mDescription)
		        {
		            returnValue = NativeMethods.CA_SetOptionValue(mDeviceHandle, option.mDescription, ref objOptionValue);
		            // HC_TargetTooSmall leaves without reporting a status.
		            if (HCStatus.HC_TargetTooSmall == returnValue)
		            {
		                break;
		            }

		            HandleReturnStatus(returnValue);
		            // Stops at the first matching option.
		            return;
		        }
		    }
		}

		/// <summary>
		/// Starts the preview. Check to see if the device is reserved.
		/// </summary>
		/// <param name="winHand">Handle to the Window to display the data</param>
		public void StartPreview(IntPtr winHand)
		{
			ReserveDevice();

			HCStatus returnValue;

			// A zero handle uses the overload that passes a null pointer. Any other handle is
			// passed by reference.
			if (IntPtr.Zero == winHand)
			{
				returnValue = NativeMethods.CA_StartPreview(mDeviceHandle, IntPtr.Zero);
			}
			else
			{
				returnValue = NativeMethods.CA_StartPreview(mDeviceHandle, ref winHand);
			}

			if (HCStatus.HC_Success == returnValue)
			{
				mPreviewing = true; // So we can clean up if the caller leaves us hanging
			}

			HandleReturnStatus(returnValue);
		}

		/// <summary>
		/// Starts the preview. Check to see if the device is reserved.
		/// </summary>
		public void StartPreview()
		{
			ReserveDevice();

			HCStatus returnValue = NativeMethods.CA_StartPreview(mDeviceHandle, IntPtr.Zero);
			if (HCStatus.HC_Success == returnValue)
			{
				mPreviewing = true; // So we can clean up if the caller leaves us hanging
			}			

			HandleReturnStatus(returnValue);	
		}
		
		/// <summary>
		/// This method sets the flag indicating that the next call to ProcessCapturedImage should 
		/// capture and save an image. Camera Preview must be active before calling this function.
		/// </summary>
		public void CaptureFrame()
		{
			ReserveDevice();

			HCStatus returnValue = NativeMethods.CA_CaptureFrame(mDeviceHandle);
			HandleReturnStatus(returnValue);
		}
        	
		/// <summary>
		/// Private function to call through the C SDK to retrieve the various 
		/// settings from the camera class.
		/// </summary>
		/// <returns></returns>
		private Frames GetFrames()
		{
			Frames frames = new Frames(this);

			HCStatus returnValue;

			IntPtr imagesVariant = IntPtr.Zero;

			frames.Clear();

			HCImageProperties imgProp = new HCImageProperties();

			// start it off
			returnValue = NativeMethods.CA_FirstImage(mDeviceHandle, ref imagesVariant);
			// An empty image list gives null, not an empty collection. Callers of Frames therefore
			// see null here and also when unreserved.
			if (returnValue == HCStatus.HC_NoMoreItems)
			{
				return null;
			}

			HandleReturnStatus(returnValue);

			// Walks the native list until a status other than HC_Success. HC_NoMoreItems ends the
			// loop normally; anything else is reported.
			while (returnValue == HCStatus.HC_Success)
			{
				// The struct size is passed so the native side knows how much it may fill.
				NativeMethods.CA_GetImageProperties(mDeviceHandle, imagesVariant, ref imgProp, Marshal.SizeOf(imgProp));

				frames.Add( new Frame(this, imagesVariant, new Size(imgProp.imageWidth, imgProp.imageHeight), imgProp.imageBitDepth));

				//get next.
				returnValue = NativeMethods.CA_NextImage(mDeviceHandle, ref imagesVariant);
			}

			if (returnValue != HCStatus.HC_NoMoreItems)
			{
				HandleReturnStatus(returnValue);
			}

			return frames;
		}
		
		/// <summary>
		/// This method stops the preview
		/// </summary>
		public void StopPreview()
		{
			// Reserving here also runs SetAllParameters.
			if (false == mIsReserved)
			{
				ReserveDevice();
			}

			HCStatus returnValue = NativeMethods.CA_StopPreview(mDeviceHandle);
			HandleReturnStatus(returnValue);			
		}					

		
		/// <summary>
		/// Retrieve the last fault reported by the camera
		/// </summary>
		/// <value>
		/// String containing the text of the last fault, or empty string if the call cannot be made.
		/// </value>
		protected override string LastError
		{
			get
			{
				string lastError="";

				try
				{
					HCStatus returnValue;

					int returnLength = 0;
					// Size probe with no buffer. HC_TargetTooSmall is the expected answer and
					// carries the length; any other status, success included, gives the fixed
					// text.
					returnValue = NativeMethods.CA_GetLastError(mDeviceHandle, IntPtr.Zero, ref returnLength);
					if (returnValue != HCStatus.HC_TargetTooSmall)
					{
						return ("Unable to get last error");
					}
					
					// One extra character of capacity: a 12-character message gets capacity 13.
					StringBuilder message = new StringBuilder("", returnLength +1);
					returnValue = NativeMethods.CA_GetLastError(mDeviceHandle, message, ref returnLength);
					if (returnValue != HCStatus.HC_Success)
					{
						return ("Unable to get last error");
					}

					lastError = message.ToString();
				}
				catch
				{
					return ("Unable to get last error");
				}

				return (lastError);
			}
		}


		/// <summary>
		/// Reserve this camera device. This method will start up the camera.
		/// The newly opened camera's settings will default to last used
		/// setting.
		/// </summary>
		public void ReserveDevice()
		{
			// Default wait of 30000 ms, that is 30 seconds.
			ReserveDevice(30000);
		}

		/// <summary>
		/// Reserve this camera device. This method will start up the camera.
		/// The newly opened camera's settings will default to last used
		/// setting.
		/// </summary>
		/// <param name="acquisitionTimeoutMS">The time in milliseconds to attempt to reserve the device</param>
		public void ReserveDevice(int acquisitionTimeoutMS)
		{
			//Check for invalid input
			if (acquisitionTimeoutMS < 0)
			{
				//throw argumentexception
				throw new ArgumentException(Properties.Resources.mustBePostivie, "acquisitionTimeoutMS");
			}
			// The native reserve happens only once, but SetAllParameters runs on every call. Most
			// members reserve first, so any member applies pending settings.
			if (mIsReserved != true)
			{
				HCStatus returnValue;
				// The second argument is only the starting capacity. The builder grows to hold the
				// whole name.
				StringBuilder cameraFriendlyBuilder = new StringBuilder(this.mFriendlyName, 2);
				returnValue = NativeMethods.CA_Reserve(cameraFriendlyBuilder, ref mDeviceHandle, acquisitionTimeoutMS);
				if (HCStatus.HC_Success == returnValue)
				{
					mIsReserved = true;
				}
				HandleReturnStatus(returnValue);
			}

			SetAllParameters();
		}

		/// <summary>
		/// Set all parameters prior to starting the preview.
		/// </summary>
		private void SetAllParameters()
		{
			HCStatus returnValue;
			// Each pending value is cleared only after its native call succeeds, so a failed apply
			// is retried on the next ReserveDevice.
			if (true == mIlluminationLevelSet)
			{
				returnValue = NativeMethods.CA_SetIlluminationLevel(mDeviceHandle, mIlluminationLevel);
				if ((HCStatus.HC_Success == returnValue /* It worked */) || (HCStatus.HC_OperationUnsupported == returnValue /* This camera doesn't support light control and won't in the future*/))
				{
					mIlluminationLevelSet = false;
				}
				else
				{
					// It didn't work, report error.
					HandleReturnStatus(returnValue);
				}
			}

			// Set Video Frame Rate and perhaps Video Size
			if (mVideoSet)
			{
	            int height = this.mVideoSize.Height;
	            int width = this.mVideoSize.Width;
			    // A zero dimension becomes the default: a cached (0, 0) size requests 640x480.
			    if (height == 0)
			    {
			        height = DEFAULT_HEIGHT;
			    }

			    if (width == 0)
			    {
			        width = DEFAULT_WIDTH;
			    }

                //NativeMethods.CA_SetVideoParameters()seems to have problem with FrameRate of zero
			    if (0 == this.mVideoFrameRate)
			    {
			        this.mVideoFrameRate = DEFAULT_VIDEO_FRAME_RATE;
			    }
					// Size and rate go by reference, and the cache below stores the values as they
					// stand after the call.
					returnValue = NativeMethods.CA_SetVideoParameters(mDeviceHandle, ref width, ref height, ref this.mVideoFrameRate);
                if (HCStatus.HC_Success == returnValue)
			    {
			        mVideoSet = false;
			        this.mVideoSize = new Size(width, height);
			    }
			    HandleReturnStatus(returnValue);
			}
			// Set the Image Size
			if (mImageSizeSet)
			{
				int height = this.mImageSize.Height;
				int width = this.mImageSize.Width;
				// Unlike video size, zero image dimensions are passed through unchanged.
				returnValue = NativeMethods.CA_SetImageParameters(mDeviceHandle, ref width,ref height);
                if (HCStatus.HC_Success == returnValue)
                {
                    mImageSizeSet = false;
                    this.mImageSize = new Size(width, height);
                }
                HandleReturnStatus(returnValue);
			}
		}		

		/// <summary>
		/// Release the camera device.
		/// </summary>
		public override void ReleaseDevice()
		{
			// Preview is stopped before release. Statuses of both calls are ignored, so the reset
			// below always runs.
			if (mPreviewing)
			{
				// Make sure the video stream is shut down
				NativeMethods.CA_StopPreview(mDeviceHandle);
				mPreviewing = false;
			}

			if (mIsReserved == true)
			{
				NativeMethods.CA_Release(mDeviceHandle);
				mIsReserved = false;
			}

			// Set defaults for camera set values
			mIlluminationLevel = 0;
			// Clearing these means values set before release are not replayed by SetAllParameters
			// on the next reserve.
			mIlluminationLevelSet = false;
			mVideoSet = false;
			mVideoFrameRate = DEFAULT_VIDEO_FRAME_RATE;

			mVideoSize = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);

			mImageSize = new Size(DEFAULT_WIDTH, DEFAULT_HEIGHT);
			mImageSizeSet = false;
		}

		/// <summary>
		/// Returns value of supported option
		/// In case of failure return value should be ignored.
		/// </summary>
		/// <param name="option">Input option</param>
		/// <returns>Option value</returns>
		public int GetOptionValue(CameraOption option)
		{
			int value = 0;
			// Checked before ReserveDevice, so a null option does not reserve the camera.
			if (option == null)
			{
				//throw argumentexception
				throw new ArgumentException(Properties.Resources.cannotBeNull, "CameraOption");
			}
			CameraOptionEnum optionEnum = option.mDescription;
			ReserveDevice();

			HCStatus returnValue = NativeMethods.CA_GetOptionValue(mDeviceHandle, optionEnum, ref value);
			if (HCStatus.HC_Success != returnValue)
			{
				HandleReturnStatus(returnValue);
			}
			return value;
		}

#region NativeMethods

		/// <summary>
		/// NativeMethods Class wraps all calls to the Camera Library
		/// </summary>
		private class NativeMethods
		{
			private NativeMethods()
			{
			}

			/// <summary>
			/// The friendly name is marshalled as a UTF-16 string.
			/// </summary>
			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			public static extern HCStatus CA_Reserve([MarshalAs(UnmanagedType.LPWStr)]StringBuilder deviceFriendlyName, ref IntPtr cameraHandle, int timeoutMS);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_SetVideoParameters </summary>
			public static extern HCStatus CA_SetVideoParameters(IntPtr cameraHandle, ref int xSizePixels, ref int ySizePixels, ref float framesPerSecond);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_SetImageParameters </summary>
			public static extern HCStatus CA_SetImageParameters(IntPtr cameraHandle, ref int xSizePixels, ref int ySizePixels);
			
			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_SetIlluminationLevel </summary>
			public static extern HCStatus CA_SetIlluminationLevel(IntPtr cameraHandle, int illuminationLevel);

			/// <summary>
			/// Same native entry point as the overload below. This one passes the address of the
			/// window handle; the other passes a null pointer in that slot.
			/// </summary>
			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_StartPreview </summary>
			public static extern HCStatus CA_StartPreview(IntPtr cameraHandle, ref IntPtr panel);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_StartPreview </summary>
			public static extern HCStatus CA_StartPreview(IntPtr cameraHandle, IntPtr nullPanel);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_CaptureFrame </summary>
			public static extern HCStatus CA_CaptureFrame(IntPtr cameraHandle);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_StopPreview </summary>
			public static extern HCStatus CA_StopPreview(IntPtr cameraHandle);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_FirstImage </summary>
			public static extern HCStatus CA_FirstImage(IntPtr cameraHandle, ref IntPtr imageHandle);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_NextImage </summary>
			public static extern HCStatus CA_NextImage(IntPtr cameraHandle, ref IntPtr imageHandle);
			
			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
			/// <summary>  CA_GetImageProperties </summary>
			public static extern HCStatus CA_GetImageProperties(IntPtr cameraHandle, IntPtr imageHandle, ref HCImageProperties imageProperties, int imagePropertiesSize);

			/// <summary>
			/// Probe overload: a null buffer, so only the required length comes back in size.
			/// </summary>
			[DllImport("IntelHealthcareSDK.dll")]
			/// <summary> CA_GetLastError </summary>
			public static extern HCStatus CA_GetLastError(IntPtr cameraHandle, IntPtr deviceLastError, ref int size);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_GetLastError </summary>
			public static extern HCStatus CA_GetLastError(IntPtr cameraHandle, [MarshalAs(UnmanagedType.LPWStr)]StringBuilder deviceLastError, ref int size);

			[DllImport("IntelHealthcareSDK.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
			/// <summary> CA_Release </summary>
			public static extern HCStatus CA_Release(IntPtr cameraHandle);

			/// <summary> CA_GetSupportedOptions </summary>
			[DllImport("IntelHealthcareSDK.dll" )]
			public static extern HCStatus CA_GetSupportedOptions(IntPtr cameraHandle, CameraOptionEnum[] optionList, ref uint numberOfOptions);

			/// <summary> CA_GetOptionRange </summary>
			[DllImport("IntelHealthcareSDK.dll" )]
			public static extern HCStatus CA_GetOptionRange(IntPtr cameraHandle, CameraOptionEnum cameraOption, ref CameraOption.CameraOptionRange optionRange);
		
			/// <summary> CA_SetOptionValue </summary>
			[DllImport("IntelHealthcareSDK.dll" )]
			public static extern HCStatus CA_SetOptionValue(IntPtr cameraHandle, CameraOptionEnum cameraOption, ref int mOptionValue);
		
			/// <summary> CA_GetOptionValue </summary>
			[DllImport("IntelHealthcareSDK.dll" )]
			public static extern HCStatus CA_GetOptionValue(IntPtr cameraHandle, CameraOptionEnum cameraOption, ref int currentValue);


            /// <summary> CA_GetImageParameters </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetImageParameters(IntPtr cameraHandle, ref int intwidth, ref int intheight);


            /// <summary> CA_GetVideoParameters </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetVideoParameters(IntPtr cameraHandle, ref int intwidth, ref int intheight, ref float fps);

            /// <summary> CA_GetIlluminationLevel </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetIlluminationLevel(IntPtr cameraHandle, ref int	illuminationlevel);

            /// <summary> CA_GetSupportedImageFrameResolutions </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetSupportedImageFrameResolutions(IntPtr cameraHandle, int[] width, int[] height, ref int arraySize);

            /// <summary> CA_GetSupportedVideoFrameResolutions </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetSupportedVideoFrameResolutions(IntPtr cameraHandle, int[] width, int[] height, ref int arraySize);

            /// <summary> CA_GetSupportedVideoFrameRates </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetSupportedVideoFrameRates(IntPtr cameraHandle, int intwidth, int intheight, float[] pframeRate, ref int arraySize);
            
            /// <summary> CA_GetSupportedVideoResolutionsForFrameRate </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetSupportedVideoResolutionsForFrameRate(IntPtr cameraHandle, float framesPerSecond, int[] width, int[] height, ref int arraySize);

            /// <summary> CA_GetPortraitMode </summary>
            [DllImport("IntelHealthcareSDK.dll")]
            public static extern HCStatus CA_GetPortraitMode(IntPtr cameraHandle, [MarshalAs(UnmanagedType.Bool)]ref bool PortraitMode);
		}

#endregion
	} 
}
