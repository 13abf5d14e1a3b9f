/*
 * Stand-in for Windows' registry on this platform: the advapi32 calls that RegistryUtility makes
 * (RegOpenKeyExA, RegCreateKeyExA, RegSetValueExA, RegCloseKey, RegDeleteKeyExA). A key is a
 * folder and a value a file in it under the folder that NORROZA_REGISTRY names
 * (/tmp/norroza-registry when unset): HKEY_LOCAL_MACHINE\Software\X is
 * $NORROZA_REGISTRY/HKEY_LOCAL_MACHINE/Software/X. A value file holds "REG_DWORD <number>" or
 * "REG_SZ <text>". A handle is the key's folder path. Built as libadvapi32.so.
 */
#include <errno.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define REG_SZ 1
#define REG_DWORD 4
#define HKEY_LOCAL_MACHINE 0x80000002u

/* Makes every folder of path, as RegCreateKeyEx makes every missing key of a subkey path. */
static int makeFolders(const char *path)
{
    char buffer[4096];
    char *p;

    snprintf(buffer, sizeof buffer, "%s", path);
    for (p = buffer + 1; ; p++) {
        if (*p == '/' || *p == '\0') {
            char c = *p;
            *p = '\0';
            if (mkdir(buffer, 0755) != 0 && errno != EEXIST)
                return ERROR_ACCESS_DENIED;
            if ((*p = c) == '\0')
                return ERROR_SUCCESS;
        }
    }
}

/* The folder of key\subKey, backslashes turned into slashes; NULL for an unknown handle. */
static char *keyPath(void *key, const char *subKey)
{
    char base[4096], *path, *p;

    if ((uint32_t) (uintptr_t) key == HKEY_LOCAL_MACHINE) {
        const char *root = getenv("NORROZA_REGISTRY");
        char software[4096];

        snprintf(base, sizeof base, "%s/HKEY_LOCAL_MACHINE", root != NULL ? root : "/tmp/norroza-registry");
        /* Every Windows has HKEY_LOCAL_MACHINE\Software. */
        snprintf(software, sizeof software, "%s/Software", base);
        makeFolders(software);
    } else if (key != NULL) {
        snprintf(base, sizeof base, "%s", (const char *) key);
    } else {
        return NULL;
    }
    path = malloc(strlen(base) + strlen(subKey != NULL ? subKey : "") + 2);
    sprintf(path, "%s/%s", base, subKey != NULL ? subKey : "");
    for (p = path + strlen(base); *p != '\0'; p++)
        if (*p == '\\')
            *p = '/';
    return path;
}

int RegOpenKeyExA(void *key, const char *subKey, int options, int access, void **result)
{
    struct stat info;
    char *path = keyPath(key, subKey);

    if (path == NULL)
        return ERROR_INVALID_HANDLE;
    if (stat(path, &info) != 0 || !S_ISDIR(info.st_mode)) {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    *result = path;
    return ERROR_SUCCESS;
}

int RegCreateKeyExA(void *key, const char *subKey, int reserved, const char *className,
                    int options, int access, void *security, void **result, int *disposition)
{
    int error;
    char *path = keyPath(key, subKey);

    if (path == NULL)
        return ERROR_INVALID_HANDLE;
    if ((error = makeFolders(path)) != ERROR_SUCCESS) {
        free(path);
        return error;
    }
    *result = path;
    if (disposition != NULL)
        *disposition = 1;
    return ERROR_SUCCESS;
}

int RegSetValueExA(void *key, const char *name, int reserved, int type, const unsigned char *data, int size)
{
    FILE *f;
    char *path = keyPath(key, name);

    if (path == NULL)
        return ERROR_INVALID_HANDLE;
    f = fopen(path, "w");
    free(path);
    if (f == NULL)
        return ERROR_ACCESS_DENIED;
    if (type == REG_DWORD && size >= 4)
        fprintf(f, "REG_DWORD %u\n", (unsigned) (data[0] | data[1] << 8 | data[2] << 16 | (uint32_t) data[3] << 24));
    else
        fprintf(f, "REG_SZ %.*s\n", (int) strnlen((const char *) data, size), (const char *) data);
    fclose(f);
    return ERROR_SUCCESS;
}

int RegCloseKey(void *key)
{
    if ((uint32_t) (uintptr_t) key != HKEY_LOCAL_MACHINE)
        free(key);
    return ERROR_SUCCESS;
}

/* Deletes the key with its values; a key that still has subkeys stays, as on Windows. */
int RegDeleteKeyExA(void *key, const char *subKey, int access, int reserved)
{
    DIR *dir;
    struct dirent *entry;
    char file[4096];
    char *path = keyPath(key, subKey);
    int error = ERROR_SUCCESS;

    if (path == NULL)
        return ERROR_INVALID_HANDLE;
    if ((dir = opendir(path)) == NULL) {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    while ((entry = readdir(dir)) != NULL) {
        struct stat info;
        snprintf(file, sizeof file, "%s/%s", path, entry->d_name);
        if (stat(file, &info) == 0 && S_ISDIR(info.st_mode) && strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
            error = ERROR_ACCESS_DENIED;
    }
    rewinddir(dir);
    while (error == ERROR_SUCCESS && (entry = readdir(dir)) != NULL) {
        snprintf(file, sizeof file, "%s/%s", path, entry->d_name);
        if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
            unlink(file);
    }
    closedir(dir);
    if (error == ERROR_SUCCESS && rmdir(path) != 0)
        error = ERROR_ACCESS_DENIED;
    free(path);
    return error;
}
