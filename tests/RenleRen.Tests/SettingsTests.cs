/*
 * Checks, one rule at a time, the CaptureVars static methods that turn runtime settings into
 * capture layout. These rules cover the capture mode a runtime number maps to and how many faces
 * that mode renders. They also cover when the composite width doubles, and the face widths for
 * each quality level, with their front, left/right and top/bottom shares.
 */
using UnityCaptureCommon;
using Xunit;
using static UnityCaptureCommon.SPATIAL_VIDEO_CAPTURE_MODE;

// The settings rules that capture rests on, through CaptureVars' own static methods
public class SettingsTests
{
    /// <summary>
    /// Mono modes render 7 faces, 360 and 180 stereo render 13, and plain stereo renders 3. 4 is
    /// not listed, and 42 falls back to 360.
    /// </summary>
    [Theory]
    [InlineData(0, SPATIAL_360_VIDEO_CAPTURE, 7)]
    [InlineData(1, SPATIAL_270_VIDEO_CAPTURE, 7)]
    [InlineData(2, SPATIAL_180_VIDEO_CAPTURE, 7)]
    [InlineData(3, SPATIAL_360_STEREO_VIDEO_CAPTURE, 13)]
    [InlineData(5, SPATIAL_180_STEREO_VIDEO_CAPTURE, 13)]
    [InlineData(6, SPATIAL_STEREO_VIDEO_CAPTURE, 3)]
    [InlineData(7, SPATIAL_NORMAL_VDIEO, 7)]
    [InlineData(42, SPATIAL_360_VIDEO_CAPTURE, 7)]
    public void CaptureModeFromTheRuntimeAndItsFaceCount(int fromRuntime, SPATIAL_VIDEO_CAPTURE_MODE mode, int faces)
    {
        Assert.Equal(mode, CaptureVars.ConvertIntToCaptureMode(fromRuntime));
        Assert.Equal(faces, CaptureVars.CalcNumOfCaptureFaces(mode));
    }

    [Fact]
    public void CompositeWidthIsDoubledExceptFor180()
    {
        Assert.Equal(2160, CaptureVars.CalcCompositeFrameWidth(SPATIAL_180_VIDEO_CAPTURE, 2160));
        Assert.Equal(4320, CaptureVars.CalcCompositeFrameWidth(SPATIAL_360_VIDEO_CAPTURE, 2160));
        Assert.Equal(4320, CaptureVars.CalcCompositeFrameWidth(SPATIAL_180_STEREO_VIDEO_CAPTURE, 2160));
    }

    /// <summary>
    /// From a width of 2400, quality 1 gives a front of 2160 (0.9) with halved sides, and quality 2
    /// gives 1920 (0.8) with thirds. Quality 3 gives 1680 (0.7), 800 sides and 600 top/bottom. The
    /// unknown quality 9 behaves like 0.
    /// </summary>
    [Theory]
    [InlineData(0, 2400, 2400, 2400)]
    [InlineData(1, 2160, 1200, 1200)]
    [InlineData(2, 1920, 800, 800)]
    [InlineData(3, 1680, 800, 600)]
    [InlineData(9, 2400, 2400, 2400)]
    public void FaceWidthsByQuality(int quality, int front, int leftRight, int topBottom)
    {
        Assert.Equal(front, CaptureVars.CalcSpatialFrameWidth(quality, 2400));
        Assert.Equal(leftRight, CaptureVars.CalcSpatialFrameWidthLeftRight(quality, 2400));
        Assert.Equal(topBottom, CaptureVars.CalcSpatialFrameWidthTopBottom(quality, 2400));
    }
}
