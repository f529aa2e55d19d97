/* Stand-in for ole32's CoCreateInstance and the shell's link objects, which Windows supplies and
   Mono lacks. It creates the two classes that the library declares: ShellLink (IShellLinkW and
   IPersistFile; Save and Load keep a Shell Link (.lnk) file with its strings in StringData) and
   InternetShortcut (IUniformResourceLocatorW and IPersistFile; Save writes a URL file). Mono
   loads it as libole32.so. */
#include <stdio.h>
#include "utf16.h"

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_FAIL ((HRESULT)0x80004005)
#define E_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)

static const GUID CLSID_ShellLink = { 0x00021401, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID CLSID_InternetShortcut = { 0xFBF23B40, 0xE3F0, 0x101B, { 0x84, 0x88, 0x00, 0xAA, 0x00, 0x3E, 0x56, 0xF8 } };
static const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IShellLinkW = { 0x000214F9, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPersistFile = { 0x0000010B, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IUniformResourceLocatorW = { 0xCABB0DA0, 0xDA57, 0x11CF, { 0x99, 0x74, 0x00, 0x20, 0xAF, 0xD7, 0x97, 0x62 } };

/* The .lnk header's LinkFlags, and the order of the strings in StringData. */
#define HAS_LINK_TARGET_ID_LIST 0x01
#define HAS_LINK_INFO 0x02
#define IS_UNICODE 0x80
enum { DESCRIPTION, RELATIVE_PATH, WORKING_DIR, ARGUMENTS, STRING_COUNT };
static const uint32_t stringFlags[STRING_COUNT] = { 0x04, 0x08, 0x10, 0x20 };
#define HEADER_SIZE 0x4C

/* One layout for both classes: the main interface, then IPersistFile. An InternetShortcut keeps
   its URL in strings[0]. */
typedef struct {
    void **mainInterface;
    void **persistFile;
    const GUID *mainIid;
    int refs;
    uint16_t *strings[STRING_COUNT];
} Object;

static HRESULT not_implemented(void) { return E_NOTIMPL; }

static HRESULT QueryInterface(Object *self, const GUID *iid, void **out)
{
    if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, self->mainIid, sizeof(GUID)))
        *out = &self->mainInterface;
    else if (!memcmp(iid, &IID_IPersistFile, sizeof(GUID)))
        *out = &self->persistFile;
    else {
        *out = NULL;
        return E_NOINTERFACE;
    }
    self->refs++;
    return S_OK;
}

static uint32_t AddRef(Object *self) { return ++self->refs; }

static void free_strings(uint16_t **strings)
{
    for (int i = 0; i < STRING_COUNT; i++) free(strings[i]);
}

static uint32_t Release(Object *self)
{
    int refs = --self->refs;
    if (refs == 0) {
        free_strings(self->strings);
        free(self);
    }
    return refs;
}

/* IPersistFile's pointer stands one slot after the object's start. */
static Object *owner(void *persistFile) { return (Object *)((void **)persistFile - 1); }
static HRESULT Persist_QueryInterface(void *p, const GUID *iid, void **out) { return QueryInterface(owner(p), iid, out); }
static uint32_t Persist_AddRef(void *p) { return AddRef(owner(p)); }
static uint32_t Persist_Release(void *p) { return Release(owner(p)); }
static HRESULT SaveCompleted(void *p, const uint16_t *fileName) { return S_OK; }

static HRESULT set_string(Object *self, int index, const uint16_t *value)
{
    size_t size = (utf16_len(value) + 1) * sizeof(uint16_t);
    free(self->strings[index]);
    self->strings[index] = memcpy(malloc(size), value, size);
    return S_OK;
}

static HRESULT get_string(Object *self, int index, uint16_t *buffer, int size)
{
    const uint16_t *value = self->strings[index];
    int n = 0;
    if (size <= 0) return E_FAIL;
    while (value && value[n] && n + 1 < size) { buffer[n] = value[n]; n++; }
    buffer[n] = 0;
    return S_OK;
}

static FILE *open_file(const uint16_t *fileName, const char *mode)
{
    char *name = utf16_to_utf8(fileName);
    FILE *f = fopen(name, mode);
    free(name);
    return f;
}

/* IShellLinkW: GetPath leaves its find-data argument alone. */
static HRESULT GetPath(Object *self, uint16_t *buffer, int size, void *findData, uint32_t flags) { return get_string(self, RELATIVE_PATH, buffer, size); }
static HRESULT SetDescription(Object *self, const uint16_t *value) { return set_string(self, DESCRIPTION, value); }
static HRESULT GetWorkingDirectory(Object *self, uint16_t *buffer, int size) { return get_string(self, WORKING_DIR, buffer, size); }
static HRESULT SetWorkingDirectory(Object *self, const uint16_t *value) { return set_string(self, WORKING_DIR, value); }
static HRESULT GetArguments(Object *self, uint16_t *buffer, int size) { return get_string(self, ARGUMENTS, buffer, size); }
static HRESULT SetArguments(Object *self, const uint16_t *value) { return set_string(self, ARGUMENTS, value); }
static HRESULT SetPath(Object *self, const uint16_t *value) { return set_string(self, RELATIVE_PATH, value); }

/* The 76-byte header, StringData as counted UTF-16 strings, and the ExtraData terminal block. */
static HRESULT ShellLink_Save(void *p, const uint16_t *fileName, int remember)
{
    Object *self = owner(p);
    uint8_t header[HEADER_SIZE] = { HEADER_SIZE };
    uint32_t flags = IS_UNICODE, terminal = 0;
    for (int i = 0; i < STRING_COUNT; i++)
        if (self->strings[i]) flags |= stringFlags[i];
    memcpy(header + 4, &CLSID_ShellLink, sizeof(GUID));
    memcpy(header + 0x14, &flags, 4);
    header[0x3C] = 1; /* ShowCommand: SW_SHOWNORMAL */

    FILE *f = open_file(fileName, "wb");
    if (!f) return E_FAIL;
    fwrite(header, 1, HEADER_SIZE, f);
    for (int i = 0; i < STRING_COUNT; i++) {
        if (!self->strings[i]) continue;
        uint16_t count = (uint16_t)utf16_len(self->strings[i]);
        fwrite(&count, 2, 1, f);
        fwrite(self->strings[i], 2, count, f);
    }
    fwrite(&terminal, 4, 1, f);
    return fclose(f) == 0 ? S_OK : E_FAIL;
}

static uint32_t read_le(const uint8_t *p, int bytes)
{
    uint32_t v = 0;
    while (bytes--) v = v << 8 | p[bytes];
    return v;
}

static HRESULT ShellLink_Load(void *p, const uint16_t *fileName, uint32_t mode)
{
    Object *self = owner(p);
    FILE *f = open_file(fileName, "rb");
    if (!f) return E_FILE_NOT_FOUND;
    uint8_t data[65536];
    size_t size = fread(data, 1, sizeof(data), f), pos = HEADER_SIZE;
    fclose(f);
    if (size < HEADER_SIZE || read_le(data, 4) != HEADER_SIZE || memcmp(data + 4, &CLSID_ShellLink, sizeof(GUID)))
        return E_FAIL;

    uint32_t flags = read_le(data + 0x14, 4);
    if ((flags & HAS_LINK_TARGET_ID_LIST) && pos + 2 <= size) pos += 2 + read_le(data + pos, 2);
    if ((flags & HAS_LINK_INFO) && pos + 4 <= size) pos += read_le(data + pos, 4);
    int unit = (flags & IS_UNICODE) ? 2 : 1;
    uint16_t *strings[STRING_COUNT] = { NULL };
    for (int i = 0; i < STRING_COUNT; i++) {
        if (!(flags & stringFlags[i])) continue;
        size_t count = pos + 2 <= size ? read_le(data + pos, 2) : 0;
        if (pos + 2 + count * unit > size) {
            free_strings(strings);
            return E_FAIL;
        }
        pos += 2;
        strings[i] = malloc((count + 1) * sizeof(uint16_t));
        for (size_t c = 0; c < count; c++, pos += unit) strings[i][c] = (uint16_t)read_le(data + pos, unit);
        strings[i][count] = 0;
    }
    free_strings(self->strings);
    memcpy(self->strings, strings, sizeof(strings));
    return S_OK;
}

/* IUniformResourceLocatorW */
static HRESULT SetURL(Object *self, const uint16_t *url, uint32_t flags) { return set_string(self, 0, url); }

static HRESULT InternetShortcut_Save(void *p, const uint16_t *fileName, int remember)
{
    Object *self = owner(p);
    FILE *f = open_file(fileName, "wb");
    if (!f) return E_FAIL;
    char *url = self->strings[0] ? utf16_to_utf8(self->strings[0]) : strdup("");
    fprintf(f, "[InternetShortcut]\r\nURL=%s\r\n", url);
    free(url);
    return fclose(f) == 0 ? S_OK : E_FAIL;
}

static void *shellLinkVtbl[] = {
    QueryInterface, AddRef, Release,
    GetPath, not_implemented /* GetIDList */, not_implemented /* SetIDList */,
    not_implemented /* GetDescription */, SetDescription, GetWorkingDirectory, SetWorkingDirectory,
    GetArguments, SetArguments, not_implemented /* GetHotkey */, not_implemented /* SetHotkey */,
    not_implemented /* GetShowCmd */, not_implemented /* SetShowCmd */,
    not_implemented /* GetIconLocation */, not_implemented /* SetIconLocation */,
    not_implemented /* SetRelativePath */, not_implemented /* Resolve */, SetPath,
};

static void *shellLinkPersistVtbl[] = {
    Persist_QueryInterface, Persist_AddRef, Persist_Release,
    not_implemented /* GetClassID */, not_implemented /* IsDirty */,
    ShellLink_Load, ShellLink_Save, SaveCompleted, not_implemented /* GetCurFile */,
};

static void *locatorVtbl[] = {
    QueryInterface, AddRef, Release,
    SetURL, not_implemented /* GetURL */, not_implemented /* InvokeCommand */,
};

static void *internetShortcutPersistVtbl[] = {
    Persist_QueryInterface, Persist_AddRef, Persist_Release,
    not_implemented /* GetClassID */, not_implemented /* IsDirty */,
    not_implemented /* Load */, InternetShortcut_Save, SaveCompleted, not_implemented /* GetCurFile */,
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    Object *object = calloc(1, sizeof(Object));
    if (!memcmp(clsid, &CLSID_ShellLink, sizeof(GUID))) {
        object->mainInterface = shellLinkVtbl;
        object->persistFile = shellLinkPersistVtbl;
        object->mainIid = &IID_IShellLinkW;
    } else if (!memcmp(clsid, &CLSID_InternetShortcut, sizeof(GUID))) {
        object->mainInterface = locatorVtbl;
        object->persistFile = internetShortcutPersistVtbl;
        object->mainIid = &IID_IUniformResourceLocatorW;
    } else {
        free(object);
        *out = NULL;
        return CLASS_E_CLASSNOTAVAILABLE;
    }
    HRESULT hr = QueryInterface(object, iid, out);
    if (hr != S_OK) free(object);
    return hr;
}
