/* winhost: stands in for the Windows host API (kernel32, user32, winmm) when the point-of-sale
   parts run under Mono on Linux. Mono's dllmap, written next to each assembly by winhost.targets,
   sends the DllImports of those three libraries here. Only the functions the code imports exist.
   The INI (private profile) functions do the real work with Windows semantics; the others answer
   as a plain desktop without special rights, and change nothing on the machine.
   Strings arrive as UTF-8 (CharSet Ansi or default); return types follow the managed signatures
   (C# long = int64_t). */
#include <ctype.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

/* ---- kernel32: INI files ---- */

static pthread_mutex_t ini_lock = PTHREAD_MUTEX_INITIALIZER;

typedef struct { const char *name, *val; int nlen, vlen; } item;

/* Where things are in a file, as byte offsets: the first section whose name matches runs from
   header ss to se; a new key goes at ins (after its last non-blank line); the key line is ks..ke. */
typedef struct { long ss, se, ins, ks, ke; } place;

/* The path with '\' turned into '/'. */
static char *fix_path(const char *p)
{
    char *s = strdup(p ? p : ""), *c;
    for (c = s; *c; c++)
        if (*c == '\\')
            *c = '/';
    return s;
}

/* The whole file, NUL terminated, or NULL when it cannot be read. */
static char *load(const char *path, long *n)
{
    FILE *f = fopen(path, "rb");
    char *t;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    *n = ftell(f);
    fseek(f, 0, SEEK_SET);
    t = malloc(*n + 1);
    *n = (long)fread(t, 1, *n, f);
    t[*n] = 0;
    fclose(f);
    return t;
}

static void trim(const char **p, const char **e)
{
    while (*p < *e && isspace((unsigned char)**p))
        (*p)++;
    while (*e > *p && isspace((unsigned char)(*e)[-1]))
        (*e)--;
}

/* Reads the line p..e: 0 blank, 1 "[section]", 2 "key=value", 3 comment (';'). */
static int parse(const char *p, const char *e, item *it)
{
    const char *q;
    trim(&p, &e);
    if (p == e)
        return 0;
    if (*p == ';')
        return 3;
    if (*p == '[') {
        q = memchr(p, ']', e - p);
        it->name = p + 1;
        if (!q)
            q = e;
        trim(&it->name, &q);
        it->nlen = (int)(q - it->name);
        return 1;
    }
    q = memchr(p, '=', e - p);
    it->name = p;
    it->val = q ? q + 1 : e;
    if (!q)
        q = e;
    trim(&it->name, &q);
    it->nlen = (int)(q - it->name);
    trim(&it->val, &e);
    it->vlen = (int)(e - it->val);
    if (it->vlen >= 2 && (*it->val == '"' || *it->val == '\'') && e[-1] == *it->val) {
        it->val++;                      /* Windows drops quotes around a value */
        it->vlen -= 2;
    }
    return 2;
}

static int same(const item *it, const char *s)
{
    return s && (int)strlen(s) == it->nlen && strncasecmp(it->name, s, it->nlen) == 0;
}

static long line_end(const char *t, long at, long n)
{
    const char *e = memchr(t + at, '\n', n - at);
    return e ? e - t + 1 : n;
}

static place find(const char *t, long n, const char *sec, const char *key)
{
    place w = { -1, n, n, -1, -1 };
    long at, next;
    int in = 0, k;
    item it;
    for (at = 0; at < n; at = next) {
        next = line_end(t, at, n);
        k = parse(t + at, t + next, &it);
        if (k == 1 && in) {
            w.se = at;
            break;
        }
        if (k == 1 && same(&it, sec)) {
            in = 1;
            w.ss = at;
            w.ins = next;
        } else if (in && k == 2 && same(&it, key)) {
            w.ks = at;
            w.ke = next;
            break;
        } else if (in && k) {
            w.ins = next;
        }
    }
    return w;
}

/* Copies the names of one kind (1 sections, 2 keys) in from..to as a list of NUL-ended strings
   with a second NUL at the end. A list too long for the buffer is cut and gives size - 2. */
