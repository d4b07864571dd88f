/* Stand-in for D3DGear64.dll, the D3DGear capture engine: it encodes nothing. It checks and keeps the
 * spatial capture that it is asked to start, says when the next frame is due, and stops it, printing
 * what it was given. Ordinals as the plug-in binds them: 5 start, 6 is time ready, 8, 9, 10 stop. */
#include "standin.h"

static intptr_t running, lastHandle;
static int framesDue;

static int32_t StartSpatialCaptureW(int32_t mode, texture_t *texture, int32_t compositeWidth, int32_t faceWidth,
    int32_t framerate, int32_t spatial, int32_t microphone, float gamma, const uint16_t *file, const uint16_t *url,
    const uint16_t *key, int32_t bitRate, int32_t options, intptr_t *handle)
{
    char f[1024], u[1024], k[1024];
    printf("D3DGear: start mode %d, composite width %d, face width %d, frame rate %d, microphone %d, gamma %.2f, "
           "file %s, stream %s, key %s, bit rate %d, options %d\n", mode, compositeWidth, faceWidth, framerate,
           microphone, gamma, narrow(file, f, sizeof f), narrow(url, u, sizeof u), narrow(key, k, sizeof k), bitRate, options);
    *handle = 0;
    if (((!file || !file[0]) && (!url || !url[0])) || compositeWidth <= 0 || faceWidth == 0 || framerate <= 0) {
        printf("D3DGear: start refused: %s\n", compositeWidth <= 0 || faceWidth == 0 || framerate <= 0
               ? "a width or the frame rate is not positive" : "no movie file and no stream to write to");
        fflush(stdout);
        return 1;
    }
    running = *handle = ++lastHandle;
    framesDue = 0;
    printf("D3DGear: capture %ld started\n", (long)running);
    fflush(stdout);
    return 0;
}

static int32_t IsTimeReadyToSpatialCapture(intptr_t handle)
{
    if (!handle || handle != running) return 1;
    framesDue++;
    return 0;
}

static int32_t StopSpatialCapture(intptr_t handle)
{
    if (!handle || handle != running) {
        printf("D3DGear: stop: capture %ld is not running\n", (long)handle);
    } else {
        printf("D3DGear: capture %ld stopped after %d frames\n", (long)handle, framesDue);
        running = 0;
    }
    fflush(stdout);
    return 0;
}

/* bound by the plug-in, never called */
static int32_t SubmitSpatialCaptureFaces(intptr_t handle) { return 0; }
static int32_t SaveSpatialCaptureFaces(intptr_t handle) { return 0; }

ORDINALS(11) = {
    [5] = (void *)StartSpatialCaptureW, [6] = (void *)IsTimeReadyToSpatialCapture,
    [8] = (void *)SubmitSpatialCaptureFaces, [9] = (void *)SaveSpatialCaptureFaces, [10] = (void *)StopSpatialCapture,
};
