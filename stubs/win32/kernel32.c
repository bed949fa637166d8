/*
 * Stand-in for the Windows DLL kernel32.dll, built as libkernel32.so for Mono on Linux.
 * It holds only the kernel32 functions the project calls on a path that runs here:
 *
 *   GetPrivateProfileString / GetPrivateProfileStringW   (004 IniFile.cs, 005 Global.cs IniFile: plain
 *   WritePrivateProfileString / WritePrivateProfileStringW name, UTF-8; 006 SaveReportSettings.cs:
 *                                                          CharSet.Unicode, W entry, UTF-16)
 *   SetThreadExecutionState                               (005 ThreadExecutionState.cs)
 *   GetCurrentThreadId                                    (001 COMWrapper NativeMethod, COM server loop)
 *
 * The INI functions do the real work on files, with the Windows semantics the callers rely on:
 * - paths arrive as written by the C# code: '\' becomes '/', a drive prefix "X:" is dropped (as
 *   MONO_IOMAP does for managed code); a bare file name (no separator) lives in the "Windows
 *   directory", here $WINDIR if set, else the current directory. No case folding (like Mono).
 * - sections and keys match case-insensitively; the first matching section/key wins; lines starting
 *   with ';' are comments; whitespace around names and values is ignored; a value in matching
 *   quotes ("..." or '...') is returned without them.
 * - read: missing file/section/key -> the default (trailing blanks removed, NULL = ""); the value is
 *   truncated to size-1 characters; the return value is the number of characters copied (without
 *   the terminating NUL). The callers always name a section and a key.
 * - write: creates the file, the section (appended at the end) and the key (after the last line of
 *   its section); replaces an existing key's value. Other lines are kept byte for byte.
 * - encoding: the file's own encoding is kept: UTF-16LE with BOM (what the C# code creates with
 *   Encoding.Unicode before the first write), UTF-8 with BOM, or no BOM = the
 *   "ANSI" code page, which is UTF-8 here (a new file is written that way, as Windows writes a new
 *   file in ANSI). The plain-name (A) functions take and give UTF-8, the W functions UTF-16.
 *   Line ends: those of the file (CRLF for a new file).
 * - one process-wide mutex plus flock() on the file (shared to read, exclusive to write), so
 *   readers in other processes using this stand-in never see a half-written file.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <locale.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <sys/syscall.h>
#include <unistd.h>
#include <wctype.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t WCHAR;

/* ------------------------------------------------------------------------------------------ */
/* UTF-8 / UTF-16 helpers                                                                      */

/* Decodes one code point at s (len bytes left); invalid bytes decode as Latin-1 (one byte). */
static uint32_t utf8_next(const unsigned char *s, size_t len, size_t *used)
{
    uint32_t c = s[0];
    size_t n = 0;
    if (c < 0x80) { *used = 1; return c; }
    if (c >= 0xC2 && c <= 0xDF) { n = 1; c &= 0x1F; }
    else if (c >= 0xE0 && c <= 0xEF) { n = 2; c &= 0x0F; }
    else if (c >= 0xF0 && c <= 0xF4) { n = 3; c &= 0x07; }
    else { *used = 1; return s[0]; }
    if (n >= len) { *used = 1; return s[0]; }
    for (size_t i = 1; i <= n; i++) {
        if ((s[i] & 0xC0) != 0x80) { *used = 1; return s[0]; }
        c = (c << 6) | (s[i] & 0x3F);
    }
    if ((n == 2 && c < 0x800) || (n == 3 && (c < 0x10000 || c > 0x10FFFF)) || (c >= 0xD800 && c <= 0xDFFF)) {
        *used = 1; return s[0];
    }
    *used = n + 1;
    return c;
}

static size_t utf8_put(char *out, uint32_t c)
{
    if (c < 0x80) { out[0] = (char)c; return 1; }
    if (c < 0x800) { out[0] = (char)(0xC0 | (c >> 6)); out[1] = (char)(0x80 | (c & 0x3F)); return 2; }
    if (c < 0x10000) {
        out[0] = (char)(0xE0 | (c >> 12)); out[1] = (char)(0x80 | ((c >> 6) & 0x3F));
        out[2] = (char)(0x80 | (c & 0x3F)); return 3;
    }
    out[0] = (char)(0xF0 | (c >> 18)); out[1] = (char)(0x80 | ((c >> 12) & 0x3F));
    out[2] = (char)(0x80 | ((c >> 6) & 0x3F)); out[3] = (char)(0x80 | (c & 0x3F)); return 4;
}

