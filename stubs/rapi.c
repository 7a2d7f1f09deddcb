/*
 * Stand-in for ActiveSync's rapi.dll and the handheld behind it, which these machines lack.
 * It is not the device: it keeps the device in the folder that RAPI_DEVICE names, and
 * implements only the calls that src/RAPI.cs makes.
 *   - The device is connected while that folder exists.
 *   - A device path such as \CAB\Default\a.cab is the file CAB/Default/a.cab in that folder.
 *   - The device's registry is registry.txt there, a value a line as Key\Name=Value.
 *   - CeCreateProcess starts nothing: it appends "app args" as a line to processes.log there.
 * Build: gcc -shared -fPIC -o stubs/librapi.so stubs/rapi.c
 */
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef intptr_t HANDLE;

#define S_OK 0
#define E_FAIL 0x80004005
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define REG_SZ 1
#define INVALID_HANDLE_VALUE ((HANDLE)-1)
#define MAX_KEYS 64

typedef struct
{
    HANDLE hProcess;
    HANDLE hThread;
    uint32_t dwProcessId;
    uint32_t dwThreadId;
} PROCESS_INFORMATION;

/* Open registry keys: a key's handle is its index here plus one. */
static char *keys[MAX_KEYS];

/* Converts between UTF-16 and UTF-8; returns the bytes written to out. */
static size_t convert(const char *to, const char *from, const char *in, size_t inLen, char *out, size_t outLen)
{
    iconv_t cd = iconv_open(to, from);
    char *inp = (char *)in, *outp = out;
    size_t left = outLen;
    iconv(cd, &inp, &inLen, &outp, &left);
    iconv_close(cd);
    return outLen - left;
}

static void utf8(const WCHAR *s, char *out, size_t outLen)
{
    size_t n = 0;
    while (s[n])
        n++;
    out[convert("UTF-8", "UTF-16LE", (const char *)s, n * 2, out, outLen - 1)] = 0;
}

/* The file in the device folder for a device path or a file name of the folder's own. */
static void hostPath(const char *devicePath, char *out, size_t outLen)
{
    const char *dir = getenv("RAPI_DEVICE");
    snprintf(out, outLen, "%s/%s", dir ? dir : "", devicePath + (devicePath[0] == '\\'));
    for (char *p = out + strlen(dir ? dir : ""); *p; p++)
        if (*p == '\\')
            *p = '/';
}

static void deviceFile(const WCHAR *path, char *out, size_t outLen)
{
    char device[1024];
    utf8(path, device, sizeof device);
    hostPath(device, out, outLen);
}

int CeRapiInit(void)
{
    struct stat st;
    const char *dir = getenv("RAPI_DEVICE");
    return dir && stat(dir, &st) == 0 && S_ISDIR(st.st_mode) ? S_OK : (int)E_FAIL;
}

int CeRapiUninit(void)
{
    return S_OK;
}

/* Every key is read from the one registry.txt, whatever its root. A key is there when a value
 * of it is. */
