/*
 * Stand-in for Windows' kernel32 on this platform: the two INI calls that CaptureInfo makes,
 * GetPrivateProfileStringA and GetPrivateProfileIntA, reading the file for real. Sections and
 * keys match without regard to case, a missing key gives the default, and no more than the
 * buffer's size is written. Built as libkernel32.so, which Mono finds beside Norroza.dll.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *end;

    while (isspace((unsigned char) *s))
        s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char) end[-1]))
        *--end = '\0';
    return s;
}

/* Copies the value of key in section into out, cut to size bytes; returns 1 when found. */
static int lookup(const char *section, const char *key, const char *file, char *out, size_t size)
{
    char line[4096];
    int inSection = 0, found = 0;
    FILE *f = fopen(file, "r");

    if (f == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, f) != NULL) {
        char *s = trim(line), *mark;

        if (*s == '[' && (mark = strchr(s, ']')) != NULL) {
            *mark = '\0';
            inSection = strcasecmp(trim(s + 1), section) == 0;
        } else if (inSection && (mark = strchr(s, '=')) != NULL) {
            *mark = '\0';
            if (strcasecmp(trim(s), key) == 0) {
                snprintf(out, size, "%s", trim(mark + 1));
                found = 1;
            }
        }
    }
    fclose(f);
    return found;
}

unsigned GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                                  char *out, unsigned size, const char *file)
{
    if (size == 0)
        return 0;
    if (!lookup(section, key, file, out, size))
        snprintf(out, size, "%s", def != NULL ? def : "");
    return (unsigned) strlen(out);
}

unsigned GetPrivateProfileIntA(const char *section, const char *key, int def, const char *file)
{
    char value[64];

    if (!lookup(section, key, file, value, sizeof value))
        return (unsigned) def;
    return (unsigned) strtol(value, NULL, 10);
}
