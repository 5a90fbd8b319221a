/* Stand-in for the few Win32 functions the installer reaches that Mono does not have:
 * CommandLineToArgvW (shell32) and LocalFree (kernel32), which BootstrapperCore's
 * Command.GetCommandLineArgs calls, and AllocConsole / FreeConsole (kernel32), which
 * CustomBootstrapperApplication calls on its console paths. Mono's dllmap entries in
 * BootstrapperCore.dll.config and WindowsSyranexInstaller.dll.config send those DLL names here.
 * Built by stubs/Burn/Burn.csproj:  cc -shared -fPIC -o out/libwin32stub.so stubs/win32/win32.c
 */
#include <stdint.h>
#include <stdlib.h>

typedef uint16_t WCHAR; /* UTF-16, as Mono marshals an LPWStr */

/* Splits a Windows command line the way CommandLineToArgvW does: blanks separate arguments,
 * quotes group, 2n backslashes before a quote give n backslashes and the quote groups, 2n+1 give
 * n backslashes and a literal quote, other backslashes are literal, "" inside quotes is a literal
 * quote. The first argument (the program) ends at the next quote or blank. The pointers and the
 * strings lie in one block, which LocalFree releases. */
WCHAR **CommandLineToArgvW(const WCHAR *cmd, int *numArgs)
{
    size_t len = 0;
    while (cmd[len])
        len++;
    /* at most len/2 + 1 arguments; each string is no longer than the line, plus its terminator */
    size_t maxArgs = len / 2 + 1;
    WCHAR **argv = malloc(maxArgs * sizeof(WCHAR *) + (len + maxArgs) * sizeof(WCHAR));
    if (!argv)
        return NULL;
    WCHAR *out = (WCHAR *)(argv + maxArgs);
    const WCHAR *p = cmd;
    int argc = 0;

    argv[argc++] = out;
    if (*p == '"') {
        for (p++; *p && *p != '"'; p++)
            *out++ = *p;
        if (*p)
            p++;
    } else {
        for (; *p && *p != ' ' && *p != '\t'; p++)
            *out++ = *p;
    }
    *out++ = 0;

    for (;;) {
        while (*p == ' ' || *p == '\t')
            p++;
        if (!*p)
            break;
        argv[argc++] = out;
        int quoted = 0;
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            if (*p == '\\') {
                int n = 0;
                while (*p == '\\') {
                    n++;
                    p++;
                }
                if (*p == '"') {
                    for (int i = 0; i < n / 2; i++)
                        *out++ = '\\';
                    if (n % 2) {
                        *out++ = '"';
                        p++;
                    }
                } else {
                    for (int i = 0; i < n; i++)
                        *out++ = '\\';
                }
            } else if (*p == '"') {
                p++;
                if (quoted && *p == '"') {
                    *out++ = '"';
                    p++;
                }
                quoted = !quoted;
            } else {
                *out++ = *p++;
            }
        }
        *out++ = 0;
    }
    *numArgs = argc;
    return argv;
}

void *LocalFree(void *mem)
{
    free(mem);
    return NULL;
}

/* The bundle is a windowed program without a console, so Windows grants one: both succeed. */
int AllocConsole(void)
{
    return 1;
}

int FreeConsole(void)
{
    return 1;
}