/* UTF-16LE (count units, or NUL-terminated when count == (size_t)-1) -> UTF-8. */
static char *utf16_to_utf8(const void *src, size_t count)
{
    const unsigned char *b = src;
    if (!src) return NULL;
    if (count == (size_t)-1) {
        const WCHAR *w = src;
        for (count = 0; w[count]; count++) {}
    }
    char *out = malloc(count * 3 + 1), *p = out;
    if (!out) return NULL;
    for (size_t i = 0; i < count; i++) {
        uint32_t c = (uint32_t)(b[2 * i] | b[2 * i + 1] << 8);
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < count) {
            uint32_t d = (uint32_t)(b[2 * i + 2] | b[2 * i + 3] << 8);
            if (d >= 0xDC00 && d <= 0xDFFF) { c = 0x10000 + ((c - 0xD800) << 10) + (d - 0xDC00); i++; }
            else c = 0xFFFD;
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        p += utf8_put(p, c);
    }
    *p = 0;
    return out;
}

/* UTF-8 (len bytes) -> UTF-16 units in native order; *outlen = units (no NUL counted). */
static WCHAR *utf8_to_utf16(const char *s, size_t len, size_t *outlen)
{
    WCHAR *out = malloc((len + 1) * sizeof(WCHAR));
    size_t n = 0, i = 0, used;
    if (!out) return NULL;
    while (i < len) {
        uint32_t c = utf8_next((const unsigned char *)s + i, len - i, &used);
        i += used;
        if (c >= 0x10000) { c -= 0x10000; out[n++] = (WCHAR)(0xD800 + (c >> 10)); out[n++] = (WCHAR)(0xDC00 + (c & 0x3FF)); }
        else out[n++] = (WCHAR)c;
    }
    out[n] = 0;
    *outlen = n;
    return out;
}

/* ------------------------------------------------------------------------------------------ */
/* Case-insensitive comparison (Windows compares profile names without regard to case)         */

static locale_t ci_locale;
static pthread_once_t ci_once = PTHREAD_ONCE_INIT;
static void ci_init(void) { ci_locale = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0); }

static uint32_t fold(uint32_t c)
{
    if (c < 0x80) return (c >= 'A' && c <= 'Z') ? c + 32 : c;
    if (ci_locale) return (uint32_t)towlower_l((wint_t)c, ci_locale);
    return c;
}

static int name_eq(const char *a, size_t alen, const char *b, size_t blen)
{
    size_t i = 0, j = 0, ua, ub;
    pthread_once(&ci_once, ci_init);
    while (i < alen && j < blen) {
        uint32_t ca = utf8_next((const unsigned char *)a + i, alen - i, &ua);
        uint32_t cb = utf8_next((const unsigned char *)b + j, blen - j, &ub);
        if (fold(ca) != fold(cb)) return 0;
        i += ua; j += ub;
    }
    return i == alen && j == blen;
}

/* ------------------------------------------------------------------------------------------ */
/* The INI file in memory: its lines (UTF-8, without line ends), its encoding and line end      */

enum { ENC_ANSI, ENC_UTF8_BOM, ENC_UTF16LE };

typedef struct {
    char **line;
    size_t n, cap;
    int enc;
    const char *eol;
} ini_t;

