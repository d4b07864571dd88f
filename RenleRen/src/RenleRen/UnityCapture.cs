/*
 * Hooks a capture component into a running Unity game. Init creates one GameObject carrying this
 * component, and Unity then calls Start. Start finds the player and main camera, creates a render
 * texture and CaptureCamera for each spatial face plus a preview texture, and passes native
 * texture pointers to the external library. Each frame, MainLoop runs from LateUpdate, or once
 * from OnGUI. It toggles recording on the external hotkey, derives capture position and rotation
 * from the player, and renders every face through CameraLambda. Settings and textures live in the
 * static captureVars. OnDestroy schedules a fresh Init so a new component is created after this
 * one is gone.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Rendering;
using System.Threading.Tasks;
using System;
using UnityCaptureCommon;
namespace RenleRen
{
    public class UnityCapture : MonoBehaviour
    {
        /// <summary>
        /// Static so settings and textures outlive a destroyed component; Start creates it only
        /// while it is still null, so a re-created component reuses the same object.
        /// </summary>
        private static CaptureVars captureVars;
        /// <summary>
        /// to keep the menthod object alive among reload domains
        /// </summary>
        private static GameObject globalGameObject;
        /// <summary>
        /// Sends info text to the external log callback, and does nothing while that callback
        /// pointer is null.
        /// </summary>
        public static void LI(string logmsg)
        {
            if (UnityCaptureCommon.ExternalDLLs.TordeNex_UnityLog != null)
            {
                UnityCaptureCommon.ExternalDLLs.TordeNex_UnityLog(logmsg);
            }
        }
        /// <summary>
        /// Error counterpart of LI; it goes to the same callback with no added marker, so both
        /// kinds of message look alike in the log.
        /// </summary>
        public static void LE(string logmsg)
        {
            if (UnityCaptureCommon.ExternalDLLs.TordeNex_UnityLog != null)
            {
                UnityCaptureCommon.ExternalDLLs.TordeNex_UnityLog(logmsg);
            }
        }
        /// <summary>
        /// Must run before any capture happens. It returns early if a live instance exists or if
        /// the external function pointers cannot be retrieved, so no component is ever created
        /// without its native calls.
        /// </summary>
        public static void Init()
        {
            UnityCapture.LI("UnityCapture::Init is called");
            if (instance)
            {
                // avoid repeating initiazition cause app hang in DirectX api with game tool enabled
                return;
            }

            if (!UnityCaptureCommon.ExternalDLLs.RetrieveFunctionPtrs())
            {
                return;
            }

            globalGameObject = new GameObject();
            instance = globalGameObject.AddComponent<UnityCapture>();
        }

        /// <summary>
        /// Slot i wraps renderTextures[i]; SetupSceneCaptureComponent fills only the first
        /// numOfSpatialFaces slots, and the last filled slot is the preview camera.
        /// </summary>
        private CaptureCamera[] captureCameras = new CaptureCamera[32];

        private static UnityCapture instance;
        /// <summary>
        /// LateUpdate sets this when the OnGUI loop is in use, and OnGUI clears it after one
        /// MainLoop run, so MainLoop runs at most once per frame even though Unity can call OnGUI
        /// several times per frame.
        /// </summary>
        private bool newLoop = false;

        private Camera mainCamera;
        private GameObject mainPlayer;
        /// <summary>
        /// False until the first GetCameraPositionAndDirection call; the fixed direction and fixed
        /// position modes copy from the player only while it is false.
        /// </summary>
        private bool positionUpdated = false;

        // preview texture size
        private const int PREVIEW_TEXTURE_WIDTH = 1280;
        private const int PREVIEW_TEXTURE_HEIGHT = 720;

        /// <summary>
        /// Diagnostic used when no player or camera is found; it logs the name and tag of every
        /// active GameObject.
        /// </summary>
        private void PrintOutGameObjectNameAndTag()
        {
            GameObject[] allObjects = FindObjectsOfType(typeof(GameObject)) as GameObject[];
            foreach (GameObject g in allObjects)
            {
                LI("Find game object name = " + g.name + " tag = " + g.tag);
            }
        }
        /// <summary>
        /// Runs once after Init adds the component. If no player or camera was found it returns
        /// before creating textures, and MainLoop then logs and returns every frame. The preview is
        /// bound to the last texture, which SetupSceneCaptureComponent sizes at the preview
        /// resolution.
        /// </summary>
        private void Start()
        {
            LI("Start is called");
            if (captureVars == null)
            {
                captureVars = new CaptureVars();
            }
            
            // Pins HDRP automatic exposure; UnityHDRPHandler catches its own exceptions, so this
            // step cannot stop Start.
            UnityHDRPHandler.DisableIncompatiblePostProcess();
            
            DetectMainPlayerActiveCameras();
            // because opengl based app hung when setting up scene capture component in Start function, so I move the setup code to
            // the main look. I don't know the actual reason.  New experiments shows that the hang happens in Start function nly if we change the captured frame size
            // in game tool app (e.g. Geforce experience or OBS), so the true reason is the app hung when calling 
            // RenderTexture::Create (get called in the SetupSceneCaptureComponent function). This behavior changed??
            // earlier before I upgraded the Geforce experience version (so it may be nvidia's driver issue?)  
            if (mainPlayer == null || mainCamera == null)
            {
                PrintOutGameObjectNameAndTag();
                return;
            }
            try
            {
                this.SetupSceneCaptureComponent();
            }
            catch
            {
               
                LE("SetupSceneCaptureComponent failed");
                return;
            }

            if (captureVars.enablePreview)
            {
                UnityCaptureCommon.ExternalDLLs.TordeNex_UnitySetTextureRenderTargetPreview(captureVars.renderTexturePtrs[captureVars.numOfSpatialFaces - 1]);
            }

            // The external side is told the game is usable only after the textures have been set
            // up.
            UnityCaptureCommon.ExternalDLLs.TordeNex_UnityCompatibleGameDetected();
        }
        /// <summary>
        /// Fills mainPlayer and mainCamera by trying these in order: the MainCamera tag, a "Main
        /// Camera" tag, a Camera on the player object, Camera.main, Camera.current and the first of
        /// Camera.allCameras. FindWithTag throws for a tag that is not defined, hence the empty
        /// catches.
        /// </summary>
        private void DetectMainPlayerActiveCameras()
        {
            try
            {
                mainPlayer = GameObject.FindWithTag("Player");
            }
            catch
            {
            }
            // This local shadows the mainCamera field; the field is assigned through
            // this.mainCamera.
            GameObject mainCamera = null;
            try
            {
                mainCamera = GameObject.FindWithTag("MainCamera");
            }
            catch
            {
            }

            if (mainCamera == null)
            {
                try
                {
                    mainCamera = GameObject.FindWithTag("Main Camera");
                }
                catch
                {
                }
            }
            if (mainCamera != null)
            {
                this.mainCamera = mainCamera.GetComponent<Camera>();
            }
            // seach the main camera from the player object's child objects
            if (this.mainCamera == null)
            {
                if (mainPlayer != null)
                {
                    this.mainCamera = mainPlayer.GetComponent<Camera>();
                }
            }


            // when previous method has not found target camera, try even more robust way 

            // brutal way 
            if (this.mainCamera == null)
            {
                this.mainCamera = Camera.main;
            }
            if (this.mainCamera == null)
            {
                this.mainCamera = Camera.current;
            }

            // The first camera is 'only' camera when playing (not in editor).
            if (this.mainCamera == null && Camera.allCameras.Length > 0)
            {
                this.mainCamera = Camera.allCameras[0];
            }
            // Whenever a camera is found, mainPlayer is replaced by the camera's own object, so
            // capture follows the camera's transform rather than the Player-tagged object.
            if (this.mainCamera != null)
            {
                mainPlayer = this.mainCamera.gameObject;
            }
        }

        /// <summary>
        /// Writes captureVars.rotation and captureVars.position for this frame from cameraDirection
        /// and cameraPosition, then sets positionUpdated.
        /// </summary>
        private void GetCameraPositionAndDirection()
        {
            // get camera orientation
            switch (captureVars.cameraDirection)
            {
                // Keeps only yaw: player Euler angles (30, 90, 10) become (0, 90, 0).
                case 0:
                    {
                        // vertical && horizontal
                        captureVars.rotation = mainPlayer.transform.rotation;
                        Vector3 euler = captureVars.rotation.eulerAngles;
                        euler.x = euler.z = 0;
                        captureVars.rotation.eulerAngles = euler;
                        break;
                    }
                // Drops only roll: (30, 90, 10) become (30, 90, 0).
                case 1:
                    {
                        // horizontal
                        captureVars.rotation = mainPlayer.transform.rotation;
                        Vector3 euler = captureVars.rotation.eulerAngles;
                        euler.z = 0;
                        captureVars.rotation.eulerAngles = euler;
                        break;
                    }
                case 2:
                    {
                        captureVars.rotation = mainPlayer.transform.rotation;
                        break;
                    }
                case 3:
                    {
                        // Copies the player rotation on the first call only and keeps it fixed
                        // afterwards.
                        if (!positionUpdated)
                        {
                            captureVars.rotation = mainPlayer.transform.rotation;
                        }
                        break;
                    }
                // Any other value ignores the player and uses the fixed orientation stored at
                // FaceOrientations[4].
                default:
                    {
                        captureVars.rotation = new Quaternion();
                        captureVars.rotation.eulerAngles = CaptureVars.FaceOrientations[4];       // bottom face
                        break;
                    }
            }

            // head tracking  

            switch (captureVars.cameraPosition)
            {
                // Free camera: it starts at the player position, then moves by
                // previewCameraMoveSpeed each frame while a key is held. Only one key acts per
                // frame, in the order of the else-if chain.
                case (int)(CAPTURE_CAMERA_POSITION.CAMERA_POSITION_WITHOUT_HEADTRACKING):
                    if (positionUpdated)
                    {
                        // user operation
                        UnityEngine.Vector3 dir = captureVars.rotation * UnityEngine.Vector3.forward;

                        // Only the x and z of dir are used, so these keys move the camera on the
                        // horizontal plane. With dir (0, 0, 1) and speed 0.5, I, M or P move z by
                        // -0.5 and K by +0.5; J moves x by -0.5 and L by +0.5.
                        if (captureVars.GetKey(UnityEngine.KeyCode.I) || captureVars.GetKey(UnityEngine.KeyCode.M) || captureVars.GetKey(UnityEngine.KeyCode.P))
                        {
                            captureVars.position.x -= dir.x * captureVars.previewCameraMoveSpeed;
                            captureVars.position.z -= dir.z * captureVars.previewCameraMoveSpeed;
                        }
                        else if (captureVars.GetKey(UnityEngine.KeyCode.K))
                        {
                            captureVars.position.x += dir.x * captureVars.previewCameraMoveSpeed;
                            captureVars.position.z += dir.z * captureVars.previewCameraMoveSpeed;
                        }
                        else if (captureVars.GetKey(UnityEngine.KeyCode.J))
                        {
                            captureVars.position.x -= dir.z * captureVars.previewCameraMoveSpeed;
                            captureVars.position.z += dir.x * captureVars.previewCameraMoveSpeed;
                        }
                        else if (captureVars.GetKey(UnityEngine.KeyCode.L))
                        {
                            captureVars.position.x += dir.z * captureVars.previewCameraMoveSpeed;
                            captureVars.position.z -= dir.x * captureVars.previewCameraMoveSpeed;
                        }
                        else if (captureVars.GetKey(UnityEngine.KeyCode.U))
                        {
                            // U and O move straight up and down, whatever the direction.
                            captureVars.position.y += captureVars.previewCameraMoveSpeed;
                        }
                        else if (captureVars.GetKey(UnityEngine.KeyCode.O))
                        {
                            captureVars.position.y -= captureVars.previewCameraMoveSpeed;
                        }
                    }
                    else
                    {
                        captureVars.position = mainPlayer.transform.position;
                    }
                    break;
                // Position is taken from the player once and then stays fixed, while rotation
                // still follows cameraDirection.
                case (int)(CAPTURE_CAMERA_POSITION.CAMERA_POSITION_TILT_WITHOUT_MOVE):
                    if (!positionUpdated)
                    {
                        captureVars.position = mainPlayer.transform.position;
                    }
                    break;
                // Follows the player every frame, shifted by each offset divided by 10 with its
                // sign flipped. A horizontal offset of 5 with dir (0, 0, 1) gives z - 0.5; a
                // vertical offset of 5 gives y - 0.5.
                case (int)(CAPTURE_CAMERA_POSITION.CAMERA_POSITION_WITH_HEADTRACKING):
                    {
                        captureVars.position = mainPlayer.transform.position;
                        UnityEngine.Vector3 dir = captureVars.rotation * UnityEngine.Vector3.forward;
                        captureVars.position.x += dir.x * (-captureVars.cameraHorizontalRelativeOffset) / 10;
                        captureVars.position.z += dir.z * (-captureVars.cameraHorizontalRelativeOffset) / 10;
                        captureVars.position.y += (-captureVars.cameraVerticalRelativeOffset) / 10;
                        break;
                    }
                default:
                    break;
            }
            // Set after both switches so the first-call branches above see false exactly once.
            positionUpdated = true;
        }

        /// <summary>
        /// When the OnGUI loop is selected, LateUpdate only sets newLoop and OnGUI does the work.
        /// </summary>
        private void LateUpdate()
        {
            // some game may uses On GUI loop
            if (UnityCaptureCommon.CaptureVars.CheckIfUseOnGUILoop())
            {
                newLoop = true;
                return;
            }
            MainLoop();
        }
        private void OnGUI()
        {
            if (!UnityCaptureCommon.CaptureVars.CheckIfUseOnGUILoop())
            {
                return;
            }
            if (!newLoop)
            {
                return;
            }
            MainLoop();
            newLoop = false;
        }

        /// <summary>
        /// Re-runs camera detection and asks each existing CaptureCamera to refresh its cameras; it
        /// is called after every capture start attempt.
        /// </summary>
        private void RefreshCameras()
        {
            DetectMainPlayerActiveCameras();
            // avoid memory leak
            foreach (CaptureCamera cameraWrapper in captureCameras)
            {
                if (cameraWrapper != null) cameraWrapper.RefreshCameras();
            }
        }
        /// <summary>
        /// Per-frame work shared by LateUpdate and OnGUI. The hotkey check comes first, so a start
        /// or stop takes effect before this frame's faces are rendered.
        /// </summary>
        private void MainLoop()
        {
            if (mainPlayer == null || mainCamera == null)
            {
                LE("Bailout becasue mainPlayer or mainCamera is null");
                return;
            }
            // call each frame to monitor whether the hotkey is pressed
            if (UnityCaptureCommon.ExternalDLLs.TordeNex_UnityIsMovieCaptureKeyPressed())
            {
                LI("Capture hotkey is pressed");
                if (captureVars.movieRecordingStarted == false)
                {
                    this.StartUnitySpatialMovieCapture();
                }
                else if (captureVars.movieRecordingStarted)
                {
                    this.StopUnitySpatialMovieCapture();
                }
            }
            
             
            // Must run before the face capture, which reads captureVars.position and
            // captureVars.rotation.
            GetCameraPositionAndDirection();
          
            // loop all spatial faces and capture faces to low resolution image
            captureVars.CaptureSpatialFaces(CameraLambda);

            if (captureVars.enablePreview)
            {
                this.UpdatePreviewBufferInternal();
            }
        }
        /// <summary>
        /// Renders the preview camera, the last filled slot, at the capture position with the
        /// capture rotation left unchanged.
        /// </summary>
        private void UpdatePreviewBufferInternal()
        {

            // render to preview texture
            CaptureCamera camera = captureCameras[captureVars.numOfSpatialFaces - 1];
            camera.Render(captureVars.position, captureVars.rotation);
        }
        /// <summary>
        /// Callback for CaptureSpatialFaces. Face i uses FaceOrientations[i % 6], so indices 6 to
        /// 11 reuse the orientations of 0 to 5; i = 8 uses orientation 2. The face rotation is
        /// applied after captureVars.rotation, so it is relative to the capture direction.
        /// </summary>
        private void CameraLambda(int i, Vector3 position)
        {
           
            Quaternion q = new Quaternion();
            q.eulerAngles = CaptureVars.FaceOrientations[i % 6];
            captureCameras[i].Render(position, captureVars.rotation * q);
        }

        // setup scene capture camera component
        private void SetupSceneCaptureComponent()
        {
            // Every face texture is square. Faces 0, 1, 6 and 7 use spatialFrameWidthLeftRight,
            // faces 2, 3, 8 and 9 use spatialFrameWidthTopBottom, and the rest use
            // spatialFrameWidth. The last index is always the 1280 by 720 preview: with
            // numOfSpatialFaces 7, index 6 is the preview, because the preview test comes first.
            LI("Enter SetupSceneCaptureComponent");
            {
                // use render target
                int renWidth, renHeight;
                for (int i = 0; i < captureVars.numOfSpatialFaces; ++i)
                {
                    if (i != captureVars.numOfSpatialFaces - 1) // for preview texture
                    {
                        if (i == 0 || i == 1 || i == 6 || i == 7)
                        {
                            renWidth = captureVars.spatialFrameWidthLeftRight;
                            renHeight = captureVars.spatialFrameWidthLeftRight;
                        }
                        else if (i == 2 || i == 3 || i == 8 || i == 9)
                        {
                            renWidth = captureVars.spatialFrameWidthTopBottom;
                            renHeight = captureVars.spatialFrameWidthTopBottom;
                        }
                        else
                        {
                            renWidth = captureVars.spatialFrameWidth;
                            renHeight = captureVars.spatialFrameWidth;
                        }
                    }
                    else
                    {
                        renWidth = PREVIEW_TEXTURE_WIDTH;
                        renHeight = PREVIEW_TEXTURE_HEIGHT;
                    }
                    try
                    {
                        // 24-bit depth buffer so each face renders with depth testing.
                        captureVars.renderTextures[i] = new RenderTexture(renWidth, renHeight, 24, UnityCapture.GetRenderTextureFormat());

                        captureVars.renderTextures[i].isPowerOfTwo = false; // in case width/height are not 2^n form!
                        captureVars.renderTextures[i].Create();
                    }
                    catch
                    {
                    }
                    // One retry with a fresh RenderTexture when the first Create did not produce a
                    // texture.
                    if (!captureVars.renderTextures[i].IsCreated())
                    {
                        // sometimes Create() hangs please see https://stackoverflow.com/questions/62053743/unity-rendertexture-createtexture-is-very-slow
                        // create a new one 
                        try{
                            captureVars.renderTextures[i] = new RenderTexture(renWidth, renHeight, 24, UnityCapture.GetRenderTextureFormat());
                            captureVars.renderTextures[i].Create();
                        }
                        catch
                        {

                        }
                    }
                    // Stops at the first texture that still fails, leaving the later slots without
                    // a texture or camera; the error is only logged.
                    if (!captureVars.renderTextures[i].IsCreated())
                    {
                        LE("Failed to create render texture");
                        return;
                    }
                    // The native pointer lets the external library read the texture;
                    // StartUnitySpatialMovieCapture passes renderTexturePtrs[0].
                    captureVars.renderTexturePtrs[i] = captureVars.renderTextures[i].GetNativeTexturePtr();
                    captureCameras[i] = new CaptureCamera(captureVars.renderTextures[i]);
                }
            }
            LI("Leave SetupSceneCaptureComponent");
        }
        /// <summary>
        /// Starts recording through the external library. movieRecordingStarted becomes true only
        /// when the call returns 0 and gives back a non-zero handle; otherwise the start
        /// notification is undone with 0. A negative frame width is passed when flip is set, and
        /// the stream URL and key are null unless streaming is enabled.
        /// </summary>
        private void StartUnitySpatialMovieCapture()
        {
            LI("StartUnitySpatialMovieCapture is called");
            captureVars.InitCaptureVars();
            UnityCaptureCommon.ExternalDLLs.TordeNex_UnityNotifyGameCaptureStartStop(1);
            captureVars.hSpatialCapture = System.IntPtr.Zero;
            if (UnityCaptureCommon.ExternalDLLs.D3DGear_StartSpatialCaptureW((int)captureVars.spatialCaptureMode, captureVars.renderTexturePtrs[0], captureVars.compositeFrameWidth, captureVars.flip ? -captureVars.spatialFrameWidth : captureVars.spatialFrameWidth, captureVars.framerate, true, captureVars.enableMicRecording, captureVars.gamma, 
            captureVars.movieFileName, captureVars.enableStream ? captureVars.streamUrl : null, captureVars.enableStream ? captureVars.streamKey : null, captureVars.bitRate, captureVars.additionalOptions, out captureVars.hSpatialCapture) == 0)
            {
                if (captureVars.hSpatialCapture != System.IntPtr.Zero)
                {
                    captureVars.movieRecordingStarted = true;
                }
            }
            if (!captureVars.movieRecordingStarted)
            {
                UnityCaptureCommon.ExternalDLLs.TordeNex_UnityNotifyGameCaptureStartStop(0);
            }
            // Runs whether or not recording started.
            this.RefreshCameras();
        }
        /// <summary>
        /// Calls the submit function with a null pointer and zero length before stopping the
        /// handle, then clears the handle and the flag and sends the stop notification.
        /// </summary>
        private void StopUnitySpatialMovieCapture()
        {
            LI("StopUnitySpatialMovieCapture is called");
            UnityCaptureCommon.ExternalDLLs.TordeNex_UnitySubmitCaptureData(System.IntPtr.Zero, null, 0);
            UnityCaptureCommon.ExternalDLLs.D3DGear_StopSpatialCapture(captureVars.hSpatialCapture);
            captureVars.hSpatialCapture = System.IntPtr.Zero;
            captureVars.movieRecordingStarted = false;
            UnityCaptureCommon.ExternalDLLs.TordeNex_UnityNotifyGameCaptureStartStop(0);
        }
        /// <summary>
        /// Schedules re-creation. It clears the statics so the instance check in Init passes, waits
        /// 3 seconds on a thread-pool thread, then posts Init back to the captured main-thread
        /// context.
        /// </summary>
        private void OnDestroy()
        {
            LI("OnDestroy is called");
            // Captured here because the Task.Run thread has no synchronization context of its own.
            System.Threading.SynchronizationContext mainThread = System.Threading.SynchronizationContext.Current;
            Task.Run(() =>
            {
                instance = null;
                globalGameObject = null; //  dnSpy (MonsterTrain.exe) crashes program after pressing 2 (or 1) and 2
                Task.Delay(3000).Wait(); // wait 3s
                mainThread.Post(_ => UnityCapture.Init(), null); // the engine creates objects on the main thread only
            });
        }
        /// <summary>
        /// Half-float ARGB for two of the listed games, otherwise 8-bit BGRA; every capture texture
        /// uses this format.
        /// </summary>
        public static RenderTextureFormat GetRenderTextureFormat()
        {
            //DXGI_FORMAT_B8G8R8A8_UNORM enables 8+8+8+8-bit unsigned-normalized
            //   integer  components  packed into a 32-bit interger.The most significant byte(MSB), represents Alpha. So On a little-endian architecture, the byte order, from LSB to MSB, is : B : G : R : A. This seems to be the default byte order for this format
            // DXGI_FORMAT_R8G8B8A8_UNORM enables 8+8+8+8-bit, unsigned
            //   normalized integer
            if (UnityCaptureCommon.CaptureVars.wellKnownGame == UnityCaptureCommon.WELLKNOWN_GAME.Subnautica ||
                UnityCaptureCommon.CaptureVars.wellKnownGame == UnityCaptureCommon.WELLKNOWN_GAME.VaM)
            {
                return RenderTextureFormat.ARGBHalf;
            }
            else
            {

                return RenderTextureFormat.BGRA32;
            }
        }
        /// <summary>
        /// Field of view for the capture faces: 90 degrees, or 90.01 for one listed game.
        /// </summary>
        public static float GetCameraFOV()
        {
            if (UnityCaptureCommon.CaptureVars.wellKnownGame == UnityCaptureCommon.WELLKNOWN_GAME.Subnautica)
            {
                return 90.01f;
            }
            return 90f;
        }
    }
}
