/*
 * Declares the native signatures and value sets used by the capture code: capture modes, the
 * delegate types that ExternalDLLs binds to library exports, and enums for known games and camera
 * positioning. Every delegate uses Cdecl, so the caller cleans the stack, and CharSet.Unicode, so
 * strings cross as UTF-16. StartSpatialCaptureW returns the handle that the ready-check, submit,
 * save and stop calls take as their only or first argument.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityCaptureCommon
{
#region API Function Pointers
    /// <summary>
    /// The native side receives these as raw Int32 values, so the numbers must not change. They
    /// group as 0 normal, 1 to 3 mono video, 4 mono screenshot, 5 to 8 stereo video and 9 stereo
    /// screenshot.
    /// </summary>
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

    // returns 0 on success, with the capture handle in hSpatialCapture
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate Int32 D3DGEAR_STARTSPATIALCAPTUREW (Int32 captureMode, IntPtr texture, Int32 compositeFrameWidth, Int32 spatialFrameWidth, Int32 framerate, bool spatialCapture, bool micrecording, float gamma, string movieFileName, string streamUrl, string streamKey, Int32 bitRate, Int32 options, out IntPtr hSpatialCapture);

    // returns 0 when the next frame is due
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate Int32 D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE (IntPtr hSpatialCapture);

    /// <summary>
    /// Takes the handle produced by StartSpatialCaptureW; the Int32 result is a status code.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate Int32 D3DGEAR_STOPSPATIALCAPTURE (IntPtr hSpatialCapture);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate Int32 D3DGEAR_SUBMITSPATIALCAPTUREFACES (IntPtr hSpatialCapture);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate Int32 D3DGEAR_SAVESPATIALCAPTUREFACES (IntPtr hSpatialCapture);

    /// <summary>
    /// The array arrives as a bare pointer to native pointers, so numOfTextures is the only length
    /// the native side sees.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate void TORDENEX_UNITYSUBMITCAPTUREDATA (IntPtr hSpatialCapture, IntPtr[] textures, Int32 numOfTextures);

    /// <summary>
    /// With default marshaling, the bool return is read as a 4-byte Win32 BOOL, where any nonzero
    /// value is true.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate bool TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE (IntPtr hSpatialCapture);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate void TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW (IntPtr texture);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate void TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED ();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate bool TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED ();

    // started: 1 started, 0 stopped
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate void TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP (Int32 started);

    /// <summary>
    /// The message is marshaled as a UTF-16 string because of CharSet.Unicode.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate void TORDENEX_UNITYLOG (string message);
#endregion

    /// <summary>
    /// Unlike the other enums here, this one has no explicit base type, so it is int by default,
    /// and no delegate in this file takes it.
    /// </summary>
    public enum WELLKNOWN_GAME
    {
        Defalut = 0,
        Subnautica = 1,
        EscapeFromTarkov = 2,
        VaM = 3,
        Oriwotw = 4,
        Engage = 5,
    };

    /// <summary>
    /// Three positioning choices numbered 0 to 2, in order from no head tracking to full head
    /// tracking.
    /// </summary>
    public enum CAPTURE_CAMERA_POSITION : Int32
    {
        CAMERA_POSITION_WITHOUT_HEADTRACKING = 0,
        CAMERA_POSITION_TILT_WITHOUT_MOVE = 1,
        CAMERA_POSITION_WITH_HEADTRACKING = 2,
    };
}