static int is_blank(char c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\v' || c == '\f'; }

static void trim(const char **s, size_t *len)
{
    while (*len && is_blank(**s)) { (*s)++; (*len)--; }
    while (*len && is_blank((*s)[*len - 1])) (*len)--;
}

static void ini_free(ini_t *ini)
{
    for (size_t i = 0; i < ini->n; i++) free(ini->line[i]);
    free(ini->line);
    memset(ini, 0, sizeof *ini);
}

static int ini_insert(ini_t *ini, size_t at, char *text)
{
    if (!text) return 0;
    if (ini->n == ini->cap) {
        size_t cap = ini->cap ? ini->cap * 2 : 16;
        char **l = realloc(ini->line, cap * sizeof *l);
        if (!l) { free(text); return 0; }
        ini->line = l; ini->cap = cap;
    }
    memmove(ini->line + at + 1, ini->line + at, (ini->n - at) * sizeof *ini->line);
    ini->line[at] = text;
    ini->n++;
    return 1;
}

/* Parses the raw file bytes. */
static int ini_parse(ini_t *ini, const unsigned char *data, size_t len)
{
    char *text;
    memset(ini, 0, sizeof *ini);
    ini->eol = "\r\n";
    if (len >= 2 && data[0] == 0xFF && data[1] == 0xFE) {
        ini->enc = ENC_UTF16LE; text = utf16_to_utf8(data + 2, (len - 2) / 2);
    } else {
        size_t skip = (len >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF) ? 3 : 0;
        ini->enc = skip ? ENC_UTF8_BOM : ENC_ANSI;
        text = malloc(len - skip + 1);
        if (text) { memcpy(text, data + skip, len - skip); text[len - skip] = 0; }
    }
    if (!text) return 0;
    size_t tlen = strlen(text);
    int saw_lf = 0, saw_crlf = 0;
    for (size_t start = 0; start < tlen;) {
        size_t end = start;
        while (end < tlen && text[end] != '\n') end++;
        size_t l = end - start;
        if (end < tlen) { if (l && text[end - 1] == '\r') { saw_crlf = 1; l--; } else saw_lf = 1; }
        char *line = malloc(l + 1);
        if (!line) { free(text); ini_free(ini); return 0; }
        memcpy(line, text + start, l); line[l] = 0;
        if (!ini_insert(ini, ini->n, line)) { free(text); ini_free(ini); return 0; }
        start = end + 1;
    }
    if (saw_lf && !saw_crlf) ini->eol = "\n";
    free(text);
    return 1;
}

/* Encodes the lines back in the file's encoding; returns malloc'd bytes. */
static unsigned char *ini_serialize(const ini_t *ini, size_t *outlen)
{
    size_t total = 0, el = strlen(ini->eol);
    for (size_t i = 0; i < ini->n; i++) total += strlen(ini->line[i]) + el;
    char *text = malloc(total + 1), *p = text;
    if (!text) return NULL;
    for (size_t i = 0; i < ini->n; i++) {
        size_t l = strlen(ini->line[i]);
        memcpy(p, ini->line[i], l); p += l;
        memcpy(p, ini->eol, el); p += el;
    }
    *p = 0;
    unsigned char *out;
    if (ini->enc == ENC_UTF16LE) {
        size_t n;
        WCHAR *w = utf8_to_utf16(text, total, &n);
        free(text);
        if (!w) return NULL;
        out = malloc(2 + 2 * n);
        if (!out) { free(w); return NULL; }
        out[0] = 0xFF; out[1] = 0xFE;
        for (size_t i = 0; i < n; i++) {
            out[2 + 2 * i] = (unsigned char)(w[i] & 0xFF);
            out[3 + 2 * i] = (unsigned char)(w[i] >> 8);
        }
        free(w);
        *outlen = 2 + 2 * n;
        return out;
    }
    size_t bom = ini->enc == ENC_UTF8_BOM ? 3 : 0;
    out = malloc(bom + total + 1);
    if (!out) { free(text); return NULL; }
    if (bom) { out[0] = 0xEF; out[1] = 0xBB; out[2] = 0xBF; }
    memcpy(out + bom, text, total);
    free(text);
    *outlen = bom + total;
    return out;
}

/* Line classification. Section header: '[' name ']' (name trimmed). */
static int line_section(const char *line, const char **name, size_t *nlen)
{
    const char *s = line;
    while (is_blank(*s)) s++;
    if (*s != '[') return 0;
    const char *close = strrchr(s, ']');
    if (!close) return 0;
    *name = s + 1; *nlen = (size_t)(close - s - 1);
    trim(name, nlen);
    return 1;
}

/* Key line: name [= value]. Blank lines and ';' comments are not keys. */
static int line_key(const char *line, const char **name, size_t *nlen, const char **val, size_t *vlen)
{
    const char *s = line;
    size_t l = strlen(s);
    trim(&s, &l);
    if (!l || *s == ';') return 0;
    const char *eq = memchr(s, '=', l);
    if (eq) {
        *name = s; *nlen = (size_t)(eq - s); trim(name, nlen);
        *val = eq + 1; *vlen = l - (size_t)(eq + 1 - s); trim(val, vlen);
    } else {
        *name = s; *nlen = l; *val = NULL; *vlen = 0;
    }
    return 1;
}

/* Finds the section; *end = index after its last line (next header or EOF). -1 if missing. */
static long find_section(const ini_t *ini, const char *sec, size_t *end)
{
    size_t slen = strlen(sec);
    const char *trimmed = sec;
    trim(&trimmed, &slen);
    for (size_t i = 0; i < ini->n; i++) {
        const char *nm; size_t nl;
        if (line_section(ini->line[i], &nm, &nl) && name_eq(nm, nl, trimmed, slen)) {
            size_t j = i + 1;
            while (j < ini->n && !line_section(ini->line[j], &nm, &nl)) j++;
            *end = j;
            return (long)i;
        }
    }
    return -1;
}

static long find_key(const ini_t *ini, size_t from, size_t to, const char *key,
                     const char **val, size_t *vlen)
{
    size_t klen = strlen(key);
    const char *k = key;
    trim(&k, &klen);
    for (size_t i = from; i < to; i++) {
        const char *nm, *v; size_t nl, vl;
        if (line_key(ini->line[i], &nm, &nl, &v, &vl) && name_eq(nm, nl, k, klen)) {
            if (val) { *val = v; *vlen = vl; }
            return (long)i;
        }
    }
    return -1;
}

/* ------------------------------------------------------------------------------------------ */
/* Paths and file access                                                                       */

static pthread_mutex_t profile_lock = PTHREAD_MUTEX_INITIALIZER;

static char *map_path(const char *path)
{
    if (!path || !*path) return NULL;
    if (((path[0] >= 'A' && path[0] <= 'Z') || (path[0] >= 'a' && path[0] <= 'z')) && path[1] == ':')
        path += 2;
    size_t len = strlen(path);
    char *p = malloc(len + 1);
    if (!p) return NULL;
    for (size_t i = 0; i <= len; i++) p[i] = path[i] == '\\' ? '/' : path[i];
    if (!strchr(p, '/')) {
        const char *windir = getenv("WINDIR");
        if (windir && *windir) {
            char *q = malloc(strlen(windir) + len + 2);
            if (!q) { free(p); return NULL; }
            strcpy(q, windir); strcat(q, "/"); strcat(q, p);
            free(p);
            return q;
        }
    }
    return p;
}

static unsigned char *read_fd(int fd, size_t *len)
{
    size_t cap = 4096, n = 0;
    unsigned char *buf = malloc(cap);
    if (!buf) return NULL;
    if (lseek(fd, 0, SEEK_SET) < 0) { free(buf); return NULL; }
    for (;;) {
        if (n == cap) {
            unsigned char *b = realloc(buf, cap *= 2);
            if (!b) { free(buf); return NULL; }
            buf = b;
        }
        ssize_t r = read(fd, buf + n, cap - n);
        if (r < 0) { if (errno == EINTR) continue; free(buf); return NULL; }
        if (r == 0) break;
        n += (size_t)r;
    }
    *len = n;
    return buf;
}

/* Loads the file (shared lock). Missing file -> empty ini, returns 1. */
static int load_file(const char *path, ini_t *ini)
{
    int fd = open(path, O_RDONLY | O_CLOEXEC);
    if (fd < 0) {
        memset(ini, 0, sizeof *ini);
        ini->eol = "\r\n";
        return errno == ENOENT || errno == ENOTDIR;
    }
    flock(fd, LOCK_SH);
    size_t len = 0;
    unsigned char *data = read_fd(fd, &len);
    flock(fd, LOCK_UN);
    close(fd);
    if (!data) return 0;
    int ok = ini_parse(ini, data, len);
    free(data);
    return ok;
}

/* ------------------------------------------------------------------------------------------ */
/* Read                                                                                        */

/* The value of section/key (UTF-8, malloc'd, *len bytes), else the default; NULL on error. */
static char *profile_get(const char *section, const char *key, const char *def, const char *rawpath, size_t *len)
{
    char *path = map_path(rawpath);
    ini_t ini;
    int loaded;
    pthread_mutex_lock(&profile_lock);
    loaded = path && load_file(path, &ini);
    pthread_mutex_unlock(&profile_lock);
    free(path);
    if (!loaded) memset(&ini, 0, sizeof ini);

    size_t end;
    const char *v = NULL; size_t vl = 0;
    long s = find_section(&ini, section, &end);
    long k = s >= 0 ? find_key(&ini, (size_t)s + 1, end, key, &v, &vl) : -1;
    if (k >= 0) {
        if (!v) { v = ""; vl = 0; }
        if (vl >= 2 && (v[0] == '"' || v[0] == '\'') && v[vl - 1] == v[0]) { v++; vl -= 2; }
    } else {
        v = def ? def : "";
        vl = strlen(v);
        while (vl && v[vl - 1] == ' ') vl--;
    }
    char *out = malloc(vl + 1);
    if (out) { memcpy(out, v, vl); out[vl] = 0; *len = vl; }
    ini_free(&ini);
    return out;
}

/* Copies a value of `usz`-byte units into buf (size units) with the Windows truncation rule.
 * cut() gives how many units may be taken without splitting a character. */
static size_t cut_utf8(const void *s, size_t max)
{
    const unsigned char *b = s;
    size_t n = max;
    while (n > 0 && (b[n] & 0xC0) == 0x80) n--;  /* b[n] is the first unit not taken */
    return n;
}

static size_t cut_utf16(const void *s, size_t max)
{
    const WCHAR *w = s;
    if (max > 0 && w[max - 1] >= 0xD800 && w[max - 1] <= 0xDBFF) return max - 1;
    return max;
}

static uint32_t copy_out(const void *item, size_t n, void *buf, uint32_t size, size_t usz,
                         size_t (*cut)(const void *, size_t))
{
    if (!buf || size == 0) return 0;
    if (n > size - 1) n = cut(item, size - 1);
    memcpy(buf, item, n * usz);
    memset((unsigned char *)buf + n * usz, 0, usz);
    return (uint32_t)n;
}

EXPORT uint32_t GetPrivateProfileString(const char *section, const char *key, const char *def,
                                        char *buf, uint32_t size, const char *path)
{
    size_t len;
    char *v = profile_get(section, key, def, path, &len);
    uint32_t ret = 0;
    if (v) ret = copy_out(v, len, buf, size, 1, cut_utf8);
    else if (buf && size) buf[0] = 0;
    free(v);
    return ret;
}

EXPORT uint32_t GetPrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *def,
                                         WCHAR *buf, uint32_t size, const WCHAR *path)
{
    char *s = utf16_to_utf8(section, (size_t)-1), *k = utf16_to_utf8(key, (size_t)-1);
    char *d = utf16_to_utf8(def, (size_t)-1), *p = utf16_to_utf8(path, (size_t)-1);
    size_t len, wl;
    uint32_t ret = 0;
    char *v = profile_get(s, k, d, p, &len);
    WCHAR *w = v ? utf8_to_utf16(v, len, &wl) : NULL;
    free(s); free(k); free(d); free(p); free(v);
    if (w) ret = copy_out(w, wl, buf, size, sizeof(WCHAR), cut_utf16);
    else if (buf && size) buf[0] = 0;
    free(w);
    return ret;
}

