using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Capture through the host example, as the README runs it: its scene's camera stands at (1, 2, 3)
// with Euler angles (10, 30, 5); the hotkey is pressed, three frames are captured, and it is pressed again
public class CaptureTests
{
    [Fact]
    public void TheHotkeyStartsWithTheValuesFromTheSettingsAndStops()
    {
        // The expected start line below must appear word for word, including values derived from
        // these settings. For example, captureMode=2 must show up as start mode 3, and the face
        // width must come out as -900.
        string output = Game.RunHost(new[] { "captureMode=2", "captureQuality=1", "compositeFrameWidth=1920", "spatialFrameWidth=1000",
            "framerate=30", "micrecording=1", "gamma=0.5", "enableStream=1", "streamUrl=rtmp://localhost/live", "streamKey=abc", "bitRate=8000", "preferHevcCodec=1" });

        Assert.Contains("D3DGear: start mode 3, composite width 1920, face width -900, frame rate 30, microphone 1, gamma 0.50, " +
            "file capture.mp4, stream rtmp://localhost/live, key abc, bit rate 8000, options 1", output);
        // The host runs three frames between its two key presses, so there are three submissions,
        // not counting flush submissions.
        Assert.Equal(3, Game.Submissions(output).Count);
        // Order matters here: the flush submission comes first, then the engine's stop line with
        // the frame count of 3, then the runtime's stop line.
        Assert.Matches("TordeNex: submit flush\nD3DGear: capture 1 stopped after 3 frames\nTordeNex: capture stopped", output);
    }

    [Fact]
    public void ARefusedStartLeavesTheCaptureOff()
    {
        // Empty movieFileName with streaming off gives the engine no output to write to, so each
        // start is refused.
        string output = Game.RunHost(new[] { "movieFileName=", "enableStream=0" });

        // Both of the host's presses produce a refused start. After a refusal the capture stays
        // off, so the second press tries to start again instead of stopping.
        Assert.Equal(2, Regex.Matches(output, "D3DGear: start refused").Count);
        Assert.Empty(Game.Submissions(output));
        // For each press, "capture started" must be followed directly by the start attempt, its
        // refusal, and "capture stopped".
        Assert.Equal(2, Regex.Matches(output, "TordeNex: capture started\nD3DGear: start .*\nD3DGear: start refused.*\nTordeNex: capture stopped").Count);
        Assert.DoesNotContain("D3DGear: capture", output);
    }

    [Fact]
    public void FacesAreRenderedAtTheSixOrientationsTurnedByTheCamera()
    {
        // Index 2 is the third captured frame with default settings, by which point every face has
        // been rendered three times.
        Game.Face[] faces = Game.Submissions(Game.RunHost(new string[0]))[2];

        // The camera's yaw is 30, so the faces sit at 30+90=120, 30-90+360=300, 30 for the up,
        // down and front faces, and 30+180=210. The roll of 5 is left out of every face.
        Assert.Equal(new[] { 120f, 300f, 30f, 30f, 30f, 210f }, faces.Select(f => f.Euler[1]));
        // 270 is the pitch of -90 taken into the range 0 to 360, so faces 2 and 3 look up and
        // down.
        Assert.Equal(new[] { 0f, 0f, 270f, 90f, 0f, 0f }, faces.Select(f => f.Euler[0]));
        Assert.All(faces, f => Assert.Equal(new[] { 1f, 2f, 3f, 3 }, f.Position.Append(f.Renders)));

        faces = Game.Submissions(Game.RunHost(new[] { "captureMode=2" }))[2];
        // With captureMode=2 the last face still exists but is never rendered, so its count stays
        // at 0 while the others reach 3.
        Assert.Equal(new[] { 3, 3, 3, 3, 3, 0 }, faces.Select(f => f.Renders));

        faces = Game.Submissions(Game.RunHost(new[] { "captureMode=3" }))[2];
        // captureMode=3 gives two sets of six faces, one set per eye.
        Assert.Equal(12, faces.Length);
        // The two eyes differ by (-0.056, 0, 0.032), a horizontal step whose z to x ratio is about
        // -tan 30°, matching the camera's yaw.
        Assert.All(faces, (f, i) => Assert.Equal(i < 6 ? new[] { 0.972f, 2f, 3.016f } : new[] { 1.028f, 2f, 2.984f }, f.Position));
        Assert.Equal(faces.Take(6).Select(f => f.Euler), faces.Skip(6).Select(f => f.Euler));
    }

    [Fact]
    public void TheCameraPoseFollowsTheDirectionAndPositionModes()
    {
        // Element 4 of the third submission is the front face. The direction and position modes
        // change it as the asserts below show.
        Game.Face front = Game.Submissions(Game.RunHost(new[] { "cameradir=1", "camerapos=2", "camerahoffset=10", "cameravoffset=10" }))[2][4];

        // With cameradir=1 the front face keeps pitch 10 and yaw 30 but drops the camera's roll of
        // 5.
        Assert.Equal(new[] { 10f, 30f, 0f }, front.Euler);
        Assert.Equal(new[] { 0.508f, 1f, 2.147f }, front.Position);
    }

    [Fact]
    public void OriwotwIsCapturedWithoutFlip()
    {
        // When the host process takes this name, the reported face width must be the positive 2160
        // under default settings.
        Assert.Contains("face width 2160,", Game.RunHost(new string[0], "oriwotw"));
    }
}
