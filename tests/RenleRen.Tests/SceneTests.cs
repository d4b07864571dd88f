using System.Diagnostics;
using System.Linq;
using System.Threading;
using RenleRen;
using UnityCaptureCommon;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

// What needs a scene of its own: through HookUnity.Init and the engine stand-in's frame loop
public class SceneTests
{
    /// <summary>
    /// Capture cameras are the ones given a target texture, which separates them from the scene's
    /// own cameras.
    /// </summary>
    static Camera[] CaptureCameras() => ((Camera[])Object.FindObjectsOfType(typeof(Camera))).Where(c => c.targetTexture).ToArray();

    [Fact]
    public void AttachFindsTheMainCameraAsTheCodeOrdersItAndClonesEveryEnabledCamera()
    {
        Game.NewScene();
        // No camera is tagged MainCamera here. The camera tagged Player at x=2 must still win over
        // the untagged one at x=1 that comes before it.
        Game.Camera("Untagged", 1f);
        Game.Camera("Player", 2f);
        // A disabled camera is neither picked nor cloned.
        Game.Camera("Untagged", 3f).GetComponent<Camera>().enabled = false;
        Game.Inject(1);

        Assert.Equal(2f, Game.Read(Game.Preview()).Position[0]);
        // Each of the two enabled cameras gets seven capture cameras: six 2160-wide faces and one
        // 1280-wide preview.
        Assert.Equal(7 * 2, CaptureCameras().Length);
        Assert.Equal(new[] { 2160, 2160, 2160, 2160, 2160, 2160, 1280 }, Game.Textures().Select(t => t.width));

        Game.NewScene();
        Game.Camera("Untagged", 1f);
        Game.Camera("Untagged", 2f);
        Game.Inject(1);

        // With two untagged cameras, the first one (x=1) is picked.
        Assert.Equal(1f, Game.Read(Game.Preview()).Position[0]);
    }

    [Fact]
    public void WithNoCameraAttachBailsAndCapturesNothing()
    {
        Game.NewScene();
        new GameObject { name = "Terrain" };
        Game.Inject(1);
        Game.PressCaptureKey();
        Game.Frames(2);

        // With no camera in the scene, attaching gives up, so not even a key press creates a
        // texture.
        Assert.Empty(Game.Textures());
    }

    [Fact]
    public void ThePreviewIsRenderedEachFrameOnlyWhenItIsOn()
    {
        Game.NewScene();
        Game.Camera("MainCamera", 0f);
        Game.Inject(3);
        // The preview is rendered once per frame, so three frames give a render count of 3.
        Assert.Equal(3, Game.Read(Game.Preview()).Renders);

        Game.NewScene("enablePreview=0");
        Game.Camera("MainCamera", 0f);
        Game.Inject(3);
        // With enablePreview=0 the preview texture still exists but is never rendered.
        Assert.Equal(0, Game.Read(Game.Preview()).Renders);
    }

    [Fact]
    public void ExposureLimitMinBecomesLimitMaxOnEnabledVolumesOnly()
    {
        Game.NewScene();
        Game.Camera("MainCamera", 0f);
        Exposure[] exposures = { new Exposure(), new Exposure() };
        foreach (Exposure exposure in exposures)
        {
            Volume volume = new GameObject().AddComponent<Volume>();
            volume.profile = new VolumeProfile();
            volume.profile.components.Add(exposure);
            // Only the first volume is enabled.
            volume.enabled = exposure == exposures[0];
        }
        Game.Inject(1);

        // The enabled volume's limitMin is expected to be raised to 14, while the disabled
        // volume's stays at -1.
        Assert.Equal(14f, exposures[0].limitMin.value);
        Assert.Equal(-1f, exposures[1].limitMin.value);
    }

    [Fact]
    public void WithoutHeadTrackingTheCaptureCameraMovesWithAHeldKey()
    {
        Game.NewScene("camerapos=0", "cameramovespeed=2");
        Game.Camera("MainCamera", 0f);
        Game.Inject(1);
        Engine.HeldKeys.Add(KeyCode.K);
        // The camera starts at the origin with no rotation, so K moves it along +z at
        // cameramovespeed 2 per frame. The frame run by Inject comes before the key is held, so
        // two frames with the key held give z=4.
        Game.Frames(2);

        Assert.Equal(new[] { 0f, 0f, 4f }, Game.Read(Game.Preview()).Position);
    }

    class ThermalVision : MonoBehaviour { }
    class Sharpen : MonoBehaviour { }

    [Fact]
    public void WellKnownGamesGetTheirOwnRules()
    {
        Game.NewScene();
        GameObject camera = Game.Camera("MainCamera", 0f);
        camera.AddComponent<ThermalVision>();
        camera.AddComponent<Sharpen>();
        Game.Inject(1);

        // The game rules are read per frame, so the value set here applies from the next frame on.
        CaptureVars.wellKnownGame = WELLKNOWN_GAME.Subnautica;
        Game.Frames(1);
        Assert.Equal(90.01f, CaptureCameras().Single(c => c.targetTexture.width == 1280).fieldOfView);
        Assert.Equal(RenderTextureFormat.ARGBHalf, UnityCapture.GetRenderTextureFormat());

        CaptureVars.wellKnownGame = WELLKNOWN_GAME.VaM;
        Game.Frames(1);
        // One frame from Inject plus one from each of the two settings above makes three frames,
        // so the preview is still rendered once per frame under this rule.
        Assert.Equal(3, Game.Read(Game.Preview()).Renders);
        Assert.True(CaptureVars.CheckIfUseOnGUILoop());

        CaptureVars.wellKnownGame = WELLKNOWN_GAME.EscapeFromTarkov;
        CameraCopy copy = CameraCopy.CreateInstance(camera.GetComponent<Camera>(), Game.Preview());
        // Under this rule the copy takes the camera's Sharpen component but not its ThermalVision.
        Assert.Equal(new[] { "CameraCopy", "Sharpen" }, copy.gameObject.GetComponents<MonoBehaviour>().Select(m => m.GetType().Name));

        // The default value gives a field of view of 90, a BGRA32 texture format, and no OnGUI
        // loop.
        CaptureVars.wellKnownGame = WELLKNOWN_GAME.Defalut;
        Assert.Equal(90f, UnityCapture.GetCameraFOV());
        Assert.Equal(RenderTextureFormat.BGRA32, UnityCapture.GetRenderTextureFormat());
        Assert.False(CaptureVars.CheckIfUseOnGUILoop());
    }

    [Fact]
    public void DestroyedCaptureIsInjectedAgainAfterThreeSeconds()
    {
        Game.NewScene();
        Game.Camera("MainCamera", 0f);
        Game.Inject(1);
        Stopwatch clock = Stopwatch.StartNew();
        // Destroying the component's whole GameObject must lead to a new injection.
        Object.Destroy(((UnityCapture)Object.FindObjectsOfType(typeof(UnityCapture)).Single()).gameObject);

        // Each pass sleeps and then runs a frame, so that work posted to the main thread can run.
        while (Object.FindObjectsOfType(typeof(UnityCapture)).Length == 0 && clock.ElapsedMilliseconds < 6000) { Thread.Sleep(50); Game.Frames(1); }
        Assert.Single(Object.FindObjectsOfType(typeof(UnityCapture)));
        // The new component must appear no earlier than about three seconds after the destroy, and
        // within six.
        Assert.InRange(clock.ElapsedMilliseconds, 2900, 6000);
    }
}