/* ------------------------------------------------------------------------------------------ */
/* Write                                                                                       */

static char *make_key_line(const char *name, size_t nlen, const char *value)
{
    while (is_blank(*value)) value++;
    size_t vl = strlen(value);
    char *l = malloc(nlen + 1 + vl + 1);
    if (!l) return NULL;
    memcpy(l, name, nlen); l[nlen] = '='; memcpy(l + nlen + 1, value, vl + 1);
    return l;
}

/* Returns 1 if the ini changed, 0 if not, -1 on error. */
static int profile_apply(ini_t *ini, const char *section, const char *key, const char *value)
{
    size_t end;
    long s = find_section(ini, section, &end);
    const char *k = key; size_t kl = strlen(key);
    trim(&k, &kl);
    long at = s >= 0 ? find_key(ini, (size_t)s + 1, end, key, NULL, NULL) : -1;
    if (at >= 0) {                              /* replace; keep the key's spelling in the file */
        const char *nm, *v; size_t nl, vl;
        line_key(ini->line[at], &nm, &nl, &v, &vl);
        char *l = make_key_line(nm, nl, value);
        if (!l) return -1;
        if (!strcmp(l, ini->line[at])) { free(l); return 0; }
        free(ini->line[at]);
        ini->line[at] = l;
        return 1;
    }
    if (s < 0) {                                /* new section at the end of the file */
        const char *sn = section; size_t sl = strlen(section);
        trim(&sn, &sl);
        char *h = malloc(sl + 3);
        if (!h) return -1;
        h[0] = '['; memcpy(h + 1, sn, sl); h[sl + 1] = ']'; h[sl + 2] = 0;
        if (!ini_insert(ini, ini->n, h)) return -1;
        s = (long)ini->n - 1;
        end = ini->n;
    }
    size_t pos = end;                           /* after the section's last non-blank line */
    while (pos > (size_t)s + 1) {
        const char *t = ini->line[pos - 1]; size_t tl = strlen(t);
        trim(&t, &tl);
        if (tl) break;
        pos--;
    }
    return ini_insert(ini, pos, make_key_line(k, kl, value)) ? 1 : -1;
}

