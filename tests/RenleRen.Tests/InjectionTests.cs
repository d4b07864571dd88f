/*
 * Checks two things. HookUnity.Init fills every delegate field of ExternalDLLs and adds the
 * capture component only once, even when called twice. A host without the capture engine library
 * gets Init's message but never reaches the component's Start.
 */
using System;
using System.Linq;
using System.Reflection;
using RenleRen;
using UnityCaptureCommon;
using Xunit;

public class InjectionTests
{
    [Fact]
    public void InitBindsEveryEntryPointAndAddsOneComponentOnce()
    {
        Game.NewScene();
        Game.Camera("MainCamera", 0f);
        HookUnity.Init();
        HookUnity.Init();

        FieldInfo[] entryPoints = typeof(ExternalDLLs).GetFields().Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)).ToArray();
        Assert.Equal(13, entryPoints.Length);
        Assert.All(entryPoints, f => Assert.NotNull(f.GetValue(null)));
        Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(UnityCapture)));
    }

    [Fact]
    public void WithoutTheCaptureEngineInitAddsNoComponent()
    {
        // withEngine false leaves out the last file in Game.RunHost's list, the capture engine
        // library.
        string output = Game.RunHost(new string[0], withEngine: false);

        Assert.Contains("HookUnity::Init was called", output);
        Assert.DoesNotContain("Start is called", output);
    }
}
