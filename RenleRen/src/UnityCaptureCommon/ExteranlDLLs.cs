using System;
using System.Runtime.InteropServices;

namespace UnityCaptureCommon
{
    public class ExteranlDLLs
    {
        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        public static extern bool PlaySoundW(IntPtr resSound, IntPtr hMod, Int32 fdwSound);
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, Int32 ordinal);
        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string outputString);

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
        public static TORDENEX_UNITYSETTEXTURERENDERTARETPREVIEW
                                                        TordeNex_UnitySetTextureRenderTargetPreview;
        public static TORDENEX_UNITYGETCAPTURESETTINGS
                                                        TordeNex_UnityGetCaptureSettings;
        public static TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED
                                                        SurrealCaputre_UnityCompatibleGameDetected;
        public static TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED
                                                        SurrealCaputre_UnityIsMovieCaptureKeyPressed;
        public static TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP
                                                        SurrealCaputre_UnityNotifyGameCaptureStartStop;
        public static TORDENEX_UNITYLOG
                                                        SurrealCaputre_UnityLog;

        public static Boolean RetrieveFunctionPtrs()
        {
            hD3DGearDll = ExteranlDLLs.LoadLibrary(IntPtr.Size == 8 ? "D3DGear64.dll" : "D3DGear.dll");
            if (hD3DGearDll == IntPtr.Zero)
            {
                return false;
            }

            IntPtr procAddress = IntPtr.Zero;

            procAddress = ExteranlDLLs.GetProcAddress(hD3DGearDll, 5);   /* Special ordinal */
            D3DGear_StartSpatialCaptureW =
                (D3DGEAR_STARTSPATIALCAPTUREW)(Marshal.GetDelegateForFunctionPointer(procAddress,
                typeof(D3DGEAR_STARTSPATIALCAPTUREW)));

            procAddress = ExteranlDLLs.GetProcAddress(hD3DGearDll, 6);   /* Special ordinal */
            D3DGear_IsTimeReadyToSpatialCapture =
                (D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE)(Marshal.GetDelegateForFunctionPointer(
                procAddress, typeof(D3DGEAR_ISTIMEREADYTOSPATIALCAPTURE)));

            procAddress = ExteranlDLLs.GetProcAddress(hD3DGearDll, 8);   /* Special ordinal */
            D3DGear_SubmitSpatialCaptureFaces =
                (D3DGEAR_SUBMITSPATIALCAPTUREFACES)(Marshal.GetDelegateForFunctionPointer(
                procAddress, typeof(D3DGEAR_SUBMITSPATIALCAPTUREFACES)));
            
            procAddress = ExteranlDLLs.GetProcAddress(hD3DGearDll, 9);   /* Special ordinal */
            D3DGear_SaveSpatialCaptureFaces =
                (D3DGEAR_SAVESPATIALCAPTUREFACES)(Marshal.GetDelegateForFunctionPointer(
                    procAddress, typeof(D3DGEAR_SAVESPATIALCAPTUREFACES)));
            
            procAddress = ExteranlDLLs.GetProcAddress(hD3DGearDll, 10);  /* Special ordinal */
            D3DGear_StopSpatialCapture =
                (D3DGEAR_STOPSPATIALCAPTURE)(Marshal.GetDelegateForFunctionPointer(procAddress,
                typeof(D3DGEAR_STOPSPATIALCAPTURE)));
            
            hTordeNexRuntimeDll = ExteranlDLLs.LoadLibrary(IntPtr.Size == 8 ? "TordeNexRuntime64.dll" : "TordeNexRuntime.dll");
            if (hTordeNexRuntimeDll == IntPtr.Zero)
            {
                return false;
            }
            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 4);   /* Special ordinal */
            TordeNex_UnitySubmitCaptureData =
                (TORDENEX_UNITYSUBMITCAPTUREDATA)(Marshal.GetDelegateForFunctionPointer(
                procAddress, typeof(TORDENEX_UNITYSUBMITCAPTUREDATA)));
            
            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 5);   /* Special ordinal */
            TordeNex_UnityCheckIfSubmitCaptureDataComplete =
                (TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE)
                    (Marshal.GetDelegateForFunctionPointer(procAddress,
                     typeof(TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE)));
            
            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 6);   /* Special ordinal */
            TordeNex_UnitySetTextureRenderTargetPreview =
                (TORDENEX_UNITYSETTEXTURERENDERTARETPREVIEW)
                    (Marshal.GetDelegateForFunctionPointer(procAddress,
                     typeof(TORDENEX_UNITYSETTEXTURERENDERTARETPREVIEW)));
            
            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 7);   /* Special ordinal */
            TordeNex_UnityGetCaptureSettings =
                (TORDENEX_UNITYGETCAPTURESETTINGS)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYGETCAPTURESETTINGS)));

            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 8); /* Special ordinal */
            SurrealCaputre_UnityCompatibleGameDetected =
                (TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED)));

            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 9); /* Special ordinal */
            SurrealCaputre_UnityIsMovieCaptureKeyPressed =
                (TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED)));

            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 10); /* Special ordinal */
            SurrealCaputre_UnityNotifyGameCaptureStartStop =
                (TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP)));


            procAddress = ExteranlDLLs.GetProcAddress(hTordeNexRuntimeDll, 11); /* Special ordinal */
            SurrealCaputre_UnityLog =
                (TORDENEX_UNITYLOG)
                    (Marshal.GetDelegateForFunctionPointer(procAddress, typeof(TORDENEX_UNITYLOG)));

            return true;
        }
    }
}
