/*
 * Holds the capture settings and runs the per-frame face capture. The constructor pulls raw
 * settings from a native library through a delegate in ExternalDLLs, converts the mode number and
 * flag integers, derives frame widths from the quality level, and detects the running game from
 * the process name into a static shared by every instance and read by CameraCopy.
 * CaptureSpatialFaces gates on native readiness checks, calls the caller's lambda once per face
 * index with a camera position, then hands the render texture pointers and a face count back to
 * native code. ExternalDLLs.RetrieveFunctionPtrs must succeed before any instance is built, or the
 * settings delegate is still null.
 */
using System;
using UnityEngine;

namespace UnityCaptureCommon
{
    class CaptureVars
    {
        /// <summary>
        /// Six Euler rotations in degrees, one per axis direction: yaw plus and minus 90, pitch
        /// minus and plus 90, forward, and yaw 180 for the back.
        /// </summary>
        public static readonly Vector3[] FaceOrientations = new Vector3[]
        {
            new Vector3(0f, 90f, 0f),
            new Vector3(0f, -90f, 0f),
            new Vector3(-90f, 0f, 0f),
            new Vector3(90f, 0f, 0f),
            new Vector3(0f, 0f, 0f),
            new Vector3(0f, 180f, 0f)
        };
        
        /// <summary>
        /// Checked first by CaptureSpatialFaces; while false no face is rendered or submitted.
        /// </summary>
        public bool               movieRecordingStarted;
        public Quaternion         rotation;
        public Vector3            position;
        /// <summary>
        /// Native handle passed to every readiness and submit call; it starts as IntPtr.Zero and is
        /// not assigned here.
        /// </summary>
        public IntPtr             hSpatialCapture = IntPtr.Zero;
        public SPATIAL_VIDEO_CAPTURE_MODE
                                  spatialCaptureMode = SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_VIDEO_CAPTURE;
        public int                numOfSpatialFaces;
        public int                captureQuality;
        /// <summary>
        /// The width and framerate defaults here are replaced in InitCaptureVars, because each is
        /// either an out argument or recomputed from one.
        /// </summary>
        public int                compositeFrameWidth = 2160;
        public int                spatialFrameWidth = 2160;
        public int                spatialFrameWidthLeftRight = 2160;
        public int                spatialFrameWidthTopBottom = 2160;
        public int                framerate = 25;
        public bool               enableMicRecording;
        public float              previewCameraMoveSpeed = 10f;
        public int                cameraDirection;                         /* 0-default, 1-always side view, 2-always front view */
        public int                cameraPosition;                          /* 0-default,1-always first person view, 2-always third person view*/
        public float              gamma = 1f;                              /*0f(dark)~1f(bright)*/
        public bool               enablePreview = true;
        public bool               enableStream = true;
        /// <summary>
        /// Not read from native settings; CalcEyeOffset halves it and converts millimetres to
        /// metres.
        /// </summary>
        public float              eyeIPD = 64f;                            /* Unit: millimeter*/
        public bool               flip = true;
        public float              cameraHorizontalRelativeOffset;          /*Move camera position horizen when third person view*/
        public float              cameraVerticalRelativeOffset;            /*Move camera position vertical when third person view*/

        public String             movieFileName;
        public String             streamUrl;
        public String             streamKey;
        public int                bitRate;
        public int                additionalOptions;

        /// <summary>
        /// Thirty-two slots; stereo capture uses face indices up to 11.
        /// </summary>
        public RenderTexture[]    renderTextures = new RenderTexture[32];
        public IntPtr[]           renderTexturePtrs = new IntPtr[32];
        /// <summary>
        /// Static, so every instance and every CameraCopy sees the value last detected by
        /// CheckIfWellKnownGame.
        /// </summary>
        public static WELLKNOWN_GAME wellKnownGame = WELLKNOWN_GAME.Defalut;

        public CaptureVars()
        {
            InitCaptureVars();
        }

