/*
 * Stand-in for user32.dll's SystemParametersInfo under Mono (loaded as libuser32.so through
 * LD_LIBRARY_PATH). There is no Windows desktop here: SPI_SETDESKWALLPAPER records the wallpaper
 * file it is given in $TMPDIR/desktop-wallpaper (or /tmp), where a run can read it, and succeeds.
 */
#include <stdio.h>
#include <stdlib.h>

#define SPI_SETDESKWALLPAPER 20

int SystemParametersInfo(int uAction, int uParam, const char *lpvParam, int fuWinIni)
{
    char path[4096];
    const char *tmp = getenv("TMPDIR");
    FILE *f;
    if (uAction != SPI_SETDESKWALLPAPER || lpvParam == NULL)
        return 0;
    snprintf(path, sizeof path, "%s/desktop-wallpaper", tmp && *tmp ? tmp : "/tmp");
    if ((f = fopen(path, "w")) == NULL)
        return 0;
    fputs(lpvParam, f);
    fclose(f);
    return 1;
}
