/*
 * Shared declarations for the capture code: the known-game values that pick a render format and
 * field of view for certain games, the spatial capture modes passed to the external library, and
 * the delegate signature for reading capture settings from unmanaged code.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Runtime.InteropServices;
using System;
namespace UnityCaptureCommon
{
    public enum WELLKNOWN_GAME
    {
        Defalut,
        Subnautica,
        EscapeFromTarkov,
        VaM,
        Oriwotw,
        Engage,
    };
    /// <summary>
    /// The order fixes each value's integer code when cast to int: mono modes are 0 to 4 and their
    /// stereo variants 5 to 9.
    /// </summary>
    public enum SPATIAL_VIDEO_CAPTURE_MODE
    {
        SPATIAL_NORMAL_VDIEO,
        SPATIAL_360_VIDEO_CAPTURE,
        SPATIAL_270_VIDEO_CAPTURE,
        SPATIAL_180_VIDEO_CAPTURE,
        SPATIAL_360_SCREENSHOT_CAPTURE,
        SPATIAL_STEREO_VIDEO_CAPTURE,
        SPATIAL_360_STEREO_VIDEO_CAPTURE,
        SPATIAL_270_STEREO_VIDEO_CAPTURE,
        SPATIAL_180_STEREO_VIDEO_CAPTURE,
        SPATIAL_360_STEREO_SCREENSHOT_CAPTURE,
    };
    /// <summary>
    /// Cdecl with Unicode strings. Settings come back through out parameters, with text fields as
    /// IntPtr pointers rather than strings and switches as ints.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public delegate bool TORDENEX_UNITYGETCAPTURESETTINGS(out int captureMode, out int captureQuality, out int compositeFrameWidth, out int spatialFrameWidth, out int framerate, out int micrecording, out int cameradir, out int camerapos, out float cameramovespeed, out float camerahoffset, out float cameravoffset, out float gamma, out int enablePreview, out IntPtr movieFileName, out int enableStream, out IntPtr streamUrl, out IntPtr streamKey, out int bitRate, out int preferHevcCodec);
}