        public void InitCaptureVars()
        {
            Int32 bEnablePreview = 0;
            Int32 bEnableStream = 0;
            Int32 compositeFrameWidth = 0;
            Int32 spatialCaptureMode = 0;
            Int32 spatialFrameWidth = 0;
            Int32 bEnableMicRecording = 0;
            IntPtr pMovieFileName = IntPtr.Zero;
            IntPtr pStreamUrl = IntPtr.Zero;
            IntPtr pStreamKey = IntPtr.Zero;

            // Values that need conversion go into locals first; the rest are written straight into
            // fields through their out parameters.
            ExternalDLLs.TordeNex_UnityGetCaptureSettings(
                            out spatialCaptureMode,
                            out captureQuality,
                            out compositeFrameWidth,
                            out spatialFrameWidth,
                            out framerate,
                            out bEnableMicRecording,
                            out cameraDirection,
                            out cameraPosition,
                            out previewCameraMoveSpeed,
                            out cameraHorizontalRelativeOffset,
                            out cameraVerticalRelativeOffset,
                            out gamma,
                            out bEnablePreview,
                            out pMovieFileName,
                            out bEnableStream,
                            out pStreamUrl,
                            out pStreamKey,
                            out bitRate,
                            out additionalOptions);

            this.spatialCaptureMode = ConvertIntToCaptureMode(spatialCaptureMode);
            
            // Marshal.PtrToStringUni returns null for a zero pointer, so a missing name, URL or
            // key becomes null.
            movieFileName = System.Runtime.InteropServices.Marshal.PtrToStringUni(pMovieFileName);
            streamUrl = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStreamUrl);
            streamKey = System.Runtime.InteropServices.Marshal.PtrToStringUni(pStreamKey);

            // All three widths start from the same native value. For example, quality 2 with 2160
            // gives 1728, 720 and 720, and quality 3 gives 1512, 720 and 540.
            this.spatialFrameWidth = CalcSpatialFrameWidth(captureQuality, spatialFrameWidth);
            this.spatialFrameWidthLeftRight = CalcSpatialFrameWidthLeftRight(captureQuality, spatialFrameWidth);
            this.spatialFrameWidthTopBottom = CalcSpatialFrameWidthTopBottom(captureQuality, spatialFrameWidth);

            // Uses the converted mode, not the raw integer, so an out-of-range mode number is
            // treated as 360 mono and its width doubled.
            this.compositeFrameWidth = CalcCompositeFrameWidth(this.spatialCaptureMode, compositeFrameWidth);
            this.numOfSpatialFaces = CalcNumOfCaptureFaces(this.spatialCaptureMode);

            this.enablePreview = bEnablePreview != 0;
            this.enableStream = bEnableStream != 0;
            this.enableMicRecording = bEnableMicRecording != 0;

            // Detection must precede the adjustment below, which reads the static game value.
            CheckIfWellKnownGame();
            AdjustParametersForWellKnownGames();
        }

        void AdjustParametersForWellKnownGames()
        {
            switch (wellKnownGame)
            {
                case WELLKNOWN_GAME.Oriwotw:
                    // Other games keep the default flip of true.
                    flip = false;
                    break;
            }
        }

        /// <summary>
        /// Numbers 0 to 7 map to the modes below; anything else falls back to 360 mono, so the
        /// screenshot mode can never come from this conversion.
        /// </summary>
        public static SPATIAL_VIDEO_CAPTURE_MODE ConvertIntToCaptureMode(int captureMode)
        {
            switch (captureMode)
            {
                case 0:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_VIDEO_CAPTURE;
                case 1:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_270_VIDEO_CAPTURE;
                case 2:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_VIDEO_CAPTURE;
                case 3:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_STEREO_VIDEO_CAPTURE;
                case 4:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_270_STEREO_VIDEO_CAPTURE;
                case 5:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_STEREO_VIDEO_CAPTURE;
                case 6:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_STEREO_VIDEO_CAPTURE;
                case 7:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_NORMAL_VDIEO;
                default:
                    return SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_VIDEO_CAPTURE;
            }
        }

