/* Stand-in for kernel32.dll off Windows: only GetPrivateProfileStringA, which UpdateSetup
   calls to read its ini file. The parsing is handed to inih (Debian's libinih-dev). */
#include <string.h>
#include <strings.h>
#include <ini.h>

struct lookup
{
    const char *section;
    const char *key;
    char *buffer;
    unsigned int size;
    unsigned int length;
    int found;
};

/* Copies value into buffer, cut to size-1 characters; returns the characters copied. */
static unsigned int copy_value(char *buffer, unsigned int size, const char *value)
{
    size_t length = strlen(value);
    if (size == 0)
        return 0;
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, value, length);
    buffer[length] = '\0';
    return (unsigned int)length;
}

/* Takes the first entry whose section and key match, regardless of case. */
static int on_entry(void *user, const char *section, const char *name, const char *value)
{
    struct lookup *lookup = user;
    if (!lookup->found && strcasecmp(section, lookup->section) == 0
        && strcasecmp(name, lookup->key) == 0)
    {
        lookup->length = copy_value(lookup->buffer, lookup->size, value);
        lookup->found = 1;
    }
    return 1;
}

unsigned int GetPrivateProfileStringA(const char *appName, const char *keyName,
    const char *defaultValue, char *returnedString, unsigned int size, const char *fileName)
{
    struct lookup lookup = { appName, keyName, returnedString, size, 0, 0 };
    ini_parse(fileName, on_entry, &lookup);
    if (!lookup.found)
        lookup.length = copy_value(returnedString, size, defaultValue);
    return lookup.length;
}
