/*
 * Stand-in for the Win32 entry points that calvaVan calls through DllImport (user32.dll, gdi32.dll,
 * shell32.dll, mpr.dll). Mono finds no such libraries on Linux; calvaVan.dll.config maps them to this one.
 * Only the called entry points, each doing the plain thing that lets the code go on, on the X
 * display of $DISPLAY where a window is involved. Built by stubs/stubs.targets with gcc.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <iconv.h>
#include <sys/stat.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

static int x_failed;
static XErrorHandler x_previous;

static int x_error(Display *d, XErrorEvent *e)
{
	x_failed = 1;
	return 0;
}

/* One connection per call; X errors on it (a window that is gone) make the call fail. */
static Display *x_open(void)
{
	Display *d = XOpenDisplay(NULL);
	if (d) { x_failed = 0; x_previous = XSetErrorHandler(x_error); }
	return d;
}

static int x_close(Display *d)
{
	int ok;
	XSync(d, False);
	ok = !x_failed;
	XSetErrorHandler(x_previous);
	XCloseDisplay(d);
	return ok;
}

static Window parent_of(Display *d, Window w)
{
	Window root, parent = 0, *children = NULL;
	unsigned int n;
	if (!XQueryTree(d, w, &root, &parent, &children, &n)) return 0;
	if (children) XFree(children);
	return parent == root ? 0 : parent;
}

static Window first_child(Display *d, Window w)
{
	Window root, parent, *children = NULL, child = 0;
	unsigned int n;
	if (XQueryTree(d, w, &root, &parent, &children, &n) && n > 0) child = children[0];
	if (children) XFree(children);
	return child;
}

/* A window that the window manager manages carries WM_STATE. */
static int is_toplevel(Display *d, Window w)
{
	Atom type;
	int format;
	unsigned long count, after;
	unsigned char *data = NULL;
	Atom state = XInternAtom(d, "WM_STATE", False);
	if (XGetWindowProperty(d, w, state, 0, 2, False, AnyPropertyType, &type, &format, &count, &after, &data) != Success) return 0;
	if (data) XFree(data);
	return type != None;
}

/* A form's handle is the client window inside its top-level window: the top-level stands for it. */
static Window outer(Display *d, Window w)
{
	Window p = parent_of(d, w);
	return p && (is_toplevel(d, p) || !parent_of(d, p)) ? p : w;
}

/* The focused top-level window's client window: the handle of the form in front. */
static Window foreground(void)
{
	Display *d = x_open();
	Window w = 0, found = 0;
	int revert;
	if (!d) return 0;
	XGetInputFocus(d, &w, &revert);
	for (; w > PointerRoot; w = parent_of(d, w))
	{
		if (is_toplevel(d, w)) { found = first_child(d, w); break; }
		if (!parent_of(d, w)) { found = first_child(d, w); break; }
	}
	return x_close(d) ? found : 0;
}

void *GetForegroundWindow(void) { return (void *)foreground(); }

void *GetActiveWindow(void) { return (void *)foreground(); }

int GetWindowRect(void *hwnd, RECT *rect)
{
	Display *d;
	XWindowAttributes a;
	Window w = (Window)hwnd, child;
	int x = 0, y = 0;
	if (!w || !(d = x_open())) return 0;
	w = outer(d, w);
	if (XGetWindowAttributes(d, w, &a) && XTranslateCoordinates(d, w, a.root, 0, 0, &x, &y, &child))
	{
		rect->left = x;
		rect->top = y;
		rect->right = x + a.width;
		rect->bottom = y + a.height;
	}
	else x_failed = 1;
	return x_close(d);
}

unsigned int MoveWindow(void *hwnd, int x, int y, int width, int height, int repaint)
{
	Display *d;
	if (!hwnd || !(d = x_open())) return 0;
	XMoveResizeWindow(d, outer(d, (Window)hwnd), x, y, width, height);
	return x_close(d);
}

