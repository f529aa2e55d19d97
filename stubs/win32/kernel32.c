/* Stand-in for kernel32's FindFirstFileW, FindNextFileW and FindClose, which Windows supplies and
   Mono lacks, over opendir, readdir and stat. Names arrive as Win32DirInfo builds them: \\?\ or
   \\?\UNC\ before the folder, '\' between parts, the pattern last. */
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <sys/stat.h>
#include "utf16.h"

#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define FILE_ATTRIBUTE_NORMAL 0x80
#define INVALID_HANDLE_VALUE ((void *)-1)

typedef struct { uint32_t low, high; } FILETIME;

typedef struct {
    uint32_t dwFileAttributes;
    FILETIME ftCreationTime, ftLastAccessTime, ftLastWriteTime;
    uint32_t nFileSizeHigh, nFileSizeLow;
    uint32_t dwReserved0, dwReserved1;
    uint16_t cFileName[260];
    uint16_t cAlternateFileName[14];
} WIN32_FIND_DATAW;

typedef struct {
    DIR *dir;
    char *folder;
    char *pattern;
} FIND_HANDLE;

/* Windows' wildcards, without regard to case: '*' any run, '?' any one character. */
static int matches(const char *pattern, const char *name)
{
    if (!*pattern) return !*name;
    if (*pattern == '*') return matches(pattern + 1, name) || (*name && matches(pattern, name + 1));
    if (!*name) return 0;
    if (*pattern != '?' && tolower((unsigned char)*pattern) != tolower((unsigned char)*name)) return 0;
    return matches(pattern + 1, name + 1);
}

static FILETIME filetime(struct timespec t)
{
    uint64_t v = ((uint64_t)t.tv_sec + 11644473600ULL) * 10000000ULL + t.tv_nsec / 100;
    FILETIME ft = { (uint32_t)v, (uint32_t)(v >> 32) };
    return ft;
}

/* Fills data with the next entry that matches; 0 when there is none. */
static int next_match(FIND_HANDLE *h, WIN32_FIND_DATAW *data)
{
    struct dirent *entry;
    while ((entry = readdir(h->dir)) != NULL) {
        struct stat st;
        char *path = malloc(strlen(h->folder) + strlen(entry->d_name) + 2);
        sprintf(path, "%s/%s", h->folder, entry->d_name);
        int found = matches(h->pattern, entry->d_name) && stat(path, &st) == 0;
        free(path);
        if (!found) continue;

        int isDir = S_ISDIR(st.st_mode);
        uint64_t size = isDir ? 0 : (uint64_t)st.st_size;
        memset(data, 0, sizeof(*data));
        data->dwFileAttributes = isDir ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
        data->ftCreationTime = filetime(st.st_ctim);
        data->ftLastAccessTime = filetime(st.st_atim);
        data->ftLastWriteTime = filetime(st.st_mtim);
        data->nFileSizeHigh = (uint32_t)(size >> 32);
        data->nFileSizeLow = (uint32_t)size;
        utf8_to_utf16(entry->d_name, data->cFileName, 260);
        return 1;
    }
    return 0;
}

int FindClose(void *handle)
{
    FIND_HANDLE *h = handle;
    if (handle == INVALID_HANDLE_VALUE) return 0;
    if (h->dir) closedir(h->dir);
    free(h->folder);
    free(h->pattern);
    free(h);
    return 1;
}

void *FindFirstFileW(const uint16_t *fileName, WIN32_FIND_DATAW *data)
{
    char *name = utf16_to_utf8(fileName), *path = name;
    if (strncmp(path, "\\\\?\\UNC\\", 8) == 0) { path += 6; path[0] = path[1] = '/'; }
    else if (strncmp(path, "\\\\?\\", 4) == 0) path += 4;
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';

    char *slash = strrchr(path, '/');
    FIND_HANDLE *h = calloc(1, sizeof(*h));
    h->pattern = strdup(slash ? slash + 1 : path);
    h->folder = slash ? strndup(path, slash - path) : strdup(".");
    if (!*h->folder) { free(h->folder); h->folder = strdup("/"); }
    if (strcmp(h->pattern, "*.*") == 0) strcpy(h->pattern, "*");
    free(name);

    h->dir = opendir(h->folder);
    if (h->dir && next_match(h, data)) return h;
    FindClose(h);
    return INVALID_HANDLE_VALUE;
}

int FindNextFileW(void *handle, WIN32_FIND_DATAW *data)
{
    return handle != INVALID_HANDLE_VALUE && next_match(handle, data);
}
