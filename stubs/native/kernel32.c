/* Stand-in for Windows' kernel32.dll, as the RenleRen plug-in calls it: LoadLibrary loads a library
 * that sits beside this one, GetProcAddress finds an export by ordinal, OutputDebugString prints. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info self;
    char path[4096];
    if (!dladdr((void *)LoadLibrary, &self)) return NULL;
    const char *slash = strrchr(self.dli_fname, '/');
    snprintf(path, sizeof path, "%.*s%s", slash ? (int)(slash - self.dli_fname + 1) : 0, self.dli_fname, name);
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *module, int ordinal)
{
    if (!module) return NULL;
    const int *count = dlsym(module, "ordinal_count");
    void *const *exports = dlsym(module, "ordinals");
    return count && exports && ordinal >= 0 && ordinal < *count ? exports[ordinal] : NULL;
}

void OutputDebugString(const char *text)
{
    printf("%s\n", text);
    fflush(stdout);
}
