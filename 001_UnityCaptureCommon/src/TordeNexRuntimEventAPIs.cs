using System;
using System.Runtime.InteropServices;

namespace UnityCaptureCommon
{
#region API Function Pointers
    public enum SPATIAL_VIDEO_CAPTURE_MODE : Int32
    {
        SPATIAL_NORMAL_VDIEO = 0,

        // Spatial Video
        SPATIAL_360_VIDEO_CAPTURE = 1,
        SPATIAL_270_VIDEO_CAPTURE = 2,
        SPATIAL_180_VIDEO_CAPTURE = 3,

        // Spatial Screenshot
        SPATIAL_360_SCREENSHOT_CAPTURE = 4,

        // Spatial Stereo Video
        SPATIAL_STEREO_VIDEO_CAPTURE = 5,
        SPATIAL_360_STEREO_VIDEO_CAPTURE = 6,
        SPATIAL_270_STEREO_VIDEO_CAPTURE = 7,
        SPATIAL_180_STEREO_VIDEO_CAPTURE = 8,

        // Spatial Stereo Screenshot
        SPATIAL_360_STEREO_SCREENSHOT_CAPTURE = 9, 
    };

    // captureMode: Check SPATIAL_VIDEO_CAPTURE_MODE
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate bool TORDENEX_UNITYGETCAPTURESETTINGS (out Int32 captureMode, out Int32 captureQuality, out Int32 compositeFrameWidth, out Int32 spatialFrameWidth, out Int32 framerate, out Int32 micrecording, out Int32 cameradir, out Int32 camerapos, out float cameramovespeed, out float camerahoffset, out float cameravoffset, out float gamma, out Int32 enablePreview, out IntPtr movieFileName, out Int32 enableStream, out IntPtr streamUrl, out IntPtr streamKey, out Int32 bitRate, out Int32 preferHevcCodec);
#endregion

    public enum WELLKNOWN_GAME
    {
        Defalut = 0,
        Subnautica = 1,
        EscapeFromTarkov = 2,
        VaM = 3,
        Oriwotw = 4,
        Engage = 5,
    };
}