/* The menu of a window is the window itself here; removing the Close item asks the window manager
   to drop the close function through the Motif hints. */
void *GetSystemMenu(void *hwnd, unsigned int revert) { return hwnd; }

unsigned int RemoveMenu(void *menu, unsigned int position, unsigned int flags)
{
	/* flags (functions given), functions (resize, move, minimize, maximize: all but close), ... */
	long hints[5] = { 1, 2 | 4 | 8 | 16, 0, 0, 0 };
	Display *d;
	Atom atom;
	if (!menu || position != 0xF060 || !(d = x_open())) return 0;
	atom = XInternAtom(d, "_MOTIF_WM_HINTS", False);
	XChangeProperty(d, outer(d, (Window)menu), atom, atom, 32, PropModeReplace, (unsigned char *)hints, 5);
	return x_close(d);
}

int SystemParametersInfo(int action, int param, const char *value, int flags) { return 1; }

unsigned int GetDoubleClickTime(void) { return 500; }

int HideCaret(void *hwnd) { return 1; }

int DestroyIcon(void *icon) { return 1; }

/* A brush handle that holds its COLORREF. */
void *CreateSolidBrush(int color)
{
	int *brush = malloc(sizeof(int));
	if (brush) *brush = color;
	return brush;
}

/* libgdiplus, where an icon handle is an image that Icon.FromHandle takes. It starts once (System.Drawing
   starts it too, maybe later): the input, GdiplusStartupInput, is version 1 and the rest zero. */
int GdiplusStartup(uintptr_t *token, const void *input, void *output);
int GdipCreateBitmapFromFile(const uint16_t *file, void **bitmap);
int GdipDisposeImage(void *image);

/* An .ico file holds one icon: index -1 counts it, index 0 gives its image as large and small icon.
   No other file holds any here (no imageres.dll). Mono hands the path over as UTF-8; libgdiplus takes UTF-16. */
unsigned int ExtractIconEx(const char *file, int index, void **large, void **small, unsigned int count)
{
	size_t in = strlen(file), out = (in + 1) * 2;
	char *src = (char *)file, *path = calloc(1, out + 2), *dst = path;
	iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
	void *image = NULL;
	uintptr_t token, input[3] = { 1 };
	GdiplusStartup(&token, input, NULL);
	if (in >= 4 && !strcasecmp(file + in - 4, ".ico") && iconv(cd, &src, &in, &dst, &out) != (size_t)-1)
		GdipCreateBitmapFromFile((uint16_t *)path, &image);
	iconv_close(cd);
	free(path);
	if (!image) return 0;
	if (index == 0)
	{
		if (large) *large = image;
		if (small) *small = image;
		return 1;
	}
	GdipDisposeImage(image);
	return index == -1;
}

/* mpr.dll: a network connection and its sign-in are a host service; this one signs nobody in. A share
   (lpRemoteName, with \ read as /) connects where it names a folder here, else ERROR_BAD_NET_NAME (67).
   The strings come as UTF-16 (CharSet.Unicode). */
typedef struct { int32_t scope, type, display_type, usage; uint16_t *local, *remote, *comment, *provider; } NETRESOURCE;

unsigned int WNetAddConnection2(NETRESOURCE *resource, const uint16_t *password, const uint16_t *user, unsigned int flags)
{
	size_t in = 0, out;
	char *src = (char *)resource->remote, *path, *dst, *c;
	iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
	struct stat st;
	int found;
	while (src && resource->remote[in]) in++;
	out = in * 3 + 1;
	dst = path = calloc(1, out + 1);
	in *= 2;
	found = src && iconv(cd, &src, &in, &dst, &out) != (size_t)-1;
	iconv_close(cd);
	for (c = path; *c; c++) if (*c == '\\') *c = '/';
	found = found && !stat(path, &st) && S_ISDIR(st.st_mode);
	free(path);
	return found ? 0 : 67;
}

unsigned int WNetCancelConnection2(const uint16_t *name, unsigned int flags, int force) { return 0; }
