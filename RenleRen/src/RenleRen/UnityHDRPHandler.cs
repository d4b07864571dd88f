/*
 * Pins HDRP automatic exposure so it cannot change from frame to frame. For every enabled volume
 * that VolumeManager returns on any layer, the exposure minimum limit is set equal to the maximum.
 * Failures are only written to the Windows debug output, because the public entry point catches
 * every exception.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Rendering;
using System.Runtime.InteropServices;

namespace RenleRen
{
    public class UnityHDRPHandler
    {
        /// <summary>
        /// Writes to the Windows debug output instead of the external log callback.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void OutputDebugString(string outputString);
        public static void DisableIncompatiblePostProcess()
        {
            OutputDebugString("DisableIncompatiblePostProcess is called");
            try
            {
                DisableDynamicExposureInPostProcess();
            }
            catch (System.Exception e)
            {
                OutputDebugString(e.ToString());
            }
        }

        /// <summary>
        /// Setting limitMin to limitMax leaves automatic exposure only one allowed value: limits of
        /// -1 and 5 both become 5. Volumes without an Exposure override are left untouched.
        /// </summary>
        private static void DisableDynamicExposureInPostProcess(Volume volume)
        {
            // disable exposure
            if (volume.profile.TryGet<Exposure>(out Exposure exp))
            {
                OutputDebugString("Find exposure object " + exp.name);

                exp.limitMin.value = exp.limitMax.value;
            }
        }

        private static void DisableDynamicExposureInPostProcess()
        {
            OutputDebugString("DisableExposurePostProcess is called");

            // local volumes: cockpit hud enabled effects volume
            // global volumes: vignette post,distortion volume, tonemapping post, film   grain post processing, distortion volume, color graded post processing

            VolumeManager volumeMgr = VolumeManager.instance;
            if (volumeMgr == null)
            {
                OutputDebugString("Failed to find volume manager");
                return;
            }
            // -1 sets every bit, so volumes on all layers are returned.
            LayerMask layers = -1;
            Volume[] volumes = volumeMgr.GetVolumes(layers);
            if (volumes == null)
            {
                OutputDebugString("Failed to find volumes");
                return;
            }
            foreach (var v in volumes)
            {
                OutputDebugString("Found volume = " + v.name);
                if (v.enabled)
                {
                    DisableDynamicExposureInPostProcess(v);
                }
            }
        }
    }
}
