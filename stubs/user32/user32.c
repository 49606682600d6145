/*
 * Stands in for the Win32 user32.dll on Linux (loaded by Mono through the dllmap in
 * MelmeNo.Common.Utilities.dll.config as libuser32.so): the calls NativeUtilities makes, done on
 * X11. A window handle is the X window id. The display is opened on first use; with no display
 * the window calls return 0.
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>

typedef struct { int left, top, right, bottom; } RECT;

static Display *display;
static int failed;
static int cursorCount;

/* A window that is gone makes the call fail instead of ending the process. */
static int onError(Display *d, XErrorEvent *e)
{
    failed = 1;
    return 0;
}

static Display *open_display(void)
{
    if (!display && (display = XOpenDisplay(NULL)))
        XSetErrorHandler(onError);
    failed = 0;
    return display;
}

/* The window's title (WM_NAME, else _NET_WM_NAME); the caller frees it with XFree. */
static char *window_name(Window w)
{
    char *name = NULL;
    if (XFetchName(display, w, &name) && name)
        return name;
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *data = NULL;
    if (XGetWindowProperty(display, w, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024, False,
                           XInternAtom(display, "UTF8_STRING", False), &type, &format, &count, &after, &data) == Success && data && count)
        return (char *)data;
    if (data)
        XFree(data);
    return NULL;
}

/* The focus window, walked up to the first window with a title (else the top-level window). */
void *GetForegroundWindow(void)
{
    if (!open_display())
        return NULL;
    Window focus, root, parent, *children;
    unsigned int count;
    int revert;
    XGetInputFocus(display, &focus, &revert);
    if (focus == None || focus == PointerRoot)
        return NULL;
    for (Window w = focus; ; w = parent) {
        char *name = window_name(w);
        if (name) {
            XFree(name);
            return (void *)(uintptr_t)w;
        }
        if (!XQueryTree(display, w, &root, &parent, &children, &count) || failed)
            return NULL;
        if (children)
            XFree(children);
        if (parent == root)
            return (void *)(uintptr_t)w;
    }
}

int GetWindowText(void *hWnd, char *text, int count)
{
    if (!open_display() || count <= 0)
        return 0;
    char *name = window_name((Window)(uintptr_t)hWnd);
    int length = 0;
    if (name && !failed) {
        length = (int)strlen(name) < count - 1 ? (int)strlen(name) : count - 1;
        memcpy(text, name, length);
    }
    text[length] = 0;
    if (name)
        XFree(name);
    return length;
}

int GetWindowRect(void *hWnd, RECT *rect)
{
    XWindowAttributes attributes;
    Window child;
    int x, y;
    if (!hWnd || !open_display() || !XGetWindowAttributes(display, (Window)(uintptr_t)hWnd, &attributes) || failed)
        return 0;
    XTranslateCoordinates(display, (Window)(uintptr_t)hWnd, attributes.root, 0, 0, &x, &y, &child);
    rect->left = x;
    rect->top = y;
    rect->right = x + attributes.width;
    rect->bottom = y + attributes.height;
    return !failed;
}

/* The cursor display counter: showing adds one, hiding takes one away. */
int ShowCursor(int show)
{
    return show ? ++cursorCount : --cursorCount;
}
