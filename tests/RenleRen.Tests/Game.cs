using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using RenleRen;
using UnityCaptureCommon;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Joins the plug-in as the host example does: in this process, a new scene on the engine stand-in with the
// runtime stand-in's settings and hotkey, HookUnity.Init and the frame loop; or the host example itself as a process.
static class Game
{
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    [DllImport("TordeNexRuntime64.dll")]
    public static extern void PressCaptureKey();

    public record Face(int Width, int Height, float[] Position, float[] Euler, int Renders);

    // A new scene and settings, as a new game process would have them (the plug-in reads its settings once)
    public static void NewScene(params string[] settings)
    {
        Engine.NewScene();
        Engine.HeldKeys.Clear();
        // Clears the cached settings so that the next read parses the new file.
        typeof(UnityCapture).GetField("captureVars", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // Drains presses left over from an earlier test. The loop ends at once while the entry
        // point is unbound.
        while (ExternalDLLs.TordeNex_UnityIsMovieCaptureKeyPressed?.Invoke() == true) { }
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, settings);
        setenv("TORDENEX_SETTINGS", path, 1);
    }

    public static GameObject Camera(string tag, float x)
    {
        GameObject camera = new GameObject { tag = tag };
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(x, 0f, 0f);
        return camera;
    }

    public static void Inject(int frames)
    {
        HookUnity.Init();
        Frames(frames);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    public static RenderTexture[] Textures() => (RenderTexture[])UnityEngine.Object.FindObjectsOfType(typeof(RenderTexture));

    /// <summary>
    /// Single throws unless exactly one 1280x720 texture exists.
    /// </summary>
    public static RenderTexture Preview() => Textures().Single(t => t.width == 1280 && t.height == 720);

    public static Face Read(RenderTexture texture)
    {
        float[] pose = new float[6];
        Marshal.Copy(texture.GetNativeTexturePtr() + 8, pose, 0, 6);
        return new Face(texture.width, texture.height, pose[..3], pose[3..], Marshal.ReadInt32(texture.GetNativeTexturePtr(), 32));
    }

    // The host example run as a process named processName, with these settings, with or without D3DGear64.dll
    public static string RunHost(string[] settings, string processName = "Host", bool withEngine = true)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string[] files = { "Host.dll", "Host.runtimeconfig.json", "RenleRen.dll", "UnityEngine.dll", "kernel32.dll", "TordeNexRuntime64.dll", "D3DGear64.dll" };
        // D3DGear64.dll is last, so leaving out the engine drops only that file.
        foreach (string file in files.Take(withEngine ? files.Length : files.Length - 1))
            File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(dir, file));
        // The executable takes processName because the oriwotw test depends on the process's name.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "Host"), Path.Combine(dir, processName));
        File.WriteAllLines(Path.Combine(dir, "settings.ini"), settings);
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(dir, processName)) { RedirectStandardOutput = true };
        start.Environment["TORDENEX_SETTINGS"] = Path.Combine(dir, "settings.ini");
        using Process host = Process.Start(start);
        // Reading to the end before WaitForExit keeps a full output pipe from blocking the host.
        string output = host.StandardOutput.ReadToEnd();
        host.WaitForExit();
        // The directory is deleted before the exit-code assert so that a failing run still cleans
        // up.
        Directory.Delete(dir, true);
        Xunit.Assert.Equal(0, host.ExitCode);
        return output;
    }

    // The submissions that the runtime stand-in printed, each with its faces
    public static List<Face[]> Submissions(string output) =>
        output.Split("TordeNex: submit").Skip(1).Where(s => !s.StartsWith(" flush")).Select(s =>
            Regex.Matches(s, @"face \d+: (\d+)x(\d+) position \((.*?), (.*?), (.*?)\) euler \((.*?), (.*?), (.*?)\) renders (\d+)")
                .Select(m => m.Groups.Values.Skip(1).Select(g => float.Parse(g.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray())
                .Select(v => new Face((int)v[0], (int)v[1], v[2..5], v[5..8], (int)v[8])).ToArray()).ToList();
}