static int64_t names(const char *t, long from, long to, int kind, char *buf, int size)
{
    long len = 0, next;
    int m;
    item it;
    buf[0] = 0;
    if (size < 2)
        return 0;
    buf[1] = 0;
    for (; from < to; from = next) {
        next = line_end(t, from, to);
        if (parse(t + from, t + next, &it) != kind)
            continue;
        m = it.nlen;
        if (len + m + 2 > size) {
            m = (int)(size - 2 - len);
            if (m > 0) {
                memcpy(buf + len, it.name, m);
                buf[len + m] = buf[len + m + 1] = 0;
            }
            return size - 2;
        }
        memcpy(buf + len, it.name, m);
        len += m;
        buf[len++] = 0;
        buf[len] = 0;
    }
    return len;
}

/* Copies s (n bytes) into buf, cut to size - 1 bytes without splitting a UTF-8 character. */
static int64_t put(char *buf, int size, const char *s, int n)
{
    if (n > size - 1) {
        n = size - 1;
        while (n > 0 && (s[n] & 0xC0) == 0x80)
            n--;
    }
    memcpy(buf, s, n);
    buf[n] = 0;
    return n;
}

int64_t GetPrivateProfileString(const char *sec, const char *key, const char *def, char *buf,
                                int size, const char *file)
{
    char *path, *t;
    long n = 0;
    int64_t r;
    int dn;
    place w;
    item it;
    if (!buf || size <= 0)
        return 0;
    path = fix_path(file);
    pthread_mutex_lock(&ini_lock);
    t = load(path, &n);
    pthread_mutex_unlock(&ini_lock);
    if (!t)
        t = strdup(""), n = 0;
    w = find(t, n, sec, key);
    if (!sec) {
        r = names(t, 0, n, 1, buf, size);
    } else if (!key) {
        r = w.ss < 0 ? names(t, 0, 0, 2, buf, size) : names(t, line_end(t, w.ss, n), w.se, 2, buf, size);
    } else if (w.ks >= 0) {
        parse(t + w.ks, t + w.ke, &it);
        r = put(buf, size, it.val, it.vlen);
    } else {
        def = def ? def : "";
        for (dn = (int)strlen(def); dn > 0 && def[dn - 1] == ' '; dn--)
            ;                           /* Windows drops trailing blanks of the default */
        r = put(buf, size, def, dn);
    }
    free(t);
    free(path);
    return r;
}

/* A NULL key deletes the section, a NULL value deletes the key; otherwise the key is set,
   creating the file and the section when missing. The file is replaced as a whole. */
int64_t WritePrivateProfileString(const char *sec, const char *key, const char *val,
                                  const char *file)
{
    char *path, *t, *tmp;
    const char *eol;
    long n = 0;
    int ok = 1;
    place w;
    FILE *f;
    if (!sec)
        return 0;
    path = fix_path(file);
    pthread_mutex_lock(&ini_lock);
    t = load(path, &n);
    if (!t)
        t = strdup(""), n = 0;
    eol = strstr(t, "\r\n") ? "\r\n" : "\n";
    w = find(t, n, sec, key);
    if ((!key && w.ss < 0) || (key && !val && w.ks < 0))
        goto done;                      /* nothing to delete */
    tmp = malloc(strlen(path) + 32);
    sprintf(tmp, "%s.%d.tmp", path, (int)getpid());
    f = fopen(tmp, "wb");
    if (!f) {
        ok = 0;
        free(tmp);
        goto done;
    }
    if (!key) {
        fwrite(t, 1, w.ss, f);
        fwrite(t + w.se, 1, n - w.se, f);
    } else if (w.ks >= 0) {
        fwrite(t, 1, w.ks, f);
        if (val)
            fprintf(f, "%s=%s%s", key, val, eol);
        fwrite(t + w.ke, 1, n - w.ke, f);
    } else {
        if (w.ss < 0)
            w.ins = n;
        fwrite(t, 1, w.ins, f);
        if (w.ins > 0 && t[w.ins - 1] != '\n')
            fputs(eol, f);
        if (w.ss < 0)
            fprintf(f, "[%s]%s", sec, eol);
        fprintf(f, "%s=%s%s", key, val, eol);
        fwrite(t + w.ins, 1, n - w.ins, f);
    }
    ok = fclose(f) == 0 && rename(tmp, path) == 0;
    if (!ok)
        unlink(tmp);
    free(tmp);
done:
    pthread_mutex_unlock(&ini_lock);
    free(t);
    free(path);
    return ok;
}

