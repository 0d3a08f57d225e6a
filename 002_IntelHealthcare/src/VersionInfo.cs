using System.Reflection;
using Intel.Healthcare.Device;

namespace Intel.Healthcare
{
	/// <summary>
	/// Description for VersionInfo.
	/// </summary>
	public class VersionInfo
	{
		/// <summary>
		/// The result is cached for the process after the first call, so a later SDK change is not
		/// seen.
		/// </summary>
		private static bool isChecked = false;
		private static bool isCompatible = false;

		#region Constructor/Destructor
		/// <summary>
		/// basic Constructor
		/// </summary>
		internal VersionInfo()
		{
			
		}
		#endregion

        /// <summary>
        /// Checks the compatibility of the current SDK version with the Intel.Healthcare.DLLs
        /// Since the all the Device functions are exposed as garbage collected classes
        /// NOTE : If the SDK is not compatible with the Intel.Healthcare.DLLs, appropriate runtime Exceptions will 
        /// be generated on any of the device class
        /// return True : if the SDK is version compatible
        ///	return False: if the SDK is version incompatible
        /// </summary>
        /// <returns>bool</returns>
		internal bool IsVersionCompatibleWithSDK()
		{
			if(!isChecked)
			{
				uint majorVersion = 0;
				uint minorVersion = 0;
				bool ret = GetSDKVersionInfo(ref majorVersion, ref minorVersion);
				if(ret == true)
				{
					// Compared with this assembly's version: the SDK must have a higher major, or
					// the same major and an equal or higher minor. SDK 2.0 passes for assembly
					// 1.5; SDK 1.4 fails.
					uint myMajVersion = (uint)(Assembly.GetExecutingAssembly().GetName().Version.Major);
					uint myMinVersion = (uint)(Assembly.GetExecutingAssembly().GetName().Version.Minor);
					if(majorVersion > myMajVersion)
					{
						isCompatible = true;
					}
					else if(majorVersion == myMajVersion && minorVersion >= myMinVersion)
					{
						isCompatible = true;
					}
					else
						isCompatible = false;
				}
				else
					isCompatible = false;
		
				isChecked = true;
			}
			return isCompatible;
		}

		#region NativeMethods
		private class NativeMethods
		{
			[System.Runtime.InteropServices.DllImport("IntelHealthcareSDK.dll")]
			public static extern HCStatus HC_GetLibraryVersion(ref uint major, ref uint minor);
		}
		#endregion//NativeMethods 
		
		private bool GetSDKVersionInfo(ref uint MajorVer, ref uint MinorVer)
		{
			bool bStatus = false;
			uint version_mj = 0;
			uint version_mn = 0;

			HCStatus status = NativeMethods.HC_GetLibraryVersion(ref version_mj, ref version_mn);
			if(status == HCStatus.HC_Success)
			{
				MajorVer = version_mj;
				MinorVer = version_mn;
				bStatus = true;
			}
			return bStatus;
		}
		
	}//end of class VersionInfo
}
