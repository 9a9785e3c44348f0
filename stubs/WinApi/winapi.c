/* Stand-in for the Windows API calls SelbeBex makes that Mono lacks: kernel32's private-profile
 * INI calls (GetPrivateProfileStringA, WritePrivateProfileStringA), user32's window calls
 * (ShowWindow, SetForegroundWindow) and the dialog-button captions (LoadLibrary, LoadString).
 * Mono loads it in their place through the dllmaps in SelbeBex.dll.config. The INI calls read
 * and write the real file (Windows paths with '\' are taken as '/'); the window calls keep a
 * table of the shown state of each handle, since there are no Windows windows here. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *unix_path(const char *p)
{
    char *r = strdup(p);
    for (char *c = r; *c; c++)
        if (*c == '\\') *c = '/';
    return r;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Reads the whole file into lines; returns the number of lines (0 if missing). */
static int read_lines(const char *file, char ***lines)
{
    char *path, buf[4096];
    FILE *f;
    int n = 0, cap = 16;
    *lines = malloc(cap * sizeof(char *));
    if (!file) return 0;
    path = unix_path(file);
    f = fopen(path, "r");
    free(path);
    if (!f) return 0;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        if (n == cap) *lines = realloc(*lines, (cap *= 2) * sizeof(char *));
        (*lines)[n++] = strdup(buf);
    }
    fclose(f);
    return n;
}

/* Section header "[name]": returns 1 and copies the name. */
static int is_section(const char *line, char *name, size_t size)
{
    char tmp[4096], *t, *e;
    strncpy(tmp, line, sizeof tmp - 1);
    tmp[sizeof tmp - 1] = 0;
    t = trim(tmp);
    if (*t != '[' || !(e = strchr(t, ']'))) return 0;
    *e = 0;
    snprintf(name, size, "%s", trim(t + 1));
    return 1;
}

/* "key=value" line with the given key: returns a pointer to the value inside line, or NULL. */
static char *key_value(char *line, const char *key)
{
    char *eq = strchr(line, '='), name[4096];
    if (!eq || line[0] == ';') return NULL;
    snprintf(name, sizeof name, "%.*s", (int)(eq - line), line);
    return strcasecmp(trim(name), key) == 0 ? eq + 1 : NULL;
}

/* Finds key in section: sets *sec to the header line (-1 if none), *end to the line after the
 * section's last key line, and returns the key's line or -1. */
static int find(char **lines, int n, const char *section, const char *key, int *sec, int *end)
{
    char name[4096];
    int in = 0;
    *sec = -1;
    *end = n;
    for (int i = 0; i < n; i++) {
        if (is_section(lines[i], name, sizeof name)) {
            if (in) { *end = i; return -1; }
            if (strcasecmp(name, section) == 0) { in = 1; *sec = i; *end = i + 1; }
            continue;
        }
        if (!in) continue;
        if (key && key_value(lines[i], key)) return i;
        if (strspn(lines[i], " \t") < strlen(lines[i])) *end = i + 1;
    }
    return -1;
}

static void free_lines(char **lines, int n)
{
    for (int i = 0; i < n; i++) free(lines[i]);
    free(lines);
}

int GetPrivateProfileStringA(const char *section, const char *key, const char *def,
                             char *ret, int size, const char *file)
{
    char **lines, value[4096];
    int n = read_lines(file, &lines), sec, end, at, len;
    snprintf(value, sizeof value, "%s", def ? def : "");
    if (section && key && (at = find(lines, n, section, key, &sec, &end)) >= 0) {
        char *v = trim(key_value(lines[at], key));
        len = strlen(v);
        if (len >= 2 && (v[0] == '"' || v[0] == '\'') && v[len - 1] == v[0]) {
            v[len - 1] = 0;
            v++;
        }
        snprintf(value, sizeof value, "%s", v);
    }
    free_lines(lines, n);
    if (size <= 0) return 0;
    len = strlen(value);
    if (len > size - 1) len = size - 1;
    memcpy(ret, value, len);
    ret[len] = 0;
    return len;
}

int WritePrivateProfileStringA(const char *section, const char *key, const char *value,
                               const char *file)
{
    char **lines, *path, line[8192];
    int n, sec, end, at, out = 0;
    FILE *f;
    if (!section || !file) return 0;
    n = read_lines(file, &lines);
    at = find(lines, n, section, key, &sec, &end);
    if (key && value) snprintf(line, sizeof line, "%s=%s", key, value);
    path = unix_path(file);
    f = fopen(path, "w");
    free(path);
    if (!f) { free_lines(lines, n); return 0; }
    for (int i = 0; i < n; i++) {
        if (!key && sec >= 0 && i >= sec && i < end) continue;      /* key NULL: drop section */
        if (i == at) {                                                /* key found */
            if (value) fprintf(f, "%s\r\n", line);                    /* value NULL: drop key */
            continue;
        }
        if (i == end && at < 0 && sec >= 0 && key && value) { fprintf(f, "%s\r\n", line); out = 1; }
        fprintf(f, "%s\r\n", lines[i]);
    }
    if (key && value && at < 0 && !out) {
        if (sec < 0) fprintf(f, "[%s]\r\n", section);
        fprintf(f, "%s\r\n", line);
    }
    fclose(f);
    free_lines(lines, n);
    return 1;
}

/* user32 window calls: the shown state of each handle (SW_HIDE = 0) and the foreground one. */
#define MAX_WINDOWS 256
static struct { int hwnd, cmd; } windows[MAX_WINDOWS];
static int window_count, foreground;

int ShowWindow(int hwnd, int cmd)
{
    int i, was_visible = 1;
    for (i = 0; i < window_count && windows[i].hwnd != hwnd; i++) ;
    if (i == window_count) {
        if (window_count == MAX_WINDOWS) return 0;
        windows[window_count++].hwnd = hwnd;
    } else {
        was_visible = windows[i].cmd != 0;
    }
    windows[i].cmd = cmd;
    return was_visible;
}

int SetForegroundWindow(int hwnd)
{
    foreground = hwnd;
    return hwnd != 0;
}

/* Test hook: the last ShowWindow command given to a handle (-1 if never), and the foreground. */
int StandInWindowState(int hwnd)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd) return windows[i].cmd;
    return -1;
}

int StandInForegroundWindow(void) { return foreground; }

/* user32's dialog-button captions (string IDs 800-806: OK, Cancel, Abort, Retry, Ignore, Yes,
 * No), asked for through LoadLibrary(user32) + LoadString. */
void *LoadLibrary(const char *name) { (void)name; return (void *)1; }

int LoadString(void *module, unsigned int id, char *buffer, int max)
{
    static const char *captions[] = { "OK", "Cancel", "&Abort", "&Retry", "&Ignore", "&Yes", "&No" };
    int len;
    (void)module;
    if (id < 800 || id > 806 || max <= 0) return 0;
    len = snprintf(buffer, max, "%s", captions[id - 800]);
    return len < max ? len : max - 1;
}
