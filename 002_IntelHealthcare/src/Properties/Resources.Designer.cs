using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Intel.Healthcare.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [DebuggerNonUserCode()]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("Intel.Healthcare.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string cannotBeNull
        {
            get { return ResourceManager.GetString("cannotBeNull", resourceCulture); }
        }

        internal static string deviceNotFoundExceptionMessage
        {
            get { return ResourceManager.GetString("deviceNotFoundExceptionMessage", resourceCulture); }
        }

        internal static string deviceUnresponsiveExceptionMessage
        {
            get { return ResourceManager.GetString("deviceUnresponsiveExceptionMessage", resourceCulture); }
        }

        internal static string healthcareExceptionMessage
        {
            get { return ResourceManager.GetString("healthcareExceptionMessage", resourceCulture); }
        }

        internal static string interprocessCommunicationFailedMessage
        {
            get { return ResourceManager.GetString("interprocessCommunicationFailedMessage", resourceCulture); }
        }

        internal static string invalidDeviceStateExceptionMessage
        {
            get { return ResourceManager.GetString("invalidDeviceStateExceptionMessage", resourceCulture); }
        }

        internal static string invalidParameterExceptionMessage
        {
            get { return ResourceManager.GetString("invalidParameterExceptionMessage", resourceCulture); }
        }

        internal static string mustBeBarcode
        {
            get { return ResourceManager.GetString("mustBeBarcode", resourceCulture); }
        }

        internal static string mustBeBarcodeType
        {
            get { return ResourceManager.GetString("mustBeBarcodeType", resourceCulture); }
        }

        internal static string mustBeFrame
        {
            get { return ResourceManager.GetString("mustBeFrame", resourceCulture); }
        }

        internal static string mustBePostivie
        {
            get { return ResourceManager.GetString("mustBePostivie", resourceCulture); }
        }

        internal static string mustBeRfidProtocol
        {
            get { return ResourceManager.GetString("mustBeRfidProtocol", resourceCulture); }
        }

        internal static string mustBeRfidTag
        {
            get { return ResourceManager.GetString("mustBeRfidTag", resourceCulture); }
        }

        internal static string noMoreItemsOnWriteTag
        {
            get { return ResourceManager.GetString("noMoreItemsOnWriteTag", resourceCulture); }
        }

        internal static Bitmap NotImplemented
        {
            get
            {
                object obj = ResourceManager.GetObject("NotImplemented", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static string operationInterruptedExceptionMessage
        {
            get { return ResourceManager.GetString("operationInterruptedExceptionMessage", resourceCulture); }
        }

        internal static string operationTimedOutExceptionMessage
        {
            get { return ResourceManager.GetString("operationTimedOutExceptionMessage", resourceCulture); }
        }

        internal static string operationUnsupportedExceptionMessage
        {
            get { return ResourceManager.GetString("operationUnsupportedExceptionMessage", resourceCulture); }
        }

        internal static string remoteCommunicationExceptionMessage
        {
            get { return ResourceManager.GetString("remoteCommunicationExceptionMessage", resourceCulture); }
        }

        internal static string reservationTimedOutExceptionMessage
        {
            get { return ResourceManager.GetString("reservationTimedOutExceptionMessage", resourceCulture); }
        }

        internal static string String1
        {
            get { return ResourceManager.GetString("String1", resourceCulture); }
        }

        internal static string targetTooSmallExceptionMessage
        {
            get { return ResourceManager.GetString("targetTooSmallExceptionMessage", resourceCulture); }
        }

        internal static string unableRegBtnCallback
        {
            get { return ResourceManager.GetString("unableRegBtnCallback", resourceCulture); }
        }

        internal static string unableRegKeyPress
        {
            get { return ResourceManager.GetString("unableRegKeyPress", resourceCulture); }
        }

        internal static string unableUnRegBtnCallback
        {
            get { return ResourceManager.GetString("unableUnRegBtnCallback", resourceCulture); }
        }

        internal static string versionIncompatiblityExceptionMessage
        {
            get { return ResourceManager.GetString("versionIncompatiblityExceptionMessage", resourceCulture); }
        }

        internal static string versionIncompatiblityFailedMessage
        {
            get { return ResourceManager.GetString("versionIncompatiblityFailedMessage", resourceCulture); }
        }
    }
}
