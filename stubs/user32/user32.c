/* Stand-in for the four user32.dll keyboard calls that ShortKeys declares, over the X display
 * (libX11), so that Run reads real keys under Xvfb. Built into libuser32.so beside ShortKeys.dll,
 * where Mono looks for user32.dll. Key codes are the Windows ones: '0'-'9', 'A'-'Z', Shift 16,
 * Ctrl 17, Alt 18 and the Windows keys 91 and 92. */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *display;
static short toggled[256];

static Display *open_display(void)
{
    if (!display)
        display = XOpenDisplay(NULL);
    return display;
}

/* The root window, which from now on reports the key presses that reach the desktop. */
int GetDesktopWindow(void)
{
    Window root = DefaultRootWindow(open_display());
    XSelectInput(display, root, KeyPressMask);
    XSync(display, False);
    return (int)root;
}

int SetForegroundWindow(int hwnd)
{
    XSetInputFocus(open_display(), (Window)hwnd, RevertToPointerRoot, CurrentTime);
    XSync(display, False);
    return 1;
}

/* The low bit flips on each press of a digit's or a letter's key, whatever the letter's case. */
short GetKeyState(int vKey)
{
    XEvent event;
    while (XPending(open_display())) {
        XNextEvent(display, &event);
        if (event.type != KeyPress)
            continue;
        KeySym key = XLookupKeysym(&event.xkey, 0);
        if (key >= XK_a && key <= XK_z)
            toggled[key - XK_a + 'A'] ^= 1;
        else if (key >= XK_0 && key <= XK_9)
            toggled[key - XK_0 + '0'] ^= 1;
    }
    return vKey >= 0 && vKey < 256 ? toggled[vKey] : 0;
}

/* Non-zero while the key is held down, read from the keyboard's state. */
int GetAsyncKeyState(int vKey)
{
    KeySym keys[2] = { NoSymbol, NoSymbol };
    switch (vKey) {
    case 16: keys[0] = XK_Shift_L; keys[1] = XK_Shift_R; break;
    case 17: keys[0] = XK_Control_L; keys[1] = XK_Control_R; break;
    case 18: keys[0] = XK_Alt_L; keys[1] = XK_Alt_R; break;
    case 91: keys[0] = XK_Super_L; break;
    case 92: keys[0] = XK_Super_R; break;
    }
    char down[32];
    XQueryKeymap(open_display(), down);
    for (int i = 0; i < 2; i++) {
        KeyCode code = keys[i] == NoSymbol ? 0 : XKeysymToKeycode(display, keys[i]);
        if (code && (down[code / 8] & (1 << (code % 8))))
            return 0x8000;
    }
    return 0;
}