static long profile_set(const char *section, const char *key, const char *value, const char *rawpath)
{
    char *path = map_path(rawpath);
    if (!path) { errno = EINVAL; return 0; }
    long ok = 0;
    pthread_mutex_lock(&profile_lock);
    int fd = open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd < 0) goto out;
    flock(fd, LOCK_EX);
    size_t len = 0;
    unsigned char *data = read_fd(fd, &len);
    ini_t ini;
    if (data && ini_parse(&ini, data, len)) {
        int changed = profile_apply(&ini, section, key, value);
        if (changed == 0) ok = 1;
        else if (changed > 0) {
            size_t olen;
            unsigned char *bytes = ini_serialize(&ini, &olen);
            if (bytes) {
                size_t done = 0;
                ok = ftruncate(fd, 0) == 0;
                while (ok && done < olen) {
                    ssize_t w = pwrite(fd, bytes + done, olen - done, (off_t)done);
                    if (w < 0 && errno == EINTR) continue;
                    if (w <= 0) ok = 0; else done += (size_t)w;
                }
                free(bytes);
            }
        }
        ini_free(&ini);
    }
    free(data);
    flock(fd, LOCK_UN);
    close(fd);
out:
    pthread_mutex_unlock(&profile_lock);
    free(path);
    return ok;
}

