using System;
using System.Runtime.InteropServices;

namespace UnityCaptureCommon
{
    public class ExteranlDLLs
    {
#region External DLLs
        [DllImport("Winmm.dll", CharSet = CharSet.Unicode)]
        public static extern bool PlaySoundW(IntPtr resSound, IntPtr hMod, Int32 fdwSound);

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, int ordinal);

        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string outputString);

#endregion

#region Spatial PrideDex.DLL APIs
        public static IntPtr hPrideDexDll;
        public static IntPtr hTordeNexRuntimeDll;

        public static PRIDEDEX_STARTSPATIALCAPTUREW PrideDex_StartSpatialCaptureW;
        public static PRIDEDEX_ISTIMEREADYTOSPATIALCAPTURE PrideDex_IsTimeReadyToSpatialCapture;
        public static PRIDEDEX_STOPSPATIALCAPTURE PrideDex_StopSpatialCapture;
        public static PRIDEDEX_SUBMITSPATIALCAPTUREFACES PrideDex_SubmitSpatialCaptureFaces;
        public static PRIDEDEX_SAVESPATIALCAPTUREFACES PrideDex_SaveSpatialCaptureFaces;
#endregion

#region TordeNexRuntime APIs
        public static TORDENEX_UNITYSUBMITCAPTUREDATA TordeNex_UnitySubmitCaptureData;
        public static TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE TordeNex_UnityCheckIfSubmitCaptureDataComplete;
        public static TORDENEX_UNITYSETTEXTURERENDERTARETPREVIEW TordeNex_UnitySetTextureRenderTargetPreview;
        public static TORDENEX_UNITYGETCAPTURESETTINGS TordeNex_UnityGetCaptureSettings;
        public static TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED SurrealCaputre_UnityCompatibleGameDetected;
        public static TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED SurrealCaputre_UnityIsMovieCaptureKeyPressed;
        public static TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP SurrealCaputre_UnityNotifyGameCaptureStartStop;
        public static TORDENEX_UNITYLOG SurrealCaputre_UnityLog;
#endregion
        
        public static bool RetrieveFunctionPtrs()
        {
            // Loads the dynamic link library
            hPrideDexDll = (IntPtr)LoadLibrary(IntPtr.Size == 8 ? "PrideDex64.dll" : "PrideDex.dll");

            PrideDex_StartSpatialCaptureW = (PRIDEDEX_STARTSPATIALCAPTUREW)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hPrideDexDll, 5), typeof(PRIDEDEX_STARTSPATIALCAPTUREW));
            PrideDex_IsTimeReadyToSpatialCapture = (PRIDEDEX_ISTIMEREADYTOSPATIALCAPTURE)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hPrideDexDll, 6), typeof(PRIDEDEX_ISTIMEREADYTOSPATIALCAPTURE));
            PrideDex_SubmitSpatialCaptureFaces = (PRIDEDEX_SUBMITSPATIALCAPTUREFACES)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hPrideDexDll, 8), typeof(PRIDEDEX_SUBMITSPATIALCAPTUREFACES));
            PrideDex_SaveSpatialCaptureFaces = (PRIDEDEX_SAVESPATIALCAPTUREFACES)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hPrideDexDll, 9), typeof(PRIDEDEX_SAVESPATIALCAPTUREFACES));
            PrideDex_StopSpatialCapture = (PRIDEDEX_STOPSPATIALCAPTURE)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hPrideDexDll, 10), typeof(PRIDEDEX_STOPSPATIALCAPTURE));
            
            // Load the TordeNex runtime library
            hTordeNexRuntimeDll = (IntPtr)LoadLibrary(IntPtr.Size == 8 ? "TordeNexRuntime64.dll" : "TordeNexRuntime.dll");

            // Retrieve function pointers of TordeNex function needed by Unity Environment
            TordeNex_UnitySubmitCaptureData = (TORDENEX_UNITYSUBMITCAPTUREDATA)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 4), typeof(TORDENEX_UNITYSUBMITCAPTUREDATA));
            TordeNex_UnityCheckIfSubmitCaptureDataComplete = (TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 5), typeof(TORDENEX_UNITYCHECKIFSUBMITCAPTUREDATACOMPLETE));
            TordeNex_UnitySetTextureRenderTargetPreview = (TORDENEX_UNITYSETTEXTURERENDERTARETPREVIEW)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 6), typeof(TORDENEX_UNITYSETTEXTURERENDERTARETPREVIEW));
            TordeNex_UnityGetCaptureSettings = (TORDENEX_UNITYGETCAPTURESETTINGS)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 7), typeof(TORDENEX_UNITYGETCAPTURESETTINGS));
            SurrealCaputre_UnityCompatibleGameDetected = (TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 8), typeof(TORDENEX_UNITYNOTIFYCOMPATIBLEGAMEDETECTED));
            SurrealCaputre_UnityIsMovieCaptureKeyPressed = (TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 9), typeof(TORDENEX_UNITYISMOVIECAPTUREKEYPRESSED));
            SurrealCaputre_UnityNotifyGameCaptureStartStop = (TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 10), typeof(TORDENEX_UNITYNOTIFYGAMECAPTURESTARTSTOP));
            SurrealCaputre_UnityLog = (TORDENEX_UNITYLOG)Marshal.GetDelegateForFunctionPointer(GetProcAddress(hTordeNexRuntimeDll, 11), typeof(TORDENEX_UNITYLOG));
            return true;
        }
    }
}
