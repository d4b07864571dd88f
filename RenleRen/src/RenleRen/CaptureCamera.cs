/*
 * Builds a hidden render copy of each qualifying scene camera, all aimed at the one RenderTexture
 * given to the constructor, and draws them in turn from a caller-supplied pose. RefreshCameras
 * rebuilds the list and Render walks it in the order Camera.allCameras returned them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RenleRen
{
    public class CaptureCamera
    {
        RenderTexture               renderTexture;
        List<CameraCopy>            cameraCpys = new List<CameraCopy>();
        
        public CaptureCamera(RenderTexture rt)
        {
            renderTexture = rt;
            RefreshCameras();
        }

        public void RefreshCameras()
        {
            cameraCpys.Clear();
            foreach (Camera cameraOrg in Camera.allCameras)
            {
                // Skips cameras that already render into a texture, are disabled, or sit on an
                // inactive GameObject.
                if (cameraOrg.targetTexture != null || cameraOrg.enabled == false || cameraOrg.gameObject.activeSelf == false)
                {
                    continue;
                }

                cameraCpys.Add(CameraCopy.CreateInstance(cameraOrg, renderTexture));
            }
            LI("Find total cameras num = " + cameraCpys.Count);
        }

        public void Render(Vector3 position, Quaternion rotation)
        {
            foreach (CameraCopy cameraCpy in cameraCpys)
            {
                cameraCpy.Render(position, rotation);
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