/* BOOL on Windows; returned as a full-width long because the callers declare `long`. */
EXPORT long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    return profile_set(section, key, value, path);
}

EXPORT long WritePrivateProfileStringW(const WCHAR *section, const WCHAR *key, const WCHAR *value, const WCHAR *path)
{
    char *s = utf16_to_utf8(section, (size_t)-1), *k = utf16_to_utf8(key, (size_t)-1);
    char *v = utf16_to_utf8(value, (size_t)-1), *p = utf16_to_utf8(path, (size_t)-1);
    long ok = profile_set(s, k, v, p);
    free(s); free(k); free(v); free(p);
    return ok;
}

/* ------------------------------------------------------------------------------------------ */
/* Threads and power                                                                           */

#define ES_SYSTEM_REQUIRED   0x00000001u
#define ES_DISPLAY_REQUIRED  0x00000002u
#define ES_USER_PRESENT      0x00000004u
#define ES_AWAYMODE_REQUIRED 0x00000040u
#define ES_CONTINUOUS        0x80000000u

/* Records the calling thread's requirement and returns the previous one, as Windows does; there is
 * no power manager to tell here. ES_CONTINUOUS keeps the new state until the next ES_CONTINUOUS
 * call; without it the call only resets the idle timer. Unknown flags fail with NULL (0). */
static __thread uint32_t execution_state = ES_CONTINUOUS;

EXPORT uint32_t SetThreadExecutionState(uint32_t flags)
{
    if (flags & ~(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED | ES_USER_PRESENT | ES_AWAYMODE_REQUIRED | ES_CONTINUOUS))
        return 0;
    uint32_t previous = execution_state;
    if (flags & ES_CONTINUOUS) execution_state = flags;
    return previous;
}

/* The kernel thread id; libuser32.so's PostThreadMessage/GetMessage use the same numbering. */
EXPORT uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}
