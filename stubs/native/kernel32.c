// Stands in for Windows kernel32: the profile (INI file) calls, FormatMessage from the system table, CloseHandle.
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *buf, **ln; int n; } ini;

// Windows takes '\' as a separator too.
static FILE *open_ini(const char *file, const char *mode)
{
    char p[4096];
    snprintf(p, sizeof p, "%s", file);
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    return fopen(p, mode);
}

// Lines of the file (a missing file has none); -1 when it cannot be read.
static int load(const char *file, ini *t)
{
    FILE *f = file ? open_ini(file, "rb") : NULL;
    long n;
    t->n = 0; t->buf = NULL; t->ln = NULL;
    if (!f) return file && errno == ENOENT ? 0 : -1;
    fseek(f, 0, SEEK_END); n = ftell(f); rewind(f);
    t->buf = malloc(n + 1); n = fread(t->buf, 1, n, f); t->buf[n] = 0; fclose(f);
    t->ln = malloc((n + 1) * sizeof(char *));
    for (char *c = t->buf + (strncmp(t->buf, "\xEF\xBB\xBF", 3) ? 0 : 3); *c;)
    {
        t->ln[t->n++] = c; c += strcspn(c, "\n");
        if (*c) *c++ = 0;
    }
    return t->n;
}

// Whether [a,b), trimmed, is s ignoring case.
static int eqn(const char *a, const char *b, const char *s)
{
    while (a < b && isspace((unsigned char)*a)) a++;
    while (b > a && isspace((unsigned char)b[-1])) b--;
    return strlen(s) == (size_t)(b - a) && !strncasecmp(a, s, b - a);
}

// 1: the header of section sec, 0: another header, -1: no header.
static int header(const char *l, const char *sec)
{
    const char *e;
    l += strspn(l, " \t");
    return *l != '[' || !(e = strchr(l, ']')) ? -1 : eqn(l + 1, e, sec);
}

// The raw value when line l sets key, else NULL.
static const char *keyval(const char *l, const char *key)
{
    const char *e = strchr(l, '=');
    return e && eqn(l, e, key) ? e + 1 : NULL;
}

// s: header line of sec (-1 if none), e: line after the section, k: line of key in it (-1 if none).
static void scan(ini *t, const char *sec, const char *key, int *s, int *e, int *k)
{
    *s = *k = -1; *e = t->n;
    for (int i = 0; i < t->n; i++)
    {
        int h = header(t->ln[i], sec);
        if (h >= 0 && *s >= 0) { *e = i; break; }
        if (h == 1) *s = i;
        else if (*s >= 0 && *k < 0 && key && keyval(t->ln[i], key)) *k = i;
    }
}

static void done(ini *t) { free(t->buf); free(t->ln); }

long GetPrivateProfileString(const char *sec, const char *key, const char *def, char *out, int size, const char *file)
{
    ini t;
    int s, e, k = -1;
    char *v, *w;
    size_t n;
    if (!out || size <= 0) return 0;
    if (load(file, &t) > 0 && sec && key) scan(&t, sec, key, &s, &e, &k);
    v = strdup(k >= 0 ? keyval(t.ln[k], key) : def ? def : "");
    done(&t);
    for (w = v + strlen(v); w > v && isspace((unsigned char)w[-1]);) *--w = 0;
    for (w = v; isspace((unsigned char)*w);) w++;
    n = strlen(w);
    if (k >= 0 && n >= 2 && (*w == '"' || *w == '\'') && w[n - 1] == *w) { w++; n -= 2; }
    if (n > (size_t)size - 1)
        for (n = size - 1; n && (w[n] & 0xC0) == 0x80;) n--;  // not inside a UTF-8 character
    memcpy(out, w, n); out[n] = 0;
    free(v);
    return n;
}

int GetPrivateProfileInt(const char *sec, const char *key, int def, const char *file)
{
    char b[64];
    if (!GetPrivateProfileString(sec, key, "", b, sizeof b, file)) return def;
    return strncasecmp(b, "0x", 2) ? strtol(b, NULL, 10) : strtol(b + 2, NULL, 16);
}

// A null key deletes the section, a null value the key; a missing file or section is created.
long WritePrivateProfileString(const char *sec, const char *key, const char *val, const char *file)
{
    ini t;
    int s, e, k, j, i;
    FILE *f;
    if (!sec || load(file, &t) < 0) return 0;
    scan(&t, sec, key, &s, &e, &k);
    for (j = e; s >= 0 && j - 1 > s && strspn(t.ln[j - 1], " \t\r") == strlen(t.ln[j - 1]);) j--;
    if (!(f = open_ini(file, "w"))) { done(&t); return 0; }
    for (i = 0; i <= t.n; i++)
    {
        if (i == j && s >= 0 && k < 0 && key && val) fprintf(f, "%s=%s\n", key, val);
        if (i == t.n) break;
        if (!key && s >= 0 && i >= s && i < e) continue;
        if (i == k) { if (val) fprintf(f, "%s=%s\n", key, val); continue; }
        fprintf(f, "%s\n", t.ln[i]);
    }
    if (s < 0 && key && val) fprintf(f, "[%s]\n%s=%s\n", sec, key, val);
    done(&t);
    return fclose(f) == 0;
}

// From the system table only (FORMAT_MESSAGE_FROM_SYSTEM); FORMAT_MESSAGE_ALLOCATE_BUFFER hands back a
// malloc'ed text, which the .NET marshaller of `ref string` frees. Unknown codes give 0, as on Windows.
int FormatMessage(int flags, void **src, int id, int lang, char **buf, int size, void **args)
{
    const char *m = strerror(id);
    if (!(flags & 0x1000) || !strerrorname_np(id)) return 0;
    if (flags & 0x100) *buf = strdup(m);
    else snprintf((char *)buf, size, "%s", m);
    return strlen(m);
}

int CloseHandle(void *h) { return 1; }
