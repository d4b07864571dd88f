/* Shared by the native stand-ins for D3DGear64.dll and TordeNexRuntime64.dll (see README.md):
 * the texture buffer that the Unity engine stand-in's Camera.Render writes, the export table that
 * the kernel32 stand-in's GetProcAddress reads, and UTF-16 strings as the plug-in's delegates pass them. */
#include <stdint.h>
#include <stdio.h>

typedef struct {
    int32_t width, height;
    float position[3];
    float euler[3];
    int32_t renders;
} texture_t;

/* Windows finds these by ordinal: the kernel32 stand-in reads ordinals[n] */
#define ORDINALS(n) const int ordinal_count = n; void *const ordinals[n]

/* UTF-16 to 8-bit for printing (ASCII only, '?' for the rest); NULL prints as (null) */
static inline const char *narrow(const uint16_t *text, char *out, size_t size)
{
    size_t i = 0;
    if (!text) return "(null)";
    for (; text[i] && i + 1 < size; i++) out[i] = text[i] < 0x80 ? (char)text[i] : '?';
    out[i] = 0;
    return out;
}
