/*
 * Stand-in for the two calls of Windows' kernel32 that DiScoDriverInformation makes, for Mono on
 * Linux: LoadLibrary over dlopen and GetProcAddress over dlsym. Built as libkernel32.so beside
 * Reporter.exe, where Mono finds DllImport("kernel32").
 */
#include <dlfcn.h>
#include <iconv.h>
#include <stdint.h>

/* The name arrives as UTF-16 (CharSet.Unicode); a backslash is read as '/'. */
void *LoadLibrary(const uint16_t *name)
{
    char path[4096];
    char *in = (char *) name, *out = path;
    size_t inLeft = 0, outLeft = sizeof(path) - 1;
    while (name[inLeft / 2] != 0)
        inLeft += 2;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    *out = 0;
    for (char *p = path; *p != 0; p++)
        if (*p == '\\')
            *p = '/';
    return dlopen(path, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}
