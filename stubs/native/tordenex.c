/* Stand-in for TordeNexRuntime64.dll, the TordeNex capture app's side of the plug-in. It hands out the
 * capture settings from the key=value file named by TORDENEX_SETTINGS (defaults without it), reports the
 * capture hotkey that the host presses (PressCaptureKey), prints each submitted face's size and the pose
 * that Camera.Render left in it, keeps the preview texture, and prints the notifications and log lines. */
#include "standin.h"
#include <stdlib.h>
#include <string.h>

#define SETTINGS 19
static const char *keys[SETTINGS] = {
    "captureMode", "captureQuality", "compositeFrameWidth", "spatialFrameWidth", "framerate", "micrecording",
    "cameradir", "camerapos", "cameramovespeed", "camerahoffset", "cameravoffset", "gamma", "enablePreview",
    "movieFileName", "enableStream", "streamUrl", "streamKey", "bitRate", "preferHevcCodec",
};
static const char types[SETTINGS + 1] = "iiiiiiiiffffisissii";
static const char defaults[SETTINGS][260] = {
    "0", "0", "2160", "2160", "25", "0", "0", "0", "10", "0", "0", "1", "1", "capture.mp4", "0", "", "", "20000", "0",
};
static uint16_t strings[SETTINGS][260];
static texture_t *preview;
static int presses;

static void widen(const char *text, uint16_t *out, size_t size)
{
    size_t i = 0;
    for (; text[i] && i + 1 < size; i++) out[i] = (unsigned char)text[i];
    out[i] = 0;
}

/* ordinal 7: the nineteen values, in the order of keys[], read anew at each call */
static int32_t GetCaptureSettings(int32_t *captureMode, int32_t *captureQuality, int32_t *compositeFrameWidth,
    int32_t *spatialFrameWidth, int32_t *framerate, int32_t *micrecording, int32_t *cameradir, int32_t *camerapos,
    float *cameramovespeed, float *camerahoffset, float *cameravoffset, float *gamma, int32_t *enablePreview,
    uint16_t **movieFileName, int32_t *enableStream, uint16_t **streamUrl, uint16_t **streamKey, int32_t *bitRate,
    int32_t *preferHevcCodec)
{
    void *out[SETTINGS] = { captureMode, captureQuality, compositeFrameWidth, spatialFrameWidth, framerate,
        micrecording, cameradir, camerapos, cameramovespeed, camerahoffset, cameravoffset, gamma, enablePreview,
        movieFileName, enableStream, streamUrl, streamKey, bitRate, preferHevcCodec };
    char values[SETTINGS][260], line[600];
    memcpy(values, defaults, sizeof values);
    const char *path = getenv("TORDENEX_SETTINGS");
    FILE *file = path ? fopen(path, "r") : NULL;
    while (file && fgets(line, sizeof line, file)) {
        line[strcspn(line, "\r\n")] = 0;
        char *value = strchr(line, '=');
        if (!value) continue;
        *value++ = 0;
        for (int i = 0; i < SETTINGS; i++)
            if (!strcmp(line, keys[i])) snprintf(values[i], sizeof values[i], "%s", value);
    }
    if (file) fclose(file);
    for (int i = 0; i < SETTINGS; i++) {
        if (types[i] == 'i') *(int32_t *)out[i] = atoi(values[i]);
        else if (types[i] == 'f') *(float *)out[i] = (float)atof(values[i]);
        else {
            widen(values[i], strings[i], sizeof strings[i] / sizeof strings[i][0]);
            *(uint16_t **)out[i] = strings[i];
        }
    }
    return 1;
}

/* ordinal 4: the faces of one capture frame; no handle is a flush */
static void SubmitCaptureData(intptr_t handle, texture_t **textures, int32_t count)
{
    if (!handle) printf("TordeNex: submit flush\n");
    else printf("TordeNex: submit %d faces of capture %ld\n", count, (long)handle);
    for (int i = 0; handle && i < count; i++) {
        texture_t *t = textures[i];
        printf("  face %d: %dx%d position (%.3f, %.3f, %.3f) euler (%.1f, %.1f, %.1f) renders %d\n", i, t->width,
               t->height, t->position[0], t->position[1], t->position[2], t->euler[0], t->euler[1], t->euler[2], t->renders);
    }
    fflush(stdout);
}

/* ordinal 5: the submitted faces are taken at once */
static int32_t CheckIfSubmitCaptureDataComplete(intptr_t handle) { return 1; }

/* ordinal 6 */
static void SetTextureRenderTargetPreview(texture_t *texture)
{
    preview = texture;
    printf("TordeNex: preview texture %dx%d\n", preview->width, preview->height);
    fflush(stdout);
}

/* ordinal 8 */
static void NotifyCompatibleGameDetected(void)
{
    printf("TordeNex: compatible game detected\n");
    fflush(stdout);
}

/* the host presses the capture hotkey; ordinal 9 reports each press once */
void PressCaptureKey(void) { presses++; }

static int32_t IsMovieCaptureKeyPressed(void)
{
    if (!presses) return 0;
    presses--;
    return 1;
}

/* ordinal 10: 1 started, 0 stopped */
static void NotifyGameCaptureStartStop(int32_t started)
{
    printf("TordeNex: capture %s\n", started ? "started" : "stopped");
    fflush(stdout);
}

/* ordinal 11 */
static void UnityLog(const uint16_t *message)
{
    char text[2048];
    printf("TordeNex log: %s\n", narrow(message, text, sizeof text));
    fflush(stdout);
}

ORDINALS(12) = {
    [4] = (void *)SubmitCaptureData, [5] = (void *)CheckIfSubmitCaptureDataComplete,
    [6] = (void *)SetTextureRenderTargetPreview, [7] = (void *)GetCaptureSettings,
    [8] = (void *)NotifyCompatibleGameDetected, [9] = (void *)IsMovieCaptureKeyPressed,
    [10] = (void *)NotifyGameCaptureStartStop, [11] = (void *)UnityLog,
};
