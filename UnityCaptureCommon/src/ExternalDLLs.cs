/*
 * Binds managed delegates to exports of two native capture libraries at runtime, so the rest of
 * the code can call them like static methods. RetrieveFunctionPtrs loads each library with
 * LoadLibrary, choosing the 64-bit file name when IntPtr.Size is 8 and the 32-bit name otherwise.
 * It then looks up each entry point by export ordinal with GetProcAddress and wraps the address in
 * a delegate of the matching type. The handles and delegates are public static fields shared by
 * every caller, so RetrieveFunctionPtrs must run before any delegate is invoked; until then they
 * are null.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityCaptureCommon
{
    /// <summary>
    /// Holds both fixed P/Invoke declarations to system DLLs and delegate fields that are bound
    /// later, once the capture libraries are loaded.
    /// </summary>
    public class ExternalDLLs
    {
#region External DLLs
        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        public static extern bool PlaySoundW(IntPtr resSound, IntPtr hMod, Int32 fdwSound);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// This overload takes an ordinal instead of a name, which is how RetrieveFunctionPtrs
        /// resolves every entry point.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, int ordinal);

        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string outputString);

#endregion

#region Spatial D3DGear.DLL APIs
        /// <summary>
        /// Per LoadLibrary's contract, this is zero if the library could not be found or loaded.
        /// </summary>
        public static IntPtr hD3DGearDll;
        public static IntPtr hTordeNexRuntimeDll;

        /// <summary>
        /// Each of these is null until RetrieveFunctionPtrs assigns it from the handle above.
        /// </summary>
        public static D3DGEAR_STARTSPATIALCAPTUREW D3DGear_StartSpatialCaptureW;
        public static D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE D3DGear_IsTimeReadyToSpatialCapture;
        public static D3DGEAR_STOPSPATIALCAPTURE D3DGear_StopSpatialCapture;
        public static D3DGEAR_SUBMITSPATIALCAPTUREFACES D3DGear_SubmitSpatialCaptureFaces;
        public static D3DGEAR_SAVESPATIALCAPTUREFACES D3DGear_SaveSpatialCaptureFaces;
#endregion

#region TordeNexRuntime APIs
        /// <summary>
        /// Resolved from the second library handle, after all the spatial capture delegates.
        /// </summary>
        public static TORDENEX_UNITYSUBMITCAPTUREDATA TordeNex_UnitySubmitCaptureData;
        public static TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE TordeNex_UnityCheckIfSubmitCaptureDataComplete;
        public static TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW TordeNex_UnitySetTextureRenderTargetPreview;
        public static TORDENEX_UNITYGETCAPTURESETTINGS TordeNex_UnityGetCaptureSettings;
        public static TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED TordeNex_UnityCompatibleGameDetected;
        public static TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED TordeNex_UnityIsMovieCaptureKeyPressed;
        public static TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP TordeNex_UnityNotifyGameCaptureStartStop;
        public static TORDENEX_UNITYLOG TordeNex_UnityLog;
#endregion
        
        /// <summary>
        /// Loads the spatial capture library first and the runtime library second, then fills each
        /// delegate field from its ordinal. Calling it again goes through LoadLibrary once more,
        /// which raises the module's reference count and returns the same handle, and the delegates
        /// are reassigned.
        /// </summary>
        public static bool RetrieveFunctionPtrs()
        {
            // Loads the dynamic link library
            hD3DGearDll = (IntPtr)LoadLibrary(IntPtr.Size == 8 ? "D3DGear64.dll" : "D3DGear.dll");

            // Each ordinal must match an export whose signature fits the delegate type, including
            // Cdecl and Unicode strings. A wrong ordinal still yields a delegate here, and the
            // mismatch only shows when it is called.
            D3DGear_StartSpatialCaptureW = (D3DGEAR_STARTSPATIALCAPTUREW)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hD3DGearDll, 5), typeof(D3DGEAR_STARTSPATIALCAPTUREW));
            D3DGear_IsTimeReadyToSpatialCapture = (D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hD3DGearDll, 6), typeof(D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE));
            D3DGear_SubmitSpatialCaptureFaces = (D3DGEAR_SUBMITSPATIALCAPTUREFACES)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hD3DGearDll, 8), typeof(D3DGEAR_SUBMITSPATIALCAPTUREFACES));
            D3DGear_SaveSpatialCaptureFaces = (D3DGEAR_SAVESPATIALCAPTUREFACES)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hD3DGearDll, 9), typeof(D3DGEAR_SAVESPATIALCAPTUREFACES));
            // The stop delegate is bound last even though its field is declared earlier, because
            // binding follows ordinal order 5, 6, 8, 9, 10.
            D3DGear_StopSpatialCapture = (D3DGEAR_STOPSPATIALCAPTURE)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hD3DGearDll, 10), typeof(D3DGEAR_STOPSPATIALCAPTURE));
            
            // Load the TordeNex runtime library
            hTordeNexRuntimeDll = (IntPtr)LoadLibrary(IntPtr.Size == 8 ? "TordeNexRuntime64.dll" : "TordeNexRuntime.dll");

            // Retrieve function pointers of TordeNex function needed by Unity Environment
            TordeNex_UnitySubmitCaptureData = (TORDENEX_UNITYSUBMITCAPTUREDATA)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 4), typeof(TORDENEX_UNITYSUBMITCAPTUREDATA));
            // The runtime exports run from ordinal 4 through 11 with no gaps, one per delegate.
            TordeNex_UnityCheckIfSubmitCaptureDataComplete = (TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 5), typeof(TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE));
            TordeNex_UnitySetTextureRenderTargetPreview = (TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 6), typeof(TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW));
            TordeNex_UnityGetCaptureSettings = (TORDENEX_UNITYGETCAPTURESETTINGS)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 7), typeof(TORDENEX_UNITYGETCAPTURESETTINGS));
            TordeNex_UnityCompatibleGameDetected = (TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 8), typeof(TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED));
            TordeNex_UnityIsMovieCaptureKeyPressed = (TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 9), typeof(TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED));
            TordeNex_UnityNotifyGameCaptureStartStop = (TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 10), typeof(TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP));
            TordeNex_UnityLog = (TORDENEX_UNITYLOG)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 11), typeof(TORDENEX_UNITYLOG));
            return true;
        }
    }
}
