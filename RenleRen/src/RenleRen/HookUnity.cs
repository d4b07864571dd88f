/*
 * Holds the entry point and the per-camera clone used for capture. HookUnity.Init sends a debug
 * string, starts UnityCapture and returns 0. CameraCopy puts a disabled Camera on a fresh
 * GameObject, copies the original camera's settings, shares its command buffers and, when a
 * recognised game is running, rebuilds the original's MonoBehaviour components with handling
 * chosen by type name. Render places the clone at a given pose, reapplies field of view, square
 * aspect and target, and draws once; for one game it first resyncs a cloned water-surface object.
 * CaptureVars.wellKnownGame has to be detected before Init runs, or no components are cloned.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Reflection;
using UnityEngine.Rendering;
using UnityCaptureCommon;

namespace RenleRen
{
    public class HookUnity
    {
        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string outputString);

        public static Int32 Init()
        {
            OutputDebugString("HookUnity::Init was called");
            UnityCapture.Init();
            return 0;
        }
    }

    public class CameraCopy : MonoBehaviour
    {
        /// <summary>
        /// Pairs an object with reflected handles for its pre-render, render-image and post-render
        /// callbacks; the constructor only stores the four values.
        /// </summary>
        public struct MonoBehaviourMethods
        {
            public object instance;
            public MethodInfo onPreRender;
            public MethodInfo onRenderImage;
            public MethodInfo onPostRender;

            public MonoBehaviourMethods(object inst, MethodInfo mPre, MethodInfo mRender, MethodInfo mPost)
            {
                instance = inst;
                onPreRender = mPre;
                onRenderImage = mRender;
                onPostRender = mPost;
            }
        }

        /// <summary>
        /// Counts every MonoBehaviour seen on the original camera's GameObject, including the ones
        /// the game-specific handlers skip.
        /// </summary>
        private Int32               effectsCount;
        private Camera              cameraCpy;
        private Camera              cameraOrg;
        private RenderTexture       renderTexture;

        private const bool          overrideOnRender = false;

        /// <summary>
        /// Set together by the water-surface case of the first game-specific handler: the original
        /// object and its Instantiate copy. Both must be non-null before the per-frame sync in
        /// Render does anything.
        /// </summary>
        private object              subnauticaWaterSurfaceCpy;
        private object              subnauticaWaterSurfaceOrg;

        /// <summary>
        /// Init has to follow AddComponent at once, because Render dereferences cameraCpy; keeping
        /// Init private makes this factory the only way to get a usable instance.
        /// </summary>
        public static CameraCopy CreateInstance(Camera camOrg, RenderTexture rt)
        {
            CameraCopy camCopy = new GameObject().AddComponent<CameraCopy>();
            camCopy.Init(camOrg, rt);

            return camCopy;
        }

        private void Init(Camera camOrg, RenderTexture rt)
        {
            // Matching layers keeps the clone's GameObject in the same layer as the original
            // camera's GameObject.
            gameObject.layer = camOrg.gameObject.layer;

            cameraCpy = gameObject.AddComponent<Camera>();
            cameraOrg = camOrg;

            cameraCpy.CopyFrom(camOrg);
            // A disabled camera is not drawn by Unity's normal loop, so the clone renders only
            // when Render calls cameraCpy.Render.
            cameraCpy.enabled = false;
            
            cameraCpy.fieldOfView = UnityCapture.GetCameraFOV();
            cameraCpy.aspect = 1f;
            // cameraCpy is assigned before the cloning steps below because several component cases
            // write it into the new components' camera fields.
            cameraCpy.targetTexture = rt;
            renderTexture = rt;

            CloneCameraCommandBuffers();
            // With the default game value only command buffers are shared; the original's
            // MonoBehaviours are not recreated.
            if (UnityCaptureCommon.CaptureVars.wellKnownGame != WELLKNOWN_GAME.Defalut)
            {
                CloneCameraPostProcessEffects(camOrg.gameObject);
            }
        }

        /// <summary>
        /// The sync runs before the camera moves so the cloned water surface already holds the
        /// original's current field values when this frame is drawn.
        /// </summary>
        public void Render(Vector3 position, Quaternion rotation)
        {
            SubnauticaRenderSpecifics();

            this.gameObject.transform.position = position;
            this.gameObject.transform.rotation = rotation;
            
            // Field of view, aspect and target are set again on every call so that a changed value
            // from UnityCapture.GetCameraFOV takes effect at the next render; aspect 1 gives equal
            // width and height.
            cameraCpy.fieldOfView = UnityCapture.GetCameraFOV();
            cameraCpy.aspect = 1f;
            cameraCpy.targetTexture = renderTexture;

            cameraCpy.Render();
        }

        private void SubnauticaRenderSpecifics()
        {
            if (UnityCaptureCommon.CaptureVars.wellKnownGame != WELLKNOWN_GAME.Subnautica)
            {
                return;
            }

            // Both objects are null unless the water-surface case found an empty field on the new
            // component and created the copy.
            if (subnauticaWaterSurfaceCpy == null ||
                subnauticaWaterSurfaceOrg == null)
            {
                return;
            }

            // GetFields with no flags returns only public fields, so private state of the original
            // is not copied.
            FieldInfo[] fieldInfos = subnauticaWaterSurfaceOrg.GetType().GetFields(); /*WaterSurface*/


            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                switch (fieldInfo.Name)
                {
                    // The copy keeps its own value of this field; every other public field is
                    // overwritten each frame with the original's value, shallowly, so reference
                    // fields end up pointing at the same objects.
                    case "sceneCaptureCamera":
                        break;
                    default:
                        fieldInfo.SetValue(subnauticaWaterSurfaceCpy, fieldInfo.GetValue(subnauticaWaterSurfaceOrg));
                        break;
                }
            }
        }

        /// <summary>
        /// Only acts for one recognised game and then always returns true: the four listed type
        /// names get no component (newObj stays null, so no enabled state is copied) and any other
        /// type is added with default field values. For every other game it returns false so the
        /// caller falls through to plain AddComponent.
        /// </summary>
        private bool EscapeFromTarkovPostProcessSpecifics(Type objType, MonoBehaviour orgObj, out Component newObj)
        {
            newObj = null;

            if (UnityCaptureCommon.CaptureVars.wellKnownGame != WELLKNOWN_GAME.EscapeFromTarkov)
            {
                return false;
            }

            switch (objType.Name)
            {
                case "ColorCorrectionCurves":
                case "DistortCameraFX":
                case "ThermalVision":
                case "BloomAndFlares":
                    break;
                default:
                    LI("AddComponent: " + objType.Name);
                    newObj = gameObject.AddComponent(objType);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Matches by type name with no game check, so it runs first for every recognised game.
        /// Returns true when it has dealt with the type, whether or not it added a component, and
        /// false to let the caller try the next handler.
        /// </summary>
        private bool SubnauticaPostProcessSpecifics(Type objType, MonoBehaviour orgObj, out Component newObj)
        {
            newObj = null;

            switch (objType.Name)
            {
                case "MenuSceneFadeIn":
                    /* Forced fade-in effect without any visual impact.
                    * We skip this effect because our cameras don't perform any fade-in.
                    */
                    return true;
                // AddComponent on an active GameObject already runs Awake, before any fields are
                // copied; calling Awake again afterwards lets it see the copied public field
                // values.
                case "WaterSunShaftsOnCamera":
                    newObj = gameObject.AddComponent(objType);
                    CloneFields(objType, orgObj, newObj);
                    objType.GetMethod("Awake",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(newObj, new object[] { });

                    return true;
                case "ColorCorrection":
                    newObj = gameObject.AddComponent(objType);
                    CloneFields(objType, orgObj, newObj);

                    return true;
                // Matched by substring, so any type whose name contains this text takes this case.
                // Its camera field is pointed at the clone, and its settings field is taken from
                // the original by reference.
                case string s when s.Contains("WaterscapeVolumeOnCamera"):
                    /*Override this field to use cloned camera.*/
                    newObj = gameObject.AddComponent(objType);

                    FieldInfo cameraFieldInfo = objType.GetField("camera",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    cameraFieldInfo.SetValue(newObj, cameraCpy);

                    FieldInfo settingsFieldInfo = objType.GetField("settings",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    settingsFieldInfo.SetValue(newObj, settingsFieldInfo.GetValue(orgObj));
                    return true;
                case "WaterSurfaceOnCamera":
                    /*Override this field to share the same water surface.*/
                    newObj = gameObject.AddComponent(objType);

                    // Looked up with public instance flags only; when the field is absent the
                    // component stays added with no surface assigned.
                    FieldInfo waterSurfaceFieldInfo = objType.GetField("waterSurface",
                        BindingFlags.Instance | BindingFlags.Public);

                    if (waterSurfaceFieldInfo != null)
                    {
                        // The copy is made only when the new component has no surface yet. The
                        // original's surface is Instantiated and stored in the two fields so
                        // Render can resync it each frame.
                        if (waterSurfaceFieldInfo.GetValue(newObj) == null)
                        {
                            subnauticaWaterSurfaceOrg = waterSurfaceFieldInfo.GetValue(orgObj);
                            subnauticaWaterSurfaceCpy = Instantiate((UnityEngine.Object)subnauticaWaterSurfaceOrg);
                            waterSurfaceFieldInfo.SetValue(newObj, subnauticaWaterSurfaceCpy);
                        }
                    }
                    else
                    {
                        /*Class doesn't have such field*/
                        return true;
                    }

                    return true;
                case "WBOIT":
                    /*Weight-Blended Order-Independent Transparency.*/
                    newObj = gameObject.AddComponent(objType);
                    FieldInfo cameraFieldInfoWBOIT = objType.GetField("camera",
                       BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    // Both the camera and guiCamera fields point at the clone, the composite
                    // shader comes from the original, and Awake is then run again so it starts
                    // from these values.
                    cameraFieldInfoWBOIT.SetValue(newObj, cameraCpy);

                    FieldInfo gcameraFieldInfoWBOIT = objType.GetField("guiCamera",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    gcameraFieldInfoWBOIT.SetValue(newObj, cameraCpy);

                    FieldInfo compositeShaderWBOIT = objType.GetField("compositeShader",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                    compositeShaderWBOIT.SetValue(newObj, compositeShaderWBOIT.GetValue(orgObj));

                    objType.GetMethod("Awake",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(newObj, new object[] { });
                    return true;
                case "MainCamera":
                    /*"MainCamera" is a heavy post-processing object, which causes the leak of RenderTexture.*/
                    return true;
                default:
                    break;
            }

            return false;
        }

        private void CloneCameraCommandBuffers()
        {
            // Walks every CameraEvent value so buffers attached at any point of the original's
            // pipeline are carried over.
            CameraEvent[] cameraEvents = (CameraEvent[])Enum.GetValues(typeof(CameraEvent));
            // Starts from an empty list so the clone ends up with exactly the original's buffers
            // for each event.
            cameraCpy.RemoveAllCommandBuffers();
            foreach (CameraEvent cameraEvent in cameraEvents)
            {
                CommandBuffer[] cbPtrs = cameraOrg.GetCommandBuffers(cameraEvent);
                foreach (CommandBuffer cb in cbPtrs)
                {
                    // A buffer whose name contains "Subsurface" switches the clone to produce a
                    // depth texture; the check runs per buffer, but setting the mode once is
                    // enough.
                    if (cb.name.Contains("Subsurface"))
                    {
                        cameraCpy.depthTextureMode = DepthTextureMode.Depth;
                    }
                    // The same CommandBuffer object is attached to both cameras, so commands the
                    // game records into it later also run for the clone.
                    cameraCpy.AddCommandBuffer(cameraEvent, cb);
                }
            }
        }

        private void CloneCameraPostProcessEffects(GameObject gameObjOrg)
        {
            // Each MonoBehaviour on the original is tried against the first game-specific handler,
            // then the second, then a plain AddComponent of the same type without copying fields.
            MonoBehaviour[] monoBehaviours = gameObjOrg.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour monoBehaviour in monoBehaviours)
            {
                effectsCount++;
                Component newObj = null;
                Type objType = monoBehaviour.GetType();
                LI("Found MonoBehaviour " + objType.Name);

                if (SubnauticaPostProcessSpecifics(objType, monoBehaviour, out newObj) == true)
                {
                    LI("SubnauticaPostProcessSpecifics processes " + objType.Name);
                }
                else if (EscapeFromTarkovPostProcessSpecifics(objType, monoBehaviour, out newObj) == true)
                {
                    LI("EscapeFromTarkovPostProcessSpecifics processes " + objType.Name);
                }
                else
                {
                    LI("Adding object " + objType.Name);
                    newObj = gameObject.AddComponent(objType);
                }
                
                // newObj stays null for types a handler skipped; added components come from
                // MonoBehaviour types, so the cast holds, and they copy the original's enabled
                // state.
                if (newObj != null)
                {
                    (newObj as MonoBehaviour).enabled = monoBehaviour.enabled;
                }
            }
        }

        /// <summary>
        /// Copies public fields only (Type.GetFields with no flags), instance and static alike; the
        /// copy is shallow, so reference fields are shared between the two objects afterwards.
        /// </summary>
        private void CloneFields(Type objType, object orgObj, object newObj)
        {
            FieldInfo[] fieldInfos = objType.GetFields();
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                fieldInfo.SetValue(newObj, fieldInfo.GetValue(orgObj));
            }
        }
        /// <summary>
        /// Forwards the message unchanged to UnityCapture.LI.
        /// </summary>
        private void LI(string log)
        {
            UnityCapture.LI(log);
        }
    
    }
}