        /// <summary>
        /// Gives 7 for the mono 360, 270, 180 and screenshot modes, 3 for plain stereo, 13 for the
        /// stereo 360, 270 and 180 modes, and 7 for any other mode.
        /// </summary>
        public static int CalcNumOfCaptureFaces(SPATIAL_VIDEO_CAPTURE_MODE spatialCaptureMode)
        {
            switch (spatialCaptureMode)
            {
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_270_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_SCREENSHOT_CAPTURE:
                    return 7;
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_STEREO_VIDEO_CAPTURE:
                    return 3;
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_STEREO_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_270_STEREO_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_STEREO_VIDEO_CAPTURE:
                    return 13;
            }

            return 7;
        }

        /// <summary>
        /// Only 180 mono keeps the configured width; every other mode doubles it, so 2160 becomes
        /// 4320.
        /// </summary>
        public static int CalcCompositeFrameWidth(
            SPATIAL_VIDEO_CAPTURE_MODE spatialCaptureMode,
            int orgCompositeFrameWidth)
        {
            if (spatialCaptureMode == SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_VIDEO_CAPTURE)
            {
                return orgCompositeFrameWidth;
            }

            return orgCompositeFrameWidth * 2;
        }

        /// <summary>
        /// Multiplication comes before integer division, so 2160 at quality 1 gives 1944. Quality
        /// values outside 0 to 3 leave the width unchanged.
        /// </summary>
        public static int CalcSpatialFrameWidth(int captureQuality, int orgSpatialFrameWidth)
        {
            switch (captureQuality)
            {
                case 0:
                    return orgSpatialFrameWidth;
                case 1:
                    return orgSpatialFrameWidth * 9 / 10;
                case 2:
                    return orgSpatialFrameWidth * 8 / 10;
                case 3:
                    return orgSpatialFrameWidth * 7 / 10;
            }

            return orgSpatialFrameWidth;
        }

        /// <summary>
        /// Quality 2 and 3 both divide by 3; 2160 becomes 1080 at quality 1 and 720 at quality 2 or
        /// 3.
        /// </summary>
        public static int CalcSpatialFrameWidthLeftRight(int captureQuality, int orgSpatialFrameWidth)
        {
            switch (captureQuality)
            {
                case 0:
                    return orgSpatialFrameWidth;
                case 1:
                    return orgSpatialFrameWidth / 2;
                case 2:
                    return orgSpatialFrameWidth / 3;
                case 3:
                    return orgSpatialFrameWidth / 3;
            }

            return orgSpatialFrameWidth;
        }

        /// <summary>
        /// Divides by quality plus one, so 2160 gives 1080, 720 and 540 for quality 1, 2 and 3.
        /// </summary>
        public static int CalcSpatialFrameWidthTopBottom(int captureQuality, int orgSpatialFrameWidth)
        {
            switch (captureQuality)
            {
                case 0:
                    return orgSpatialFrameWidth;
                case 1:
                    return orgSpatialFrameWidth / 2;
                case 2:
                    return orgSpatialFrameWidth / 3;
                case 3:
                    return orgSpatialFrameWidth / 4;
            }

            return orgSpatialFrameWidth;
        }

        /// <summary>
        /// With the default 64 mm, each eye sits 0.032 m to its side of the head on the local x
        /// axis; rotating the offset by the head rotation keeps the eyes level with the view
        /// direction.
        /// </summary>
        public Vector3 CalcEyeOffset(bool bLeftEye, Vector3 position, Quaternion rotation)
        {
            float eyeOffsetX = eyeIPD / 2.0f / 1000.0f; // mm to meter

            Vector3 eyeOffset = new Vector3(bLeftEye? -eyeOffsetX: eyeOffsetX, 0);

            return position + rotation * eyeOffset;
        }

