/* Stand-in for Windows' kernel32 GetPrivateProfileString / WritePrivateProfileString, which
   009 BD/IniFiles.cs calls through [DllImport("kernel32")]. 011_BD/BD.csproj builds it to libkernel32.so
   beside the outputs. Windows INI rules: sections and keys case-insensitive, the default when missing,
   file/section/key made on write (a key keeps its line and spelling, a new one goes at the end of its
   section), a NULL value deletes the key. '\' in the path is a separator (MONO_IOMAP does not reach
   native code). Strings are UTF-8, as Mono marshals char* on Linux. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *unix_path(const char *file)
{
    char *path = strdup(file), *c;
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return path;
}

/* The whole file, NUL-terminated ("" when it does not exist). */
static char *load(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    long n = 0;
    char *t;
    if (f && fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) < 0)
        n = 0;
    t = malloc(n + 1);
    *len = 0;
    if (f) {
        rewind(f);
        *len = fread(t, 1, n, f);
        fclose(f);
    }
    t[*len] = 0;
    return t;
}

static void trim(const char **b, const char **e)
{
    while (*b < *e && isspace((unsigned char)**b)) (*b)++;
    while (*e > *b && isspace((unsigned char)(*e)[-1])) (*e)--;
}

/* [b, e) without surrounding blanks equals name, ignoring case. */
static int same(const char *b, const char *e, const char *name)
{
    trim(&b, &e);
    return (size_t)(e - b) == strlen(name) && strncasecmp(b, name, e - b) == 0;
}

/* Looks for key in the first [section] of t. Returns 0: no section; 1: section without the key,
   *at = end of its last non-blank line; 2: key found, its line is [*at, *end) and its value
   [*val, *val + *vlen). */
static int find(const char *t, const char *section, const char *key,
                size_t *at, size_t *end, const char **val, size_t *vlen)
{
    int in = 0;
    size_t pos = 0, next;
    while (t[pos]) {
        const char *nl = strchr(t + pos, '\n'), *b = t + pos, *e, *c;
        next = nl ? (size_t)(nl - t) + 1 : pos + strlen(t + pos);
        e = t + next;
        trim(&b, &e);
        if (b < e && *b == '[') {
            if (in)
                return 1;
            c = memchr(b, ']', e - b);
            if ((in = c && same(b + 1, c, section)))
                *at = next;
        } else if (in && b < e) {
            *at = next;
            c = memchr(b, '=', e - b);
            if (c && same(b, c, key)) {
                *end = next;
                *at = pos;
                *val = c + 1;
                trim(val, &e);
                *vlen = e - *val;
                return 2;
            }
        }
        pos = next;
    }
    return in;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char *path = unix_path(file);
    size_t len, at, end, n;
    char *t = load(path, &len);
    const char *val = def ? def : "";
    if (find(t, section, key, &at, &end, &val, &n) != 2)
        for (n = strlen(val); n && val[n - 1] == ' '; n--);
    if (size > 0) {
        if (n > (size_t)size - 1)
            for (n = size - 1; n && (val[n] & 0xC0) == 0x80; n--); /* don't cut a UTF-8 character */
        memcpy(ret, val, n);
        ret[n] = 0;
    } else
        n = 0;
    free(t);
    free(path);
    return (int)n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char *path = unix_path(file);
    size_t len, at = 0, end = 0, n;
    char *t = load(path, &len);
    const char *old;
    int found = find(t, section, key, &at, &end, &old, &n), ok = !val && found != 2;
    FILE *f = (val || found == 2) ? fopen(path, "wb") : NULL;
    if (f) {
        if (found == 0) {
            at = end = len;
        } else if (found == 1) {
            end = at;
        }
        fwrite(t, 1, at, f);
        if (at && t[at - 1] != '\n' && val)
            fputs("\r\n", f);
        if (found == 0 && val)
            fprintf(f, "[%s]\r\n", section);
        if (val && found == 2) /* keep the key as the file spells it */
            fprintf(f, "%.*s=%s\r\n", (int)((char *)memchr(t + at, '=', end - at) - (t + at)), t + at, val);
        else if (val)
            fprintf(f, "%s=%s\r\n", key, val);
        fputs(t + end, f);
        ok = fclose(f) == 0;
    }
    free(t);
    free(path);
    return ok;
}
