// The start: the host's part, as the game and the TordeNex runtime play it. The game is a small scene on
// the Unity engine stand-in; the injector calls RenleRen.HookUnity.Init(); then a few frames, the capture
// hotkey pressed to start, a few frames of capture, pressed again to stop, one more frame. The capture
// settings come from the file that TORDENEX_SETTINGS names (see README.md).
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

static class Program
{
    [DllImport("TordeNexRuntime64.dll")]
    static extern void PressCaptureKey();

    static void Main()
    {
        GameObject player = new GameObject { name = "Main Camera", tag = "MainCamera" };
        player.AddComponent<Camera>();
        Quaternion rotation = new Quaternion();
        rotation.eulerAngles = new Vector3(10f, 30f, 5f);
        player.transform.position = new Vector3(1f, 2f, 3f);
        player.transform.rotation = rotation;

        Exposure exposure = new Exposure();
        Volume volume = new GameObject { name = "Global Volume" }.AddComponent<Volume>();
        volume.profile = new VolumeProfile();
        volume.profile.components.Add(exposure);

        RenleRen.HookUnity.Init();
        Frames(2);
        PressCaptureKey();
        Frames(3);
        PressCaptureKey();
        Frames(1);
        Console.WriteLine($"game: exposure limitMin {exposure.limitMin.value}, limitMax {exposure.limitMax.value}");
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }
}
