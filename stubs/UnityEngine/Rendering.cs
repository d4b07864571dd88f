// Stand-in for Unity's UnityEngine.Rendering and HDRP's UnityEngine.Rendering.HighDefinition:
// not Unity, only the members that RenleRen calls (see UnityEngine.cs).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting,
        BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffects, AfterImageEffects, AfterEverything,
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";
    }

    public class VolumeManager
    {
        public static VolumeManager instance { get; } = new VolumeManager();

        public Volume[] GetVolumes(LayerMask layerMask) =>
            ((Volume[])Object.FindObjectsOfType(typeof(Volume))).Where(v => (layerMask.value & (1 << v.gameObject.layer)) != 0).ToArray();
    }

    public class Volume : MonoBehaviour
    {
        /// <summary>
        /// Here profile is a plain field that gives back the assigned object, unlike Unity's
        /// Volume, whose profile getter makes an instance copy of sharedProfile.
        /// </summary>
        public VolumeProfile profile;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public VolumeComponent() { name = GetType().Name; }
    }

    public class FloatParameter
    {
        public float value;
        public FloatParameter(float value) { this.value = value; }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public sealed class Exposure : VolumeComponent
    {
        public FloatParameter limitMin = new FloatParameter(-1f);
        public FloatParameter limitMax = new FloatParameter(14f);
    }
}