        public void CaptureSpatialFaces(Action<Int32, Vector3> cameraLambda)
        {
            // All three gates must pass: recording started, the previous submission complete, and
            // the readiness call returning 0; otherwise nothing is rendered or submitted this
            // call.
            if (!movieRecordingStarted) /* custom variable indicates if SURREAL_SPATIAL_CAPTURE_START has been sent */
            {
                return;
            }
            if (!ExternalDLLs.TordeNex_UnityCheckIfSubmitCaptureDataComplete(hSpatialCapture))
            {
                return;
            }
            if (ExternalDLLs.D3DGear_IsTimeReadyToSpatialCapture(hSpatialCapture) != 0)
            {
                return;
            }

            int numOfCaptureFaces = 0;
            // Both eye positions are computed for every mode but only the stereo cases use them.
            Vector3 leftEyeOffset = CalcEyeOffset(true, position, rotation);
            Vector3 rightEyeOffset = CalcEyeOffset(false, position, rotation);

            switch (spatialCaptureMode)
            {
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_VIDEO_CAPTURE:
                    for (int i = 0; i < 6; ++i)
                    {
                        cameraLambda(i, position);
                    }

                    numOfCaptureFaces = 6;
                    break;
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_270_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_VIDEO_CAPTURE:
                    // Indices 0 to 4 are drawn; index 5, the yaw-180 back face in
                    // FaceOrientations, is left out.
                    for (int i = 0; i < 5; ++i)
                    {
                        cameraLambda(i, position);
                    }

                    numOfCaptureFaces = 6;
                    break;
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_360_STEREO_VIDEO_CAPTURE:
                    // The left eye takes indices 0 to 5 and the right eye 6 to 11, so 12 lambda
                    // calls fill 12 slots.
                    for (int i = 0; i < 6; ++i)
                    {
                        /*left eye render */
                        cameraLambda(i, leftEyeOffset);
                        /*right eye render*/
                        cameraLambda(i + 6, rightEyeOffset);
                    }

                    numOfCaptureFaces = 12;
                    break;
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_270_STEREO_VIDEO_CAPTURE:
                case SPATIAL_VIDEO_CAPTURE_MODE.SPATIAL_180_STEREO_VIDEO_CAPTURE:
                    for (int i = 0; i < 6; ++i)
                    {
                        // Skipping index 5 drops the back face for both eyes, leaving left 0 to 4
                        // and right 6 to 10.
                        if (i == 5 || i == 11)
                        {
                            continue;
                        }

                        /*left eye render */
                        cameraLambda(i, leftEyeOffset);
                        /*right eye render*/
                        cameraLambda(i + 6, rightEyeOffset);
                    }

                    numOfCaptureFaces = 12;
                    break;
            }

            // Modes without a case here, such as plain stereo or normal video, draw nothing and
            // submit a face count of 0.
            ExternalDLLs.TordeNex_UnitySubmitCaptureData(hSpatialCapture, renderTexturePtrs, numOfCaptureFaces);
        }


        public Boolean GetKey(KeyCode key)
        {
            // Any exception from Input.GetKey is swallowed and the key reported as not pressed.
            try
            {
                return Input.GetKey(key);
            }
            catch
            {
            }
            return false;
        }

        static void CheckIfWellKnownGame()
        {
            // Substring tests run in order and the first match decides, so a process name matching
            // several tests gets the earliest one; no match sets the default value.
            string procName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

            if (procName.ToLower().Contains("subnautica"))
            {
                wellKnownGame = WELLKNOWN_GAME.Subnautica;
            }
            else if (procName.ToLower().Contains("escapefromtarkov"))
            {
                wellKnownGame = WELLKNOWN_GAME.EscapeFromTarkov;
            }
            else if (procName.ToLower().Contains("vam"))
            {
                wellKnownGame = WELLKNOWN_GAME.VaM;
            }
            else if (procName.Contains("oriwotw"))
            {
                wellKnownGame = WELLKNOWN_GAME.Oriwotw;
            }
            else if (procName.ToLower().Contains("engage"))
            {
                wellKnownGame = WELLKNOWN_GAME.Engage;
            }
            else
            {
                wellKnownGame = WELLKNOWN_GAME.Defalut;
            }
        }

        /// <summary>
        /// True for two of the recognised games and false for all others, including the default.
        /// </summary>
        public static bool CheckIfUseOnGUILoop()
        {
            if (wellKnownGame == WELLKNOWN_GAME.VaM ||
                wellKnownGame == WELLKNOWN_GAME.Engage)
            {
                return true;
            }

            return false;
        }
    }
}