/* ---- kernel32: the rest ---- */

static uint32_t exec_state = 0x80000000u;     /* ES_CONTINUOUS */

uint32_t SetThreadExecutionState(uint32_t flags)
{
    uint32_t old = exec_state;
    if (flags & 0x80000000u)
        exec_state = flags;
    return old;
}

int SetDllDirectory(const void *path) { (void)path; return 1; }

/* A standard user lacks the right to set the clock, so Windows answers FALSE; the clock stays. */
int SetLocalTime(const void *st) { (void)st; return 0; }

/* Events: nothing imported can set one, so only the initial state can be waited on. */
typedef struct { int manual, set; } event;

void *CreateEvent(void *sd, int manual, int init, void *name)
{
    event *e = malloc(sizeof *e);
    (void)sd, (void)name;
    e->manual = manual;
    e->set = init;
    return e;
}

int WaitForSingleObject(void *h, int ms)
{
    event *e = h;
    if (e && e->set) {
        e->set = e->manual;
        return 0;                       /* WAIT_OBJECT_0 */
    }
    if (ms == -1)
        for (;;)
            pause();                    /* INFINITE */
    usleep((useconds_t)ms * 1000);
    return 0x102;                       /* WAIT_TIMEOUT */
}

int CloseHandle(void *h) { free(h); return 1; }

/* ---- user32: a desktop with no window of this program's to find or change ---- */

int SetProcessDPIAware(void) { return 1; }
int IsIconic(void *hwnd) { (void)hwnd; return 0; }
int ShowWindowAsync(void *hwnd, int cmd) { (void)hwnd, (void)cmd; return 0; }
int SetForegroundWindow(void *hwnd) { (void)hwnd; return 0; }
void *FindWindow(const void *cls, const void *title) { (void)cls, (void)title; return NULL; }
intptr_t SendMessage(void *hwnd, int msg, intptr_t w, intptr_t l)
{
    (void)hwnd, (void)msg, (void)w, (void)l;
    return 0;
}
int GetWindowLong(void *hwnd, int index) { (void)hwnd, (void)index; return 0; }
int SetWindowLong(void *hwnd, int index, int value) { (void)hwnd, (void)index, (void)value; return 0; }
/* The pointer stays where it is: SetCursorPos fails, mouse_event sends nothing. */
int SetCursorPos(int x, int y) { (void)x, (void)y; return 0; }
void mouse_event(int flags, int dx, int dy, int data, int extra) { (void)flags, (void)dx, (void)dy, (void)data, (void)extra; }
/* No global keyboard hooks on this desktop: SetWindowsHookEx fails (0), so no hook ever runs. */
int SetWindowsHookEx(int id, void *proc, void *inst, int thread) { (void)id, (void)proc, (void)inst, (void)thread; return 0; }
int UnhookWindowsHookEx(int hook) { (void)hook; return 0; }
int CallNextHookEx(int hook, int code, int w, void *l) { (void)hook, (void)code, (void)w, (void)l; return 0; }
int GetKeyboardState(unsigned char *state) { (void)state; return 0; }
int ToAscii(int vk, int scan, const unsigned char *state, void *buf, int flags) { (void)vk, (void)scan, (void)state, (void)buf, (void)flags; return 0; }

/* ---- winmm: no sound is played (PlaySound says FALSE); the volume setting is kept ---- */

static uint32_t volume = 0xFFFFFFFFu;

int PlaySound(const char *sound, void *mod, int flags) { (void)sound, (void)mod, (void)flags; return 0; }
int64_t waveOutSetVolume(uint32_t dev, uint32_t v) { (void)dev; volume = v; return 0; }
int64_t waveOutGetVolume(uint32_t dev, uint32_t *v) { (void)dev; if (v) *v = volume; return 0; }
