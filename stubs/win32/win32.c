/*
 * Plain stand-in for the Windows user32 and shell32 entry points that Obbevel imports, so that the
 * program runs under Mono, which has neither. Built twice into the program's folder: with -DUSER32
 * as libuser32.so and with -DSHELL32 as libshell32.so. Window messages get ids as Windows gives
 * them; hotkeys register but no key ever arrives; there is no other window, no menu, no shell menu
 * and no shell icon.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define E_FAIL ((int32_t)0x80004005)
#define MAX_MESSAGES 256

typedef struct { int32_t x; int32_t y; } POINT;

#ifdef USER32
static char *messages[MAX_MESSAGES];
static int message_count;

/* One id per name, from 0xC000, the range Windows gives registered messages. */
int32_t RegisterWindowMessage(const char *name)
{
    int i;
    if (name == NULL) return 0;
    for (i = 0; i < message_count; i++)
        if (strcmp(messages[i], name) == 0) return 0xC000 + i;
    if (message_count == MAX_MESSAGES) return 0;
    messages[message_count] = strdup(name);
    return 0xC000 + message_count++;
}

int32_t RegisterHotKey(void *hwnd, int32_t id, uint32_t modifiers, uint32_t key) { return 1; }
int32_t UnregisterHotKey(void *hwnd, int32_t id) { return 1; }
void *FindWindow(const char *class_name, const char *window_name) { return NULL; }
int32_t PostMessage(void *hwnd, int32_t msg, intptr_t wparam, intptr_t lparam) { return 0; }
int32_t SendMessage(void *hwnd, int32_t msg, int32_t wparam, int32_t lparam) { return 0; }
int32_t ReleaseCapture(void) { return 1; }
int32_t GetCaretPos(POINT *point) { point->x = 0; point->y = 0; return 1; }
void *CreatePopupMenu(void) { return NULL; }
int32_t DestroyMenu(void *menu) { return 0; }
uint32_t TrackPopupMenuEx(void *menu, uint32_t flags, int32_t x, int32_t y, void *hwnd, void *params) { return 0; }
#endif

#ifdef SHELL32
int32_t SHParseDisplayName(const void *name, void *bind_context, void **pidl, uint32_t sfgao_in, uint32_t *sfgao_out)
{
    *pidl = NULL;
    return E_FAIL;
}
int32_t SHBindToParent(void *pidl, void *riid, void **ppv, void **pidl_last) { *ppv = NULL; return E_FAIL; }
int32_t SHGetDesktopFolder(void **ppshf) { *ppshf = NULL; return E_FAIL; }
uintptr_t SHGetFileInfo(const void *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags) { return 0; }
#endif
