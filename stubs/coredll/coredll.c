/*
 * Stand-in for coredll.dll, the Windows CE device library that Win32.cs calls. It is not the
 * device: it gives the program only the calls that it makes, on Linux.
 *
 * Settings (environment):
 *   LANVENEX_PLATFORM   "SmartPhone" makes SystemParametersInfo report a Smartphone; anything
 *                       else, or nothing, reports "PocketPC".
 *   LANVENEX_CLIPBOARD  the file that holds the device's clipboard, shared by every program that
 *                       uses it: the UTF-16LE text of format 13 (CF_UNICODETEXT), no terminator.
 *                       Default: $HOME/.lanvenex-clipboard.
 *   TMPDIR              where the lock files of named mutexes lie (default /tmp).
 */
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183
#define CF_UNICODETEXT 13
#define LMEM_ZEROINIT 0x40
#define SPI_GETPLATFORMTYPE 257

/* A named mutex is a lock on a file named after it, held until this process ends. */
void *CreateMutexW(void *attributes, int initialOwner, const char *name)
{
    char path[4096];
    const char *dir = getenv("TMPDIR");
    int fd;
    (void)attributes;
    (void)initialOwner;
    snprintf(path, sizeof path, "%s/%s.mutex", dir && *dir ? dir : "/tmp", name ? name : "");
    fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0)
        return NULL;
    if (flock(fd, LOCK_EX | LOCK_NB) != 0) {
        close(fd);
        errno = ERROR_ALREADY_EXISTS;
        return (void *)(intptr_t)1;
    }
    errno = 0;
    return (void *)(intptr_t)(fd + 1);
}

int SystemParametersInfo(int action, int size, char *buffer, int winIni)
{
    const char *platform = getenv("LANVENEX_PLATFORM");
    (void)winIni;
    if (action != SPI_GETPLATFORMTYPE || buffer == NULL || size < 1)
        return 0;
    snprintf(buffer, (size_t)size, "%s",
             platform && strcmp(platform, "SmartPhone") == 0 ? "SmartPhone" : "PocketPC");
    return 1;
}

/* The device's browser and help viewer are not here: the request is reported. */
int CreateProcess(const char *image, const char *cmdLine, void *pa, void *ta, int inherit,
                  int flags, void *env, void *dir, void *si, void *pi)
{
    (void)pa; (void)ta; (void)inherit; (void)flags; (void)env; (void)dir; (void)si; (void)pi;
    fprintf(stderr, "coredll: CreateProcess %s %s\n", image ? image : "", cmdLine ? cmdLine : "");
    return 1;
}

/* There is no keypad or native window here. */
void *GetFocus(void) { return NULL; }
void *GetCapture(void) { return NULL; }
void *GetWindow(void *hWnd, int cmd) { (void)hWnd; (void)cmd; return NULL; }
unsigned SendMessage(void *hWnd, unsigned msg, unsigned wParam, unsigned lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

static const char *clipboardPath(void)
{
    static char path[4096];
    const char *set = getenv("LANVENEX_CLIPBOARD");
    const char *home = getenv("HOME");
    if (set && *set)
        return set;
    snprintf(path, sizeof path, "%s/.lanvenex-clipboard", home ? home : "/tmp");
    return path;
}

void *LocalAlloc(int flags, int bytes)
{
    if (bytes < 0)
        return NULL;
    return (flags & LMEM_ZEROINIT) ? calloc(1, (size_t)bytes + 1) : malloc((size_t)bytes + 1);
}

/* No process is started here, so there is no handle to release. */
int CloseHandle(void *handle) { (void)handle; return 1; }

int OpenClipboard(void *owner) { (void)owner; return 1; }
int CloseClipboard(void) { return 1; }

int EmptyClipboard(void)
{
    FILE *f = fopen(clipboardPath(), "wb");
    if (!f)
        return 0;
    fclose(f);
    return 1;
}

static long clipboardSize(void)
{
    long size;
    FILE *f = fopen(clipboardPath(), "rb");
    if (!f)
        return 0;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fclose(f);
    return size;
}

int IsClipboardFormatAvailable(unsigned format)
{
    return format == CF_UNICODETEXT && clipboardSize() >= 2;
}

void *GetClipboardData(unsigned format)
{
    long size = clipboardSize();
    char *text;
    FILE *f;
    if (format != CF_UNICODETEXT || size < 2 || !(f = fopen(clipboardPath(), "rb")))
        return NULL;
    text = LocalAlloc(LMEM_ZEROINIT, (int)size + 2);
    if (text && fread(text, 1, (size_t)size, f) != (size_t)size) {
        free(text);
        text = NULL;
    }
    fclose(f);
    return text;
}

void *SetClipboardData(unsigned format, void *mem)
{
    const uint16_t *text = mem;
    size_t length = 0;
    FILE *f;
    if (format != CF_UNICODETEXT || text == NULL || !(f = fopen(clipboardPath(), "wb")))
        return NULL;
    while (text[length] != 0)
        length++;
    fwrite(text, 2, length, f);
    fclose(f);
    return mem;
}

int TerminateProcess(intptr_t processId, intptr_t exitCode)
{
    if (processId == (intptr_t)getpid()) {
        fflush(NULL);
        _exit((int)exitCode);
    }
    return kill((pid_t)processId, SIGKILL) == 0;
}
