/*
 * Internal integer codes for camera image and position settings, with Unknown at zero. Last is an
 * alias that shares Iris's value, not a separate member.
 */
#region Using directives
#endregion

namespace Intel.Healthcare
{
    internal enum CameraOptionEnum
    {
        Unknown = 0,
        Brightness = 1,
        Contrast = 2,
        Hue = 3,
        Saturation = 4,
        Sharpness = 5,
        Gamma = 6,
        ColorEnable = 7,
        WhiteBalance = 8,
        BacklightCompensation = 9,
        Pan = 10,
        Tilt = 11,
        Roll = 12,
        Zoom = 13,
        Exposure = 14,
        Focus = 15,
        Iris = 16,
        Gain = 17,

        Last = Iris
    }
}