static int findValue(const char *key, const char *name, char *value, size_t valueLen)
{
    char file[1024], line[2048];
    size_t keyLen = strlen(key);
    int found = 0;
    hostPath("registry.txt", file, sizeof file);
    FILE *f = fopen(file, "r");
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f))
    {
        line[strcspn(line, "\r\n")] = 0;
        char *eq = strchr(line, '=');
        if (!eq || strncasecmp(line, key, keyLen) != 0 || line[keyLen] != '\\')
            continue;
        *eq = 0;
        if (name == NULL)
            found = 1;
        else if (strchr(line + keyLen + 1, '\\') == NULL && strcasecmp(line + keyLen + 1, name) == 0)
        {
            snprintf(value, valueLen, "%s", eq + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

int CeRegOpenKeyEx(HANDLE hKey, const WCHAR *subKey, uint32_t options, uint32_t sam, HANDLE *result)
{
    char key[1024];
    utf8(subKey, key, sizeof key);
    *result = 0;
    if (!findValue(key, NULL, NULL, 0))
        return ERROR_FILE_NOT_FOUND;
    for (int i = 0; i < MAX_KEYS; i++)
        if (keys[i] == NULL)
        {
            keys[i] = strdup(key);
            *result = i + 1;
            return ERROR_SUCCESS;
        }
    return ERROR_INVALID_HANDLE;
}

int CeRegQueryValueEx(HANDLE hKey, const WCHAR *valueName, uint32_t *reserved, uint32_t *type, uint8_t *data, uint32_t *dataLen)
{
    char name[1024], value[1024], text[2048];
    if (hKey < 1 || hKey > MAX_KEYS || keys[hKey - 1] == NULL)
        return ERROR_INVALID_HANDLE;
    utf8(valueName, name, sizeof name);
    if (!findValue(keys[hKey - 1], name, value, sizeof value))
        return ERROR_FILE_NOT_FOUND;
    size_t n = convert("UTF-16LE", "UTF-8", value, strlen(value), text, sizeof text - 2);
    text[n++] = 0;
    text[n++] = 0;
    if (type)
        *type = REG_SZ;
    int fits = data && *dataLen >= n;
    if (fits)
        memcpy(data, text, n);
    *dataLen = n;
    return fits || !data ? ERROR_SUCCESS : ERROR_MORE_DATA;
}

int CeRegCloseKey(HANDLE hKey)
{
    if (hKey < 1 || hKey > MAX_KEYS || keys[hKey - 1] == NULL)
        return ERROR_INVALID_HANDLE;
    free(keys[hKey - 1]);
    keys[hKey - 1] = NULL;
    return ERROR_SUCCESS;
}

int CeCreateProcess(const WCHAR *app, const WCHAR *args, void *pa, void *ta, int inherit, uint32_t flags, void *env,
                    void *dir, void *startup, PROCESS_INFORMATION *pi)
{
    char file[1024], appText[1024], argsText[1024] = "";
    hostPath("processes.log", file, sizeof file);
    utf8(app, appText, sizeof appText);
    if (args)
        utf8(args, argsText, sizeof argsText);
    FILE *f = fopen(file, "a");
    if (!f)
        return 0;
    fprintf(f, "%s %s\n", appText, argsText);
    fclose(f);
    memset(pi, 0, sizeof *pi);
    return 1;
}

/* Also makes the missing parents: no partition is mounted here. */
int CeCreateDirectory(const WCHAR *path, void *security)
{
    char file[1024];
    deviceFile(path, file, sizeof file);
    for (char *p = strchr(file + 1, '/'); p; p = strchr(p + 1, '/'))
    {
        *p = 0;
        mkdir(file, 0777);
        *p = '/';
    }
    return mkdir(file, 0777) == 0;
}

/* CREATE_NEW 1, CREATE_ALWAYS 2, OPEN_EXISTING 3, OPEN_ALWAYS 4, TRUNCATE_EXISTING 5 */
HANDLE CeCreateFile(const WCHAR *path, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                    uint32_t attributes, HANDLE templateFile)
{
    static const int flags[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
    char file[1024];
    if (disposition < 1 || disposition > 5)
        return INVALID_HANDLE_VALUE;
    deviceFile(path, file, sizeof file);
    int fd = open(file, O_WRONLY | flags[disposition], 0666);
    return fd < 0 ? INVALID_HANDLE_VALUE : (HANDLE)fd;
}

int CeWriteFile(HANDLE file, const uint8_t *buffer, uint32_t length, uint32_t *written, void *overlapped)
{
    ssize_t n = write((int)file, buffer, length);
    if (written)
        *written = n < 0 ? 0 : (uint32_t)n;
    return n == (ssize_t)length;
}

int CeCloseHandle(HANDLE handle)
{
    return handle > 0 && close((int)handle) == 0;
}

int CeDeleteFile(const WCHAR *path)
{
    char file[1024];
    deviceFile(path, file, sizeof file);
    return unlink(file) == 0;
}
