/*
 * Loads two native libraries, choosing 64-bit or 32-bit file names from the process pointer size,
 * and binds their exports by ordinal into static delegates through
 * Marshal.GetDelegateForFunctionPointer. The delegates are then called from elsewhere, for
 * instance CaptureVars reads its settings through one of them, so RetrieveFunctionPtrs must have
 * returned true first. The kernel32 and Winmm imports are declared here for shared use.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityCaptureCommon
{
    public class ExternalDLLs
    {
        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        public static extern bool PlaySoundW(IntPtr resSound, IntPtr hMod, Int32 fdwSound);
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, Int32 ordinal);
        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string outputString);

        /// <summary>
        /// Module handles returned by LoadLibrary; each stays IntPtr.Zero when its library fails to
        /// load.
        /// </summary>
        public static IntPtr                            hD3DGearDll;
        public static IntPtr                            hTordeNexRuntimeDll;
        public static D3DGEAR_STARTSPATIALCAPTUREW      D3DGear_StartSpatialCaptureW;
        public static D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE
                                                        D3DGear_IsTimeReadyToSpatialCapture;
        public static D3DGEAR_STOPSPATIALCAPTURE        D3DGear_StopSpatialCapture;
        public static D3DGEAR_SUBMITSPATIALCAPTUREFACES D3DGear_SubmitSpatialCaptureFaces;
        public static D3DGEAR_SAVESPATIALCAPTUREFACES   D3DGear_SaveSpatialCaptureFaces;
        public static TORDENEX_UNITYSUBMITCAPTUREDATA
                                                        TordeNex_UnitySubmitCaptureData;
        public static TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE
                                                        TordeNex_UnityCheckIfSubmitCaptureDataComplete;
        public static TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW
                                                        TordeNex_UnitySetTextureRenderTargetPreview;
        public static TORDENEX_UNITYGETCAPTURESETTINGS
                                                        TordeNex_UnityGetCaptureSettings;
        public static TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED
                                                        TordeNex_UnityCompatibleGameDetected;
        public static TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED
                                                        TordeNex_UnityIsMovieCaptureKeyPressed;
        public static TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP
                                                        TordeNex_UnityNotifyGameCaptureStartStop;
        public static TORDENEX_UNITYLOG
                                                        TordeNex_UnityLog;

        /// <summary>
        /// Returns false if either library fails to load. When the first fails, nothing is bound;
        /// when only the second fails, the first library's five delegates are bound and the
        /// second's remain null. It returns true without checking the individual export addresses.
        /// </summary>
        public static Boolean RetrieveFunctionPtrs()
        {
            // IntPtr.Size is 8 in a 64-bit process, so the library matching the process bitness is
            // loaded.
            hD3DGearDll = ExternalDLLs.LoadLibrary(IntPtr.Size == 8 ? "D3DGear64.dll" : "D3DGear.dll");
            if (hD3DGearDll == IntPtr.Zero)
            {
                return false;
            }

            // Reused for every lookup; each value is converted to a delegate right away, before
            // the next call overwrites it.
            IntPtr procAddress = IntPtr.Zero;

            // The first library's exports are bound at ordinals 5, 6, 8, 9 and 10.
            procAddress = ExternalDLLs.GetProcAddress(hD3DGearDll, 5);   /* Special ordinal */
            D3DGear_StartSpatialCaptureW =
                (D3DGEAR_STARTSPATIALCAPTUREW)(Marshal.GetDelegateForFunctionPointer(procAddress,
                typeof(D3DGEAR_STARTSPATIALCAPTUREW)));

            procAddress = ExternalDLLs.GetProcAddress(hD3DGearDll, 6);   /* Special ordinal */
            D3DGear_IsTimeReadyToSpatialCapture =
                (D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE)(Marshal.GetDelegateForFunctionPointer(
                procAddress, typeof(D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE)));

            procAddress = ExternalDLLs.GetProcAddress(hD3DGearDll, 8);   /* Special ordinal */
            D3DGear_SubmitSpatialCaptureFaces =
                (D3DGEAR_SUBMITSPATIALCAPTUREFACES)(Marshal.GetDelegateForFunctionPointer(
                procAddress, typeof(D3DGEAR_SUBMITSPATIALCAPTUREFACES)));
            
            procAddress = ExternalDLLs.GetProcAddress(hD3DGearDll, 9);   /* Special ordinal */
            D3DGear_SaveSpatialCaptureFaces =
                (D3DGEAR_SAVESPATIALCAPTUREFACES)(Marshal.GetDelegateForFunctionPointer(
                    procAddress, typeof(D3DGEAR_SAVESPATIALCAPTUREFACES)));
            
            procAddress = ExternalDLLs.GetProcAddress(hD3DGearDll, 10);  /* Special ordinal */
            D3DGear_StopSpatialCapture =
                (D3DGEAR_STOPSPATIALCAPTURE)(Marshal.GetDelegateForFunctionPointer(procAddress,
                typeof(D3DGEAR_STOPSPATIALCAPTURE)));
            
            // The second library is loaded only after the first library's delegates are bound.
            hTordeNexRuntimeDll = ExternalDLLs.LoadLibrary(IntPtr.Size == 8 ? "TordeNexRuntime64.dll" : "TordeNexRuntime.dll");
            if (hTordeNexRuntimeDll == IntPtr.Zero)
            {
                return false;
            }
            // The second library's exports are bound at ordinals 4 through 11, one delegate per
            // ordinal.
            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 4);   /* Special ordinal */
            TordeNex_UnitySubmitCaptureData =
                (TORDENEX_UNITYSUBMITCAPTUREDATA)(Marshal.GetDelegateForFunctionPointer(
                procAddress, typeof(TORDENEX_UNITYSUBMITCAPTUREDATA)));
            
            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 5);   /* Special ordinal */
            TordeNex_UnityCheckIfSubmitCaptureDataComplete =
                (TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE)
                    (Marshal.GetDelegateForFunctionPointer(procAddress,
                     typeof(TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE)));
            
            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 6);   /* Special ordinal */
            TordeNex_UnitySetTextureRenderTargetPreview =
                (TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW)
                    (Marshal.GetDelegateForFunctionPointer(procAddress,
                     typeof(TORDENEX_UNITYSETTEXTURERENDERTARGETPREVIEW)));
            
            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 7);   /* Special ordinal */
            // This delegate feeds CaptureVars.InitCaptureVars, so every CaptureVars instance
            // depends on this binding.
            TordeNex_UnityGetCaptureSettings =
                (TORDENEX_UNITYGETCAPTURESETTINGS)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYGETCAPTURESETTINGS)));

            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 8); /* Special ordinal */
            TordeNex_UnityCompatibleGameDetected =
                (TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED)));

            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 9); /* Special ordinal */
            TordeNex_UnityIsMovieCaptureKeyPressed =
                (TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED)));

            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 10); /* Special ordinal */
            TordeNex_UnityNotifyGameCaptureStartStop =
                (TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP)));


            procAddress = ExternalDLLs.GetProcAddress(hTordeNexRuntimeDll, 11); /* Special ordinal */
            TordeNex_UnityLog =
                (TORDENEX_UNITYLOG)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYLOG)));

            return true;
        }
    }
}
