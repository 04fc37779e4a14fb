/* Stands in for the Windows registry API of Advapi32.dll, for Mono on Linux.
 * The registry is the folder named by REGISTRY_DIR: a folder per hive (HKEY_LOCAL_MACHINE,
 * HKEY_CURRENT_USER), a folder per key below it, and a file per value holding the value's data.
 * Keys are made beforehand; only what RegistryWOW64 calls is here. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define MAX_KEYS 64

static char *keys[MAX_KEYS]; /* an open key's handle is its index here, from 1 */

/* The folder of an open key, or NULL for a handle that is not open. */
static char *key_dir(int hKey)
{
    return hKey >= 1 && hKey < MAX_KEYS ? keys[hKey] : NULL;
}

static char *value_path(int hKey, const char *name)
{
    static char path[4096];
    char *dir = key_dir(hKey);
    if (!dir)
        return NULL;
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return path;
}

uint32_t RegOpenKeyEx(uintptr_t hKey, const char *lpSubKey, uint32_t ulOptions, int32_t samDesired, int32_t *phkResult)
{
    const char *hive = hKey == 0x80000002u ? "HKEY_LOCAL_MACHINE" : hKey == 0x80000001u ? "HKEY_CURRENT_USER" : NULL;
    char path[4096];
    struct stat st;
    int i;
    if (!hive)
        return ERROR_INVALID_HANDLE;
    snprintf(path, sizeof path, "%s/%s/%s", getenv("REGISTRY_DIR"), hive, lpSubKey);
    for (i = 0; path[i]; i++)
        if (path[i] == '\\')
            path[i] = '/';
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    for (i = 1; i < MAX_KEYS && keys[i]; i++)
        ;
    if (i == MAX_KEYS)
        return ERROR_INVALID_HANDLE;
    keys[i] = strdup(path);
    *phkResult = i;
    return 0;
}

uint32_t RegCloseKey(int32_t hKey)
{
    if (!key_dir(hKey))
        return ERROR_INVALID_HANDLE;
    free(keys[hKey]);
    keys[hKey] = NULL;
    return 0;
}

/* Copies the value's data into lpData, with a NUL after it where there is room. */
int32_t RegQueryValueEx(int32_t hKey, const char *lpValueName, int32_t lpReserved, int32_t *lpType, char *lpData, uint32_t *lpcbData)
{
    char *path = value_path(hKey, lpValueName);
    FILE *f = path ? fopen(path, "rb") : NULL;
    long size;
    if (!f)
        return path ? ERROR_FILE_NOT_FOUND : ERROR_INVALID_HANDLE;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    if (size > *lpcbData) {
        fclose(f);
        *lpcbData = size;
        return ERROR_MORE_DATA;
    }
    fread(lpData, 1, size, f);
    fclose(f);
    if (size < *lpcbData)
        lpData[size] = 0;
    *lpcbData = size;
    return 0;
}

/* The Unicode form: the value's name comes in UTF-16. */
int32_t RegQueryValueExW(int32_t hKey, const uint16_t *lpValueName, int32_t lpReserved, int32_t *lpType, char *lpData, uint32_t *lpcbData)
{
    char name[1024];
    int i = 0;
    for (; *lpValueName && i < (int)sizeof name - 3; lpValueName++) {
        uint16_t c = *lpValueName;
        if (c < 0x80) {
            name[i++] = c;
        } else if (c < 0x800) {
            name[i++] = 0xC0 | c >> 6;
            name[i++] = 0x80 | (c & 0x3F);
        } else {
            name[i++] = 0xE0 | c >> 12;
            name[i++] = 0x80 | (c >> 6 & 0x3F);
            name[i++] = 0x80 | (c & 0x3F);
        }
    }
    name[i] = 0;
    return RegQueryValueEx(hKey, name, lpReserved, lpType, lpData, lpcbData);
}

int32_t RegSetValueEx(int32_t hKey, const char *lpValueName, int32_t lpReserved, int32_t lpType, const char *lpData, uint32_t lpcbData)
{
    char *path = value_path(hKey, lpValueName);
    FILE *f = path ? fopen(path, "wb") : NULL;
    if (!f)
        return ERROR_INVALID_HANDLE;
    fwrite(lpData, 1, lpcbData, f);
    fclose(f);
    return 0;
}

uint32_t RegDeleteValue(intptr_t hKey, const char *lpValueName)
{
    char *path = value_path((int32_t)hKey, lpValueName);
    if (!path)
        return ERROR_INVALID_HANDLE;
    return unlink(path) == 0 ? 0 : ERROR_FILE_NOT_FOUND;
}
